/*
 * Selectable marker for a scenery slot. Init binds it to a slot, gives it its own material, starts
 * it deselected and makes it follow the slot's position. Selection changes and showing it both go
 * through SetSelectedColor, which sets a fixed tint whose opacity depends on the selected state.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
    public class SceneryPOIGhost : MonoBehaviour, ISelectableSceneElement
    {
        [SerializeField]
        private Renderer _renderer = default;
        [SerializeField]
        private Collider _collider = default;


        public int SlotID { get; set; }

        public ScenerySlot Slot { get; private set; }

        public Collider Collider => _collider;

        public bool IsSelected { get; private set; }


        public void Init(int slotId, ScenerySlot slot)
        {
            Slot = slot;
            SlotID = slotId;
            name = "POI " + SlotID + " Container";

            // Gives this marker a material of its own, so its tint changes stay on this marker and
            // leave other renderers alone.
            _renderer.material = new Material(_renderer.material);

            HandleOnDeselect();

            this.SetActionOnChange(Slot.Position, RefreshPosition, true);
        }

        public void RefreshPosition()
        {
            transform.position = Slot.Position.Value;
        }

        public void HandleOnSelect()
        {
            SetSelectedState(true);
        }

        public void HandleOnDeselect()
        {
            SetSelectedState(false);
        }

        private void SetSelectedState(bool value)
        {
            IsSelected = value;
            SetSelectedColor(IsSelected);
        }

        public void Display(bool visible)
        {
            _renderer.gameObject.SetActive(visible);

            if (visible)
                SetSelectedColor(IsSelected);
        }

        private void SetSelectedColor(bool selected)
        {
            Color color = "#AB0C74".HexaToColor();
            // Only the alpha differs between the two states: 0.7 when selected, 0.4 otherwise.
            color.a = selected ? 0.7f : 0.4f;
            _renderer.material.color = color;
        }
    }
}
