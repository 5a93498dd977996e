/*
 * One slice of the circular menu. Init rotates the slice and offsets it from the center according
 * to its index and the angle each slice spans. On narrow slices it moves the content outward and
 * shrinks it. IsRaycastLocationValid accepts hits only inside a ring band and within this slice's
 * angular sector, so neighbouring slices whose rectangles overlap do not take each other's clicks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.Medias;
using SYDENOR.VTS.Medias;
using TMPro;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIMenuChoice_Disk : UIMenuChoice, ICanvasRaycastFilter
    {
        //---------------------------------------------------------------------

        [SerializeField] private Image _fillImage = default;
        [SerializeField] private Transform _contentRotator = default;
        [SerializeField] private Transform _contentDistance = default;
        [SerializeField] private Transform _contentScaler = default;

        int _index;
        float _sectionAngle;

        const float CENTER_OFFSET = 4f;

        //---------------------------------------------------------------------

        public void Init(int index, float sectionAngle)
        {
            _index = index;
            _sectionAngle = sectionAngle;

            float halfAngle = sectionAngle / 2;
            float rotation = sectionAngle * index;

            // The fill is the slice's share of a full circle; for example, 4 choices give 90° and
            // 0.25.
            _fillImage.fillAmount = sectionAngle / 360f;
            // Example with index 1 of 4: rotation 90 and half-angle 45 give a local Z angle of
            // -45.
            this.transform.SetLocalAngleZ(-rotation + halfAngle);

            float toCenter = (-rotation + 90) * Mathf.Deg2Rad;
            // Moved CENTER_OFFSET units along the direction at 90° minus rotation. Index 0 points
            // straight up, and the following indices go clockwise.
            this.transform.localPosition = new Vector3(Mathf.Cos(toCenter), Mathf.Sin(toCenter), 0) * CENTER_OFFSET;

            _contentRotator.SetLocalAngleZ(-halfAngle);

            // t is 0 for slices of 90° or more and 1 for 36° or less. Example: 8 choices give 45°,
            // so t≈0.83, the content sits about 16.7 up and the scale is about 0.58.
            float t = Mathf.InverseLerp(90, 36, sectionAngle);
            t = Mathf.Clamp01(t);
            _contentDistance.SetLocalY(t * 20f);
            _contentScaler.SetLocalScale(Mathf.Lerp(1, 0.5f, t));
            // Resets the world rotation so the content stays upright however the slice is rotated.
            _contentScaler.eulerAngles = Vector3.zero;
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // Find the angle position of the raycast
            var v = eventCamera.ScreenToWorldPoint(sp) - _menu.ChoicesContainer.transform.position;
            // The distance is converted to the container's local units by dividing by its world X
            // scale, and the slice offset is removed.
            float dist = Vector3.Magnitude(v) / _menu.ChoicesContainer.lossyScale.x - CENTER_OFFSET;

            // Only between 50 and 200 from the center
            if (dist < 50f || 200f < dist)
            {
                return false;
            }

            // Vector3.Angle is unsigned (0–180), so points on the left are mirrored to give a
            // clockwise angle from the top of 0–360.
            float angle = Vector3.Angle(Vector3.up, v);
            if (v.x < 0)
            {
                angle = 360 - angle;
            }
            // Adding half a slice centres slice 0 on the top. Example with 4 slices: a hit at 350°
            // becomes 395°, then 35°, which is slice 0.
            angle += (_sectionAngle / 2);

            if (angle < 0)
            {
                angle += 360;
            }
            else if (angle > 360)
            {
                angle -= 360;
            }

            // The clamp keeps the computed sector within the valid choice indices.
            return Mathf.Clamp((int)(angle / _sectionAngle), 0, _menu.Choices.Count - 1) == _index;
        }
    }
}
