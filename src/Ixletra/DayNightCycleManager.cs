using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// A simple effect to create a visible progression of the game day/night cycle
    /// </summary>
    public class DayNightCycleManager : MonoBehaviour
    {
        [Header("Scene objects")]
        [SerializeField] private Light _mainLight;
        [SerializeField] private Camera _camera;
        [SerializeField] private ParticleSystem _firefliesParticles;
        [Header("Day/Night settings")]
        [SerializeField] private float _lightIntensityDay = 0.1f;
        [SerializeField] private float _lightIntensityNight = 1f;
        [SerializeField] private Vector3 _dayLightRotation = Vector3.zero;
        [SerializeField] private Vector3 _nightLightRotation = Vector3.zero;
        [SerializeField] private Gradient _lightColorGradient;
        [SerializeField] private Gradient _ambientLightGradient;
        [SerializeField, Range(0, 1)] private float _firefliesSpawnPercent = 0.7f;
        [SerializeField] private float _transitionDuration = 4f;

        private GameManager _gameManager;

        private Volume _cameraDayVolume;
        private Volume _cameraNightVolume;

        private void Start()
        {
            if (_camera == null)
            {
                _camera = Camera.main;
            }
            _cameraDayVolume = _camera.GetComponents<Volume>()[0];
            _cameraNightVolume = _camera.GetComponents<Volume>()[1];

            _gameManager = GameManager.Instance;
            _firefliesParticles.Stop();

            EventManager.Instance.OnRevealNextCardEvent.AddListener(RevealNextCard);
        }

        private void RevealNextCard(int index)
        {
            if (index == 0)
            {
                StartCoroutine(CycleDay());
            }
        }

        // To give a nice smooth progression through the battery levels
        private IEnumerator CycleDay()
        {
            // Aims for the level the battery will have after the next drop: with MaxBatteryLevel
            // 10 and BatteryLevel 10 the target is 1 - 9/10 = 0.1.
            float target = 1 - (((float)(_gameManager.BatteryLevel - 1)) / _gameManager.MaxBatteryLevel);
            float timer = 0f;
            // Starting from the night volume's weight carries on from the previous transition
            // without a jump.
            float startValue = _cameraNightVolume.weight;

            // timer runs from 0 to 1 over _transitionDuration seconds; the loop can end just short
            // of the target, as the last lerp uses a timer below 1.
            while (timer < 1f)
            {
                float clamped = Mathf.Lerp(startValue, target, timer);

                timer += Time.deltaTime / _transitionDuration;
                UpdateSettings(clamped);
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

        private void UpdateSettings(float clampedValue)
        {
            // Fireflies are only started, never stopped, so they keep playing once night is deep
            // enough.
            if (clampedValue >= _firefliesSpawnPercent && !_firefliesParticles.isPlaying)
            {
                _firefliesParticles.Play();
            }

            // Set level area ambience
            RenderSettings.ambientLight = _ambientLightGradient.Evaluate(clampedValue);

            // Set the color of the light from the player's current battery level
            Color newColor = _lightColorGradient.Evaluate(clampedValue);
            _mainLight.color = newColor;

            // Add/Remove instensity of the light from the player's current battery level
            float intensity = Mathf.Lerp(_lightIntensityDay, _lightIntensityNight, clampedValue);
            _mainLight.intensity = intensity;

            // Rotate the light from the player's current battery level
            Vector3 lightRotation = Vector3.Lerp(_dayLightRotation, _nightLightRotation, clampedValue);
            _mainLight.transform.rotation = Quaternion.Euler(lightRotation);

            // The two volume weights always add up to 1, fading day into night.
            _cameraDayVolume.weight = 1 - clampedValue;
            _cameraNightVolume.weight = clampedValue;
        }

        /// <summary>
        /// Applies the current battery level at once with no transition; unlike CycleDay it uses
        /// BatteryLevel, not the level after the next drop.
        /// </summary>
        private void UpdateSettings()
        {
            float clampedValue = 1 - ((float)_gameManager.BatteryLevel) / _gameManager.MaxBatteryLevel;

            if (clampedValue >= _firefliesSpawnPercent && !_firefliesParticles.isPlaying)
            {
                _firefliesParticles.Play();
            }

            // Set level area ambience
            RenderSettings.ambientLight = _ambientLightGradient.Evaluate(clampedValue);

            // Set the color of the light from the player's current battery level
            Color newColor = _lightColorGradient.Evaluate(clampedValue);
            _mainLight.color = newColor;

            // Add/Remove instensity of the light from the player's current battery level
            float intensity = Mathf.Lerp(_lightIntensityDay, _lightIntensityNight, clampedValue);
            _mainLight.intensity = intensity;

            // Rotate the light from the player's current battery level
            Vector3 lightRotation = Vector3.Lerp(_dayLightRotation, _nightLightRotation, clampedValue);
            _mainLight.transform.rotation = Quaternion.Euler(lightRotation);

            _cameraDayVolume.weight = 1 - clampedValue;
            _cameraNightVolume.weight = clampedValue;
        }
    }
}
