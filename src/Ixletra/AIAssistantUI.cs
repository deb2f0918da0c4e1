/*
 * Shows the assistant's speech bubble and its text. Each setter first activates the whole
 * assistant object, so calling either one also makes a hidden assistant visible.
 */
using TMPro;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class AIAssistantUI : MonoBehaviour
    {
        [SerializeField] private GameObject _speechBubbleObject;
        [SerializeField] private TMP_Text _speechBubbleText;

        public void SetSpeechBubble(bool active)
        {
            this.gameObject.SetActive(true);
            _speechBubbleObject.SetActive(active);
        }

        public void SetSpeechBubbleText(string text)
        {
            this.gameObject.SetActive(true);
            _speechBubbleText.text = text;
        }
    }
}
