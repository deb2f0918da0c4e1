/*
 * Each frame writes GameManager.RoundTimer into the TextMeshPro label on this object as
 * zero-padded minutes and seconds, and blanks the label when no GameManager instance was found in
 * Start.
 */
using TMPro;
using UnityEngine;

namespace AlvoVio.Turing
{
    public class GameTimerUI : MonoBehaviour
    {
        private GameManager _gameManager;
        private TextMeshProUGUI _textMeshPro;
        private void Start()
        {
            _gameManager = GameManager.Instance;
            _textMeshPro = GetComponent<TextMeshProUGUI>();
        }

        private void Update()
        {
            if (_textMeshPro)
            {
                if (_gameManager)
                {
                    // Fractions are floored away: a RoundTimer of 125.7 gives 2 minutes and 5
                    // seconds, shown as 02:05.
                    int minutes = Mathf.FloorToInt(_gameManager.RoundTimer / 60f);
                    int seconds = Mathf.FloorToInt(_gameManager.RoundTimer % 60f);
                    _textMeshPro.text = minutes.ToString("00") + ":" + seconds.ToString("00");
                }
                else
                {
                    _textMeshPro.text = "";
                }
            }
        }
    }
}
