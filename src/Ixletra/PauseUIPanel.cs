/*
 * Runs the settings and pause panel, which offers restart, level selection and resume. It also
 * holds two graphics settings, shadows and extra animals. Each setting is saved in PlayerPrefs as
 * 1 or 0 and applied straight away to the listed lights or objects. Both are reapplied from
 * PlayerPrefs when UpdateSettings runs. Restart is hidden for non-master clients. The leave and
 * restart actions open a confirmation panel and then close this panel.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class PauseUIPanel : MonoBehaviour
    {
        [SerializeField] private Button _restartLevelButton, _levelSelectionButton, _resumeButton;
        [SerializeField] private ConfirmPanelUI _confirmPanel;
        [SerializeField] private Toggle _shadowsToggle;
        [SerializeField] private Toggle _animalsToggle;
        [SerializeField] private Light[] _lights;
        [SerializeField] private GameObject[] _extraAnimals;

        private void Awake()
        {
            UpdateSettings();
        }
        // Start is called before the first frame update
        void Start()
        {
            _restartLevelButton.onClick.AddListener(OnRestartButtonPressed);
            _levelSelectionButton.onClick.AddListener(OnLevelSelectButton);
            _resumeButton.onClick.AddListener(OnResumeButton);

            if (!PhotonNetwork.IsMasterClient)
            {
                _restartLevelButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hooks each toggle present to its handler. When a saved value exists, it sets the toggle
        /// and applies the value; with no saved key, the toggle keeps its scene value and nothing
        /// is applied.
        /// </summary>
        public void UpdateSettings() 
        {
            if (_shadowsToggle)
            {
                _shadowsToggle.onValueChanged.AddListener(OnShadowToggle);
                if (PlayerPrefs.HasKey("shadows"))
                {
                    _shadowsToggle.isOn = PlayerPrefs.GetInt("shadows") == 1 ? true : false;
                    OnShadowToggle(_shadowsToggle.isOn);
                }
            }
            if (_animalsToggle)
            {
                _animalsToggle.onValueChanged.AddListener(OnAnimalsToggle);

                if (PlayerPrefs.HasKey("ExtraAnimals"))
                {
                    _animalsToggle.isOn = PlayerPrefs.GetInt("ExtraAnimals") == 1 ? true : false;
                    OnAnimalsToggle(_animalsToggle.isOn);
                }
            }
        }

        /// <summary>
        /// Saves the choice under "shadows" and sets every listed light to soft shadows when on, or
        /// no shadows when off.
        /// </summary>
        public void OnShadowToggle(bool active) 
        {
            PlayerPrefs.SetInt("shadows", active ? 1 : 0);
            foreach (var light in _lights)
            {
                if (active)
                {
                    light.shadows = LightShadows.Soft;
                }
                else
                {
                    light.shadows = LightShadows.None;
                }
            }
        }
        /// <summary>
        /// Saves the choice under "ExtraAnimals" and shows or hides every listed extra animal
        /// object.
        /// </summary>
        public void OnAnimalsToggle(bool active) 
        {
            PlayerPrefs.SetInt("ExtraAnimals", active ? 1 : 0);
            foreach (var animal in _extraAnimals)
            {
                animal.SetActive(active);
            }
        }

        public void SetActive(bool active) 
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// The confirmation runs GameManager.ResetGame. This panel is closed straight after
        /// spawning it, so the confirmation stays up on its own.
        /// </summary>
        private void OnRestartButtonPressed()
        {
            SetConfirmPanel("Wil je het level herstarten?", GameManager.Instance.ResetGame);
            GameManager.Instance.GameUI.SetPauseScreenActive(false);
        }

        /// <summary>
        /// A non-master confirms leaving the room through LeaveGame, while the master confirms
        /// LoadLevelSelection instead.
        /// </summary>
        private void OnLevelSelectButton()
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                SetConfirmPanel("Ben je zeker dat je de kamer wil verlaten? Je zal terug naar de kamer selectie gaan.", GameManager.Instance.LeaveGame);
            }
            else
            {
                SetConfirmPanel("Wil je het level verlaten? Iedereen zal teruggaan naar de level select.", GameManager.Instance.LoadLevelSelection);
            }
            GameManager.Instance.GameUI.SetPauseScreenActive(false);
        }

        private void OnResumeButton()
        {
            GameManager.Instance.GameUI.SetPauseScreenActive(false);
        }

        private ConfirmPanelUI SetConfirmPanel(string text, UnityEngine.Events.UnityAction onConfirm)
        {
            // The confirmation is parented to this panel's parent, so deactivating this panel
            // right afterwards does not hide it.
            ConfirmPanelUI confirmPanelUI = Instantiate(_confirmPanel, transform.parent);
            confirmPanelUI.SetOnConfirmEvent(onConfirm);
            confirmPanelUI.SetOnDenyEvent(() => { Destroy(confirmPanelUI.gameObject); });
            confirmPanelUI.SetText(text);

            return confirmPanelUI;
        }
    }
}
