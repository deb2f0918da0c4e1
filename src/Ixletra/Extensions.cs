using UnityEngine;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// Change RectTransform pivot point
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Changes a RectTransform's pivot without moving it on screen, by offsetting localPosition
        /// by the pivot change times the rect size. For example, a 100×50 rect moved from pivot
        /// (0.5,0.5) to (0,0) shifts by (−50,−25).
        /// </summary>
        public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
        {
            // A null transform is ignored.
            if (rectTransform == null) return;

            Vector2 size = rectTransform.rect.size;
            Vector2 deltaPivot = rectTransform.pivot - pivot;
            Vector3 deltaPosition = new Vector3(deltaPivot.x * size.x, deltaPivot.y * size.y);
            rectTransform.pivot = pivot;
            rectTransform.localPosition -= deltaPosition;
        }
    }
}
