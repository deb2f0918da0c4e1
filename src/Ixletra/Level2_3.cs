/*
 * Variant of the suggestion assistant that doesn't stop suggesting after a mismatch. Instead it
 * offers CheckCardPlayability to test a card against the current suggestion before it is played.
 */
using Cinemachine;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class Level2_3 : Level2_2
    {
        public void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Returns true only if the card matches the suggestion at index _cardsPlayedRound.Count in
        /// move amount, direction and rotation. It returns false, and sets the ignore text, on a
        /// mismatch, and returns false when there is no suggestion at that index.
        /// </summary>
        public bool CheckCardPlayability(int cardID)
        {
            // The index comes from recorded cards only, while the shown suggestion uses
            // _amountCardsRound. The two differ once events with cardID -1 have come in.
            int suggestedCardID = _aiSolver.GetSuggestedCardIDAtIndex(_cardsPlayedRound.Count);

            if (suggestedCardID == -1)
            {
                return false;
            }

            Card suggestedCard = GameManager.Instance.GetCardFromID(suggestedCardID);
            Card playedCard = GameManager.Instance.GetCardFromID(cardID);

            if (suggestedCard.MoveAmount != playedCard.MoveAmount ||
                suggestedCard.Direction != playedCard.Direction ||
                suggestedCard.Rotation != playedCard.Rotation)
            {
                // Speler heeft kaart niet gevolgt
                _aiSolver.SetAssistantText(_ignoreSuggestionText);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the base handler: it makes no comparison and sets no mismatch flag, so the next
        /// suggestion is always shown.
        /// </summary>
        public override void OnCardPlayed(int cardsPlayed, int cardID)
        {
            _amountCardsRound++;
            GameManager.Instance.TotalPlayedCardsCount++;

            if (cardID == -1)
            {
                if (!_aiSolver.ShowSuggestedCard(true, _amountCardsRound))
                {
                    _aiSolver.SetAssistantText(_pathEndText);
                    return;
                }
            }
            else
            {
                // Every card with an ID other than -1 is recorded, which moves
                // CheckCardPlayability on to the next suggestion.
                _cardsPlayedRound.Add(cardID);

                if (!_aiSolver.ShowSuggestedCard(true, _amountCardsRound))
                {
                    _aiSolver.SetAssistantText(_pathEndText);
                }
            }
        }
    }
}
