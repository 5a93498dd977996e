using UnityEngine;

namespace SYDENOR.VTS
{
    public class MediaSlot : ScenerySlot
    {
        public Vector2Data Size { get; private set; }
        /// <summary>
        /// Expression that must hold for the slot's media to be shown; empty shows it.
        /// </summary>
        public StringData Condition { get; private set; }
        /// <summary>
        /// A slot of no size holds nothing.
        /// </summary>
        public bool IsEmpty => Size.Value == Vector2.zero;

        protected override void Create(bool isNew)
        {
            base.Create(isNew);
            // Zero means no size has been set yet; "s" is the stored key.
            Size = Data.GetOrCreate(nameof(Size), "s", Vector2.zero);
            Condition = Data.GetOrCreate(nameof(Condition), "x", string.Empty);
        }
    }
}
