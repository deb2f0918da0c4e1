/*
 * Every fifth frame, snaps this object onto the ground below it, then raises it by _yOffset.
 */
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class ObjectGrounding : MonoBehaviour
    {
        [SerializeField]
        private float _yOffset;

        [SerializeField]
        private LayerMask _layer = 0;

        private int frameCounter;

        // Update is called once per frame
        private void Update()
        {
            frameCounter++;
            // The counter goes back to 0 after each check, so the raycast runs once every 5
            // frames.
            if (frameCounter == 5)
            {

                Ray ray = new Ray(transform.position + Vector3.up, Vector3.down);

                Debug.DrawLine(ray.origin, ray.origin + ray.direction * 100, Color.red);

                // The ray starts one unit above the object and reaches 100 units down. RaycastAll
                // returns hits in no set order.
                RaycastHit[] raycastHits = Physics.RaycastAll(ray, 100);

                foreach (var hit in raycastHits)
                {
                    // Only colliders tagged "Ground" count. The first one in the hit array is
                    // used, not necessarily the nearest.
                    if (hit.collider.tag != "Ground")
                        continue;

                    gameObject.transform.position = hit.point + Vector3.up * _yOffset;
                    break;
                }

                frameCounter = 0;
            }
        }
    }
}
