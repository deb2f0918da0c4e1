/*
 * Draws the battery as a row of icons, one per possible level, and shows only as many as the
 * current level. The row is spawned from the game manager's maximum at start. It is refreshed on
 * the battery-changed event and again on every physics step.
 */
using AlvoVio.Ixletra;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class BatteryIndicator : MonoBehaviour
    {
        [SerializeField] private Image _lifePrefab;
        [SerializeField] private RectTransform _livesParent;
        [SerializeField] private Image[] _lives;

        GameManager _gameManager;

        // Start is called before the first frame update
        void Start()
        {
            _gameManager = GameManager.Instance;
            EventManager.Instance.OnBatteryLevelChangedEvent.AddListener(OnBatteryChanged);

            // Any icons assigned in the inspector are replaced here by freshly spawned ones under
            // the parent.
            _lives = new Image[_gameManager.MaxBatteryLevel];
            for (int i = 0; i < _gameManager.MaxBatteryLevel; i++)
            {
                _lives[i] = Instantiate(_lifePrefab, _livesParent);
            }
        }

        void FixedUpdate()
        {
            OnBatteryChanged();
        }

        private void OnBatteryChanged()
        {
            // Icons below the level are shown: with a maximum of 5 and level 3, icons 0 to 2 are
            // on and 3 and 4 are off.
            for (int i = 0; i < _lives.Length; i++)
            {
                if (i < _gameManager.BatteryLevel)
                    _lives[i].enabled = true;
                else
                    _lives[i].enabled = false;
            }
        }
    }
}
