/*
 * Copies the camera's rotation onto this object each physics step, so it faces the same way as the
 * view. Without an assigned camera, the main camera is used.
 */
using UnityEngine;
using TMPro;

namespace AlvoVio.Ixletra
{
    public class Text3DBillboard : MonoBehaviour
    {
        [SerializeField] private Camera _camera;

        void Start()
        {
            if (_camera == null)
            {
                _camera = Camera.main;
            }
        }

        void FixedUpdate()
        {
            transform.rotation = _camera.transform.rotation;
        }
    }
}
