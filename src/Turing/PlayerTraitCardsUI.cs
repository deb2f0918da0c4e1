/*
 * Keeps a list of trait card UI instances under one parent by slot index, filling each with a
 * title, text and a human or AI look, and flips them together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Turing
{
    public class PlayerTraitCardsUI : MonoBehaviour
    {
        [SerializeField] private TraitCardUI _traitCardPrefab;
        [SerializeField] private Transform _cardParent;

        public List<TraitCardUI> TraitCards { get; private set; } = new List<TraitCardUI>();

        // Zet card op index in de lijst.
        public void SetTraitCard(int index, TraitCard card)
        {
            // Slots follow the same rule as the question cards: append at an index equal to the
            // count, refill a null slot, otherwise destroy and replace.
            if (TraitCards.Count <= index)
            {
                TraitCards.Add(Instantiate(_traitCardPrefab, _cardParent));
            }
            else if (TraitCards[index] == null)
            {
                TraitCards[index] = Instantiate(_traitCardPrefab, _cardParent);
            }
            else
            {
                Destroy(TraitCards[index].gameObject);
                TraitCards[index] = Instantiate(_traitCardPrefab, _cardParent);
            }

            TraitCards[index].SetTitle(card.Title);
            TraitCards[index].SetMainText(card.MainText);
            // Runs right after Instantiate, before the new card's Start, so the card relies on its
            // serialized references here.
            TraitCards[index].SetIsAI(card.IsAI);
        }

        // Zet card op index actief of niet
        public void SetTraitCardActive(int index, bool active)
        {
            if (TraitCards.Count <= index)
            {
                return;
            }
            else
            {
                TraitCards[index].gameObject.SetActive(active);
            }
        }

        public void SetAllActive(bool active)
        {
        }

        public void FlipCards(bool flipped)
        {
            // Sets every card to the same flipped state rather than toggling each one.
            if (TraitCards != null)
            {
                for (int i = 0; i < TraitCards.Count; i++)
                {
                    TraitCards[i].Flip(flipped);
                }
            }
        }
    }
}
