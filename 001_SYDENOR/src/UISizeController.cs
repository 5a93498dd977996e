using SYDENOR.VTS;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    /// <summary>
    /// A resize handle. EditFactor gives the direction the slot grows along each axis.
    /// </summary>
    public class UISizeController : UIDraggableItem
    {
        [SerializeField] private Vector2 _editFactor = new Vector2(0, 0);

        /// <summary> Facteur de modification de la taille du slot </summary>
        public Vector2 EditFactor
        {
            get => _editFactor;
        }

        /// <summary> Coefficient multiplicateur pour effectuer le déplacement en fonction du redimensionnement du slot. </summary>
        public Vector2 ScalingPivot
        {
            // Converts the edit factor to a pivot. For example, a factor of (1, -1) gives (0, 1),
            // and a factor of 0 gives 0.5.
            get => -(_editFactor - Vector2.one) / 2;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            // Draws the handle on top of its siblings while it is being dragged.
            transform.SetAsLastSibling();
        }

        protected override Texture2D GetCursor()
        {

            if (EngineAssets.Exists)
            {
                // The cursor follows the handle's z rotation, so a rotated slot shows a matching
                // resize arrow.
                return EngineAssets.Instance.GetSizeEditCursor(EditFactor.Rotate(transform.eulerAngles.z));
            }
            return null;
        }
    }
}
