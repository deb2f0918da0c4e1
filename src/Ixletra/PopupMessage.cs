/*
 * Hides its own GameObject when CloseMessageOnInteract is called.
 */
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class PopupMessage : MonoBehaviour
    {
        public void CloseMessageOnInteract()
        {
            gameObject.SetActive(false);
        }
    }
}
