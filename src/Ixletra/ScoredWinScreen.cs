using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// Extends the win screen with the team's played cards, the best solution and a score.
    /// </summary>
    public class ScoredWinScreen : WinScreenUI
    {
        [SerializeField] private Transform _playedCardsParent;

        [SerializeField] private Transform _optimalCardsParent;

        [SerializeField] private TMP_Text _scoretext;

        [SerializeField] private CardUI _cardPrefab;
    
        /// <summary>
        /// Sets the optimal cards for the given card IDs.
        /// </summary>
        /// <param name="cards">Array of card IDs.</param>
        public void SetOptimalCards(int[] cards)
        {
            // Each card gets its position in the array as its index; an empty array adds no cards.
            // Earlier cards are not cleared, so calling this twice adds them again.
            for (int i = 0; i < cards.Length; i++)
            {
                CardUI card = Instantiate(_cardPrefab, _optimalCardsParent);
                card.SetCard(cards[i], i);
            }
        }

        /// <summary>
        /// Sets the player cards for the given card IDs.
        /// </summary>
        /// <param name="cards">Array of card IDs.</param>
        public void SetPlayerCards(int[] cards)
        {
            // Follows the same rules as SetOptimalCards, but fills the played-cards parent.
            for (int i = 0; i < cards.Length; i++)
            {
                CardUI card = Instantiate(_cardPrefab, _playedCardsParent);
                card.SetCard(cards[i], i);
            }
        }

        /// <summary>
        /// Sets the score text to the given score.
        /// </summary>
        /// <param name="score">The score to be displayed.</param>
        public void SetScore(int score)
        {
            _scoretext.text = $"Score: {score}";
        }
    }
}
