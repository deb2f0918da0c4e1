using Photon.Pun;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// Ends the level's intro cutscene for everyone; a rejoining player skips it at once.
    /// </summary>
    public class SkipCutscene : MonoBehaviour
    {
        [SerializeField] private GameObject _cutscene;

        [PunRPC]
        public void SkipButtonRPC()
        {
            if (_cutscene)
            {
                _cutscene.SetActive(false);
            }
        }
    }
}
