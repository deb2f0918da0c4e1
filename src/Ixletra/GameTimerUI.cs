/*
 * Shows the remaining game time as m:ss, read each frame from GameManager.GameTime. Under ten
 * seconds it turns the text red and runs the animator. Start caches the text colour so it can be
 * restored once the time is back above ten seconds. Until a GameManager exists, the text is left
 * empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    [RequireComponent(typeof(TMP_Text))]
    public class GameTimerUI : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        private TMP_Text _text;
        private Color _startColour;
        private GameManager _gameManager;
        void Start()
        {
            _gameManager = GameManager.Instance;
            _text = GetComponent<TMP_Text>();
            // The animator starts frozen; Update sets its speed to 1 only in the last ten seconds.
            _animator.speed = 0f;

            _startColour = _text.color;
        }

        private void Update()
        {
            if (_text)
            {
                if (_gameManager)
                {
                    // For example, GameTime 75.4 gives minutes = 1 and seconds = 15, shown as
                    // "1:15". GameTime 9.7 gives 0 and 9, shown as "0:09".
                    int minutes = Mathf.FloorToInt(_gameManager.GameTime / 60);
                    int seconds = Mathf.FloorToInt(_gameManager.GameTime % 60);

                    // This is true only below ten whole seconds, so 10.0 still uses the normal
                    // colour and 9.99 is red.
                    if (minutes == 0 && seconds < 10)
                    {
                        _text.color = Color.red;
                        _animator.speed = 1f;
                    }
                    else
                    {
                        _text.color = _startColour;
                        _animator.speed = 0f;
                    }

                    _text.text = string.Format("{0:0}:{1:00}", minutes, seconds);
                }
                else
                {
                    _text.text = "";
                }
            }
        }
    }
}
