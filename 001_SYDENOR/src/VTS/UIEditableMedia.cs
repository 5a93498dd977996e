using SYDENOR.VTS.Medias;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    /// <summary>
    /// A part of the system that enables users to directly save characteristics to the variable in their Media scene.
    /// The UIEditableMedia type is a tool for modifying UI media images within a scene.
    /// </summary>
    public class UIEditableMedia : UIEditableTransform
    {
        /// <summary>
        /// UIMediaDisplayer available media to modify
        /// </summary>
        public UIMediaDisplayer Target { get; private set; }
        
        protected override void OnAwake() {
            Target = GetComponent<UIMediaDisplayer>();
        }

        /// <summary>
        /// Resize UI references to the chosen value
        /// </summary>
        /// <param name="size">Size in percentage</param>
        /// <param name="zone">Image zone reference</param>
        public void ApplySize(float size, Rect zone)
        {
            // Fits the media inside the zone, keeping its ratio, with size as a fraction of the
            // zone.
            RectTransform targetRect = Target.GetComponent<RectTransform>();
            
            // Empty media collapses to zero size.
            if (Target.IsEmpty)
            {
                targetRect.sizeDelta = Vector2.zero;
                return;
            }
            
            // Height over width of the media, compared with the zone's to pick the limiting side.
            float targetRatio = 1 / Target.GetRatio();
            float zoneRatio = zone.height / zone.width;

            if (targetRatio < zoneRatio)
            {
                // Media wider than the zone is limited by width, e.g. size 0.5, zone 100x200,
                // ratio 1 gives 50x50.
                float width = zone.size.x * size;
                targetRect.sizeDelta = new Vector2(width, width * targetRatio);
            }
            else
            {
                // Otherwise height limits, e.g. size 0.5, zone 200x100, ratio 1 gives 50x50.
                float height = zone.size.y * size;
                targetRect.sizeDelta = new Vector2(height * (1 / targetRatio), height);
            }            
        }
        
        /// <summary>
        /// Change the image color filter
        /// </summary>
        /// <param name="c">Color value</param>
        public void ApplyColor(Color c) {
            Target.Color = c;
        }

    }
}
