using UnityEngine;

namespace SYDENOR.VTS
{
    public class MediaSlot : ScenerySlot
    {
        public Vector2Data Size { get; private set; }

        protected override void Create(bool isNew)
        {
            base.Create(isNew);
            // Zero means no size has been set yet; "s" is the stored key.
            Size = Data.GetOrCreate(nameof(Size), "s", Vector2.zero);
        }
    }
}
