/*
 * Shows one deck entry as a face-up card with a count label such as "x3". Setting the entry
 * redraws both, and redrawing does nothing until an entry has been set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class CardAmountUI : MonoBehaviour
    {
        [SerializeField] private CardUI _cardUI;
        [SerializeField] private TMP_Text _amountText;
        private CardDeckContainer _card;
        
        public void SetCard(CardDeckContainer card)
        {
            _card = card;
            DisplayCard();
        }

        public void DisplayCard()
        {
            if (_card != null)
            {
                _cardUI.SetCard(_card.Card, false);
                
                if (_amountText)
                    _amountText.SetText($"x{_card.CardAmount}");
            }
        }
    }
}
