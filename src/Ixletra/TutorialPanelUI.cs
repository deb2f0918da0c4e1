using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class TutorialPanelUI : MonoBehaviour
    {
        [SerializeField] private Button _prevMessageButton;
        [SerializeField] private Button _nextMessageButton;

        [SerializeField] private Button _exitButton;

        /// <summary>
        /// Each page is a child shown one at a time; _currentMessageID is the index of the page
        /// currently shown.
        /// </summary>
        [SerializeField] private Transform[] _pages;
        
        private int _currentMessageID;

        private Transform _currentActiveMessage;
        
        /// <summary>
        /// Invoked when the world is just created, sets up the event handlers.
        /// </summary>
        private void Awake()
        {
            _prevMessageButton.onClick.AddListener(OnPreviousTutorialButtonPressed);
            _nextMessageButton.onClick.AddListener(OnNextTutorialButtonPressed);
            _exitButton.onClick.AddListener(OnExitButtonPressed);
        }
        /// <summary>
        /// Shows the first page and sets up the navigation buttons.
        /// </summary>
        private void Start()
        {
            //Turn off all messages first
            foreach (var message in _pages)
            {
                // Start hides all pages, then shows only the first. With an empty array,
                // everything stays hidden and the buttons keep their editor state.
                message.gameObject.SetActive(false);
            }
            
            //Turn on the first one if there is a message
            if (_pages.Length > 0)
            {
                _currentActiveMessage = _pages[0];
                _currentActiveMessage.gameObject.SetActive(true);
                //Turn off next and previous buttons if there are one and less than one message respectively
                _prevMessageButton.gameObject.SetActive(false);
                if (_pages.Length > 1)
                {
                    _nextMessageButton.gameObject.SetActive(true);
                }
                else
                {
                    _nextMessageButton.gameObject.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// Method set to handle the previous message button being pressed.
        /// </summary>
        private void OnPreviousTutorialButtonPressed()
        {
            // The index is changed before any bounds check, so the button visibility is decided
            // from the new index and clamped afterwards.
            _currentMessageID -= 1;
            
            //Turn off previous button if you are at the start
            if (_currentMessageID == 0)
            {
                // Hiding the previous button at index 0 normally stops the index from going below
                // zero; the clamp below is a backup for that.
                _prevMessageButton.gameObject.SetActive(false);
            }
            
            _nextMessageButton.gameObject.SetActive(true);

            if (_currentMessageID < 0)
            {
                _currentMessageID = 0;
            }
            
            //Switch the message
            _currentActiveMessage?.gameObject.SetActive(false);
            _currentActiveMessage = _pages[_currentMessageID];
            _currentActiveMessage?.gameObject.SetActive(true);
        }
    
        /// <summary>
        /// Method set to handle the next message button being pressed.
        /// </summary>
        private void OnNextTutorialButtonPressed()
        {
            _currentMessageID += 1;
            
            //Turn off next button if you are at the end
            if (_currentMessageID == _pages.Length - 1)
            {
                // With 3 pages, reaching index 2 hides the next button, because that is the last
                // page.
                _nextMessageButton.gameObject.SetActive(false);
            }
            
            _prevMessageButton.gameObject.SetActive(true);
            
            // This clamp protects the _pages lookup below from reading past the end if the next
            // button is pressed on the last page.
            if (_currentMessageID >= _pages.Length)
            {
                _currentMessageID = _pages.Length - 1;
            }
            
            //Switch the message
            _currentActiveMessage?.gameObject.SetActive(false);
            _currentActiveMessage = _pages[_currentMessageID];
            _currentActiveMessage?.gameObject.SetActive(true);
        }

        /// <summary>
        /// Exit the tutorial.
        /// </summary>
        private void OnExitButtonPressed()
        {
            gameObject.SetActive(false);
        }
    }
}
