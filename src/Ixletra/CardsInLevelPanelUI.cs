/*
 * At start, fills a panel with one count display per deck entry from the game context. It then
 * labels the panel with the game manager's coin maximum, e.g. "x 5".
 */
using AlvoVio.Ixletra;
using QuirkyCircuitsAstar.ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class CardsInLevelPanelUI : MonoBehaviour
    {
        [SerializeField] private Transform _playedCardsParent;
        [SerializeField] private CardAmountUI _cardPrefab;
        [SerializeField] private TMP_Text _text;
        private GameManager _gameManager;
        
        // Start is called before the first frame update
        void Start()
        {
            _gameManager = GameManager.Instance;
            InstantiateCards(_gameManager.GameContext.Cards);
        }

        public void InstantiateCards(CardDeckContainer[] cards)
        {
            // Each call adds new displays under the parent rather than replacing earlier ones.
            for (int i = 0; i < cards.Length; i++)
            {
                CardAmountUI card = Instantiate(_cardPrefab, _playedCardsParent);

                card.SetCard(cards[i]);
            }
            
            // The label is skipped if Start has not yet fetched the game manager.
            if (_text && _gameManager)
                _text.SetText($"x {_gameManager.MaxCoins}");
        }
    }
}
