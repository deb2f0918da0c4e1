/*
 * Keeps at most one background card on screen. SetBackgroundCard destroys the previous instance,
 * looks up card data by index in GameManager, and fills a fresh prefab instance under the card
 * parent. The other methods show, hide or flip whichever instance is current.
 */
using UnityEngine;

namespace AlvoVio.Turing
{
    /// <summary>
    /// This script controls the Player's Background Cards UI, the card objects that represent the players background.
    /// </summary>
    public class PlayerBackgroundCardsUI : MonoBehaviour
    {
        #region Variables

        // This stores the card and storage location
        [SerializeField] private BackgroundCardUI _backgroundCardPrefab;
        [SerializeField] private Transform _cardParent;

        public BackgroundCardUI BackgroundCard { get; private set; }
        public bool HasCard
        {
            get
            {
                // Counts children of the card parent, so any child there, not just the current
                // card, makes this true.
                return _cardParent?.childCount > 0;
            }
        }
        #endregion

        public void SetBackgroundCard(int cardIndex)
        {
            if (BackgroundCard)
            {
                Destroy(BackgroundCard.gameObject);
            }

            // When the lookup finds nothing, the old card is gone and no new one is made.
            BackgroundCard foundCard = GameManager.Instance.GetBackgroundCardFromIndex(cardIndex);
            if (foundCard)
            {
                // The new instance copies title, main text, traits and sprite from the found data
                // card.
                BackgroundCard = Instantiate(_backgroundCardPrefab, _cardParent);
                BackgroundCard.SetTitle(foundCard.Title);
                BackgroundCard.SetMainText(foundCard.MainText);
                BackgroundCard.SetBackground(foundCard.BackgroundTraits);
                BackgroundCard.SetBackgroundImage(foundCard.CardSprite);
            }
        }

        public void SetBackgroundCardActive(bool active)
        {
            if (BackgroundCard)
            {
                BackgroundCard.gameObject.SetActive(active);
            }
        }

        public void FlipCard(bool flipped)
        {
            if (BackgroundCard)
            {
                BackgroundCard.Flip(flipped);
            }
        }
    }
}
