using System;
using System.Collections.Generic;
using System.Linq;

namespace QuirkyCircuitsAstar
{
	/// <summary>
	/// Helpers that treat a deck as a card-to-count map and never modify the decks passed in.
	/// </summary>
	public class CardsDictionaries
    {
        /// <summary>
        /// Compare two dictionaries of cards, to see whether the have the same cards in them.
        /// </summary>
        public static bool Compare(Dictionary<Card, int> deck1, Dictionary<Card, int> deck2)
        {

            // Two null decks are equal, and a null deck never equals a non-null one.
            if (deck1 == null && deck2 != null || deck1 != null && deck2 == null)
            {
                return false;
            }
            if (deck1 == null)
            {
                return true;
            }
            if (deck1.Count != deck2.Count)
            {
                return false;
            }

            foreach (var cardKeyValue in deck1)
            {
                // A card missing from deck2 reads as 0 and fails here; counts must match exactly.
                deck2.TryGetValue(cardKeyValue.Key, out int secondNumber);
                if (secondNumber == 0)
                {
                    return false;
                }

                if (cardKeyValue.Value != secondNumber)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Returns a new deck with one copy of the card removed.
        /// </summary>
        public static Dictionary<Card, int> RemoveCard(Dictionary<Card, int> deck, Card card)
        {
            if (!deck.ContainsKey(card))
            {
                throw new System.ArgumentException("Card cannot be played since it is not in deck.");
            }
            var newDeck = new Dictionary<Card, int>();
            deck.TryGetValue(card, out int cardNumber);
            foreach (var cardKeyValue in deck)
            {
                if (cardKeyValue.Key.Equals(card) && cardNumber > 1)
                {
                    newDeck.Add(cardKeyValue.Key, cardKeyValue.Value - 1);
                }
                else if (!cardKeyValue.Key.Equals(card))
                {
                    newDeck.Add(cardKeyValue.Key, cardKeyValue.Value);
                }
            }

            return newDeck;
        }
        /// <summary>
        /// Says whether there are only cards with rotations left in the deck.
        /// </summary>
        public static bool OnlyRotationsLeft(Dictionary<Card, int> cards)
        {
            // True for an empty deck as well.
            return cards.All(card => card.Key.Rotation != Enums.Rotation.NoRotation);
        }
    }
}
