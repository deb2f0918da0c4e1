/*
 * At start, attaches a click sound to every Button that exists at that moment, inactive ones
 * included. A press plays the sound only when it is not already playing, so rapid clicks do not
 * restart it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Ixletra
{
    public class SoundManager : MonoBehaviour
    {
        [SerializeField] private AudioSource _buttonSource;

        void Start()
        {
            List<Button> allButtons = GetAllButtonsInScene();

            foreach (Button b in allButtons)
            {
                b.onClick.AddListener(PlayButtonSound);
            }
        }

        void PlayButtonSound()
        {
            if (!_buttonSource.isPlaying)
            {
                _buttonSource.Play();
            }
        }

        List<Button> GetAllButtonsInScene()
        {
            List<Button> allButtons = new List<Button>();

            // FindObjectsOfTypeAll also returns inactive objects and loaded assets such as
            // prefabs.
            Button[] allObjects = Resources.FindObjectsOfTypeAll(typeof(Button)) as Button[];

            foreach (Button b in allObjects)
            {
                // Compares the whole flag value, so only buttons with exactly these flags are
                // skipped.
                if (b.hideFlags == HideFlags.NotEditable || b.hideFlags == HideFlags.HideAndDontSave)
                {
                    continue;
                }

                allButtons.Add(b);
            }

            return allButtons;
        }
    }
}
