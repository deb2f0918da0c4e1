/*
 * Keeps a list of question card UI instances under one parent, one per slot index, and lets
 * callers fill, show, hide and flip them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Turing
{
    public class PlayerQuestionCardsUI : MonoBehaviour
    {
        [SerializeField] private QuestionCardUI _questionCardPrefab;
        [SerializeField] private Transform _cardParent;

        public List<QuestionCardUI> QuestionCards { get; private set; } = new List<QuestionCardUI>();

        // Zet card op index in de lijst.
        public void SetQuestionCard(int index, QuestionCard card)
        {
            // An index equal to the current count appends a new card; a slot that reads null, such
            // as one whose object was destroyed, is refilled in place.
            if (QuestionCards.Count <= index)
            {
                QuestionCards.Add(Instantiate(_questionCardPrefab, _cardParent));
            }
            else if (QuestionCards[index] == null)
            {
                QuestionCards[index] = Instantiate(_questionCardPrefab, _cardParent);
            }
            else
            {
                // An occupied slot is not reused: its object is destroyed and a fresh prefab copy
                // takes the slot, so per-card state such as the flip starts over.
                Destroy(QuestionCards[index].gameObject);
                QuestionCards[index] = Instantiate(_questionCardPrefab, _cardParent);
            }

            QuestionCards[index].SetTitle(card.Title);
            QuestionCards[index].SetMainText(card.MainText);
        }

        // Zet card op index actief of niet
        public void SetQuestionCardActive(int index, bool active)
        {
            // Indices past the end are ignored instead of creating a card.
            if (QuestionCards.Count <= index)
            {
                return;
            }
            else
            {
                QuestionCards[index].gameObject.SetActive(active);
            }
        }

        // Zet alle cards op actief of niet
        public void SetAllActive(bool active)
        {
            for (int i = 0; i < QuestionCards.Count; i++)
            {
                QuestionCards[i].gameObject.SetActive(active);
            }
        }

        public void FlipCards(bool flipped)
        {
            if (QuestionCards != null)
            {
                for (int i = 0; i < QuestionCards.Count; i++)
                {
                    QuestionCards[i].Flip(flipped);
                }
            }
        }
    }
}
