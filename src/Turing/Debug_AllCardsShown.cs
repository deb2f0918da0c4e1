/*
 * Spawns one UI copy of every card in four inspector lists at Start, so each card face can be
 * checked at once. Both trait lists use the same trait prefab, and question cards get their title
 * and text. Background cards also get their traits and sprite.
 */
using System.Collections.Generic;
using UnityEngine;
namespace AlvoVio.Turing
{
public class Debug_AllCardsShown : MonoBehaviour
{
    [SerializeField]
    private List<TraitCard> _unshuffledAITraitCards = new List<TraitCard>();
    [SerializeField]
    private List<TraitCard> _unshuffledHumanTraitCards = new List<TraitCard>();
    [SerializeField]
    private List<QuestionCard> _unshuffledQuestionCards = new List<QuestionCard>();
    [SerializeField]
    private List<BackgroundCard> _unshuffledBackgroundCards = new List<BackgroundCard>();

    [SerializeField]
    private BackgroundCardUI _backgroundPrefab;
    [SerializeField]
    private TraitCardUI _traitPrefab;
    [SerializeField]
    private QuestionCardUI _questionPrefab;

    public void Start()
    {
        foreach(TraitCard card in _unshuffledAITraitCards)
        {
            TraitCardUI cardObject = Instantiate(_traitPrefab);
            // The role shown comes from each card's own IsAI flag, not from the list it sits in,
            // so a card in the wrong list still shows its own role.
            cardObject.SetIsAI(card.IsAI);
            cardObject.SetMainText(card.MainText);
            cardObject.SetTitle(card.Title);
        }
        
        foreach(TraitCard card in _unshuffledHumanTraitCards)
        {
            TraitCardUI cardObject = Instantiate(_traitPrefab);
            cardObject.SetIsAI(card.IsAI);
            cardObject.SetMainText(card.MainText);
            cardObject.SetTitle(card.Title);
        }

        foreach(QuestionCard card in _unshuffledQuestionCards)
        {
            QuestionCardUI cardObject = Instantiate(_questionPrefab);
            cardObject.SetMainText(card.MainText);
            cardObject.SetTitle(card.Title);
        }

        foreach(BackgroundCard card in _unshuffledBackgroundCards)
        {
            // Background cards are the only ones given a sprite here, so the other prefabs keep
            // whatever image they carry.
            BackgroundCardUI cardObject = Instantiate(_backgroundPrefab);
            cardObject.SetMainText(card.MainText);
            cardObject.SetTitle(card.Title);
            cardObject.SetBackground(card.BackgroundTraits);
            cardObject.SetBackgroundImage(card.CardSprite);
        }
    }
}
}
