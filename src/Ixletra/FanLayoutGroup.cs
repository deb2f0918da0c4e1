/*
 * Each LateUpdate, lays the CardUI children of this RectTransform out as a fan. The slots sit one
 * card width apart around its anchored position and are spread by a factor chosen from the Photon
 * room's player count. They can be split at a dividing x, then are tilted and lowered more the
 * farther they are from the center. Start must run first to cache the RectTransform.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

namespace AlvoVio.Ixletra
{
    [ExecuteAlways, RequireComponent(typeof(RectTransform))]
    public class FanLayoutGroup : MonoBehaviour
    {
        [SerializeField] [Range(10, 100)] private float _radius = 10f;
        [SerializeField] [Range(0f, 10f)] private float _stretchX = 10f;
        [SerializeField] [Range(0f, 10f)] private float _stretchXOnePlayer = 0.3f;
        [SerializeField] [Range(0f, 1f)] private float _rotationIntensity = 1f;
        [SerializeField] [Range(0f, 10f)] private float _heightModifier = 1f;
        [SerializeField] private bool _disabled = false;
        [SerializeField] private Vector3 _posOffset = Vector3.zero;
        [SerializeField] private bool _shouldDivide = false;
        [SerializeField] private float _dividePosition = 0f;

        private RectTransform _parentTransform;

        /// <summary>
        /// The one-player spread applies only inside a room of at most one player; outside a room,
        /// or with two or more players, the normal spread is used.
        /// </summary>
        private float StretchX
        {
            get 
            {
                if (PhotonNetwork.CurrentRoom == null)
                    return _stretchX;
                else if (PhotonNetwork.CurrentRoom.PlayerCount > 1)
                    return _stretchX;

                return _stretchXOnePlayer;
            }
        }

        private void Start() 
        {
            _parentTransform = GetComponent<RectTransform>();
        }

        private void LateUpdate()
        {
            if (_disabled)
                return;

            var totalWidthChildren = 0f;
            foreach (RectTransform child in transform)
                totalWidthChildren += child.GetComponent<RectTransform>().rect.width;

            int index = -1;
            var count = transform.childCount;
            var fromPos = (Vector3)_parentTransform.anchoredPosition;
            foreach (Transform child in transform)
            {
                index++;

                var card = child.GetComponent<CardUI>();
                if (!card)
                    continue;
                if (card.LayoutElement != null && card.LayoutElement.ignoreLayout)
                    continue;
                if (!card.RectTransform)
                    continue;

                var width = card.RectTransform.rect.width;
                // Integer division centers slots on zero: three children give -1, 0, 1; four give
                // -2 to 1, shifted half a slot to -1.5, -0.5, 0.5, 1.5.
                float offset = -(count / 2) + index;
                if (count % 2 == 0)
                    offset += 0.5f;

                var pos = fromPos + new Vector3(width * offset, 0f, 0f);

                pos.x = pos.x * StretchX;
                pos += _posOffset;

                if (_shouldDivide)
                {
                    if (pos.x < _dividePosition)
                        pos.x = pos.x - width;
                    else
                        pos.x = pos.x + width;
                }

                float angleInRadians;
                // Mathf.Lerp clamps its factor, so the tilt stays between about 90 degrees at the
                // center and 120 on the left or 60 on the right.
                var distanceFraction = Mathf.Abs((fromPos.x + pos.x) / totalWidthChildren);
                if (pos.x < 0f)
                    angleInRadians = Mathf.Lerp(1.57079637f, 2.0943952f, _rotationIntensity * distanceFraction);
                else
                    angleInRadians = Mathf.Lerp(1.57079637f, 1.04719758f, _rotationIntensity * distanceFraction);

                // After adding 270, the center card is at 360 with sine zero, while full left
                // (390) and full right (330) both give sine magnitude 0.5, dropping the edges by
                // half of radius times height modifier.
                var angle = 270f + (angleInRadians * Mathf.Rad2Deg);
                var rotation = Quaternion.Euler(0f, 0f, angle);
                var offsetFromZeroPos = Mathf.Sin(angle * (Mathf.PI / 180)) * _radius * _heightModifier;
                pos.y -= fromPos.y + Mathf.Abs(offsetFromZeroPos);

                card.RectTransform.anchoredPosition = pos;
                // Moves a tenth of the way toward the target rotation each frame, so the tilt
                // eases in rather than snapping.
                child.rotation = Quaternion.Lerp(child.rotation, rotation, 0.1f);
            }
        }
    }
}
