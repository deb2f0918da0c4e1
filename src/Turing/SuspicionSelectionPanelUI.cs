/*
 * Offers three buttons that give the local player's suspicion value 1, 2 or 3 to TargetController,
 * then closes itself. On Start, it marks in cyan the option this target already holds from the
 * local player and grays the values the local player has used elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVio.Turing
{
    public class SuspicionSelectionPanelUI : MonoBehaviour
    {
        [HideInInspector]
        public PlayerController TargetController;
        public Button Option1Button;
        public Button Option2Button;
        public Button Option3Button;

        private void Start()
        {
            Option1Button.onClick.AddListener(Option1);
            Option2Button.onClick.AddListener(Option2);
            Option3Button.onClick.AddListener(Option3);

            // TargetController must be set before Start; the result is 0-based, so 0 to 2 match
            // Option1 to Option3.
            int hasSuspicionFromMe = GameManager.Instance.LocalPlayer.HasSuspicion(TargetController);

            if (hasSuspicionFromMe == 0)
            {
                Option1Button.image.color = Color.cyan;
            }
            if (hasSuspicionFromMe == 1)
            {
                Option2Button.image.color = Color.cyan;
            }
            if (hasSuspicionFromMe == 2)
            {
                Option3Button.image.color = Color.cyan;
            }
            // An option already held by this target stays cyan: if the lookup returned 1, Option2
            // is cyan and the HasSuspicion(2) check skips graying it.
            if (GameManager.Instance.LocalPlayer.HasSuspicion(1) && hasSuspicionFromMe != 0)
            {
                Option1Button.image.color = Color.gray;
            }
            if (GameManager.Instance.LocalPlayer.HasSuspicion(2) && hasSuspicionFromMe != 1)
            {
                Option2Button.image.color = Color.gray;
            }
            if (GameManager.Instance.LocalPlayer.HasSuspicion(3) && hasSuspicionFromMe != 2)
            {
                Option3Button.image.color = Color.gray;
            }
        }

        public void Option1()
        {
            if(GameManager.Instance.LocalPlayer)
            {
                GameManager.Instance.LocalPlayer.GiveSuspicion(TargetController, 1);
            }

            // The panel destroys itself even with no local player, so every option click closes
            // it.
            Destroy(gameObject);
        }
        public void Option2()
        {
            if (GameManager.Instance.LocalPlayer)
            {
                GameManager.Instance.LocalPlayer.GiveSuspicion(TargetController, 2);
            }
            Destroy(gameObject);
        }
        public void Option3()
        {
            if (GameManager.Instance.LocalPlayer)
            {
                GameManager.Instance.LocalPlayer.GiveSuspicion(TargetController, 3);
            }
            Destroy(gameObject);
        }
    }
}
