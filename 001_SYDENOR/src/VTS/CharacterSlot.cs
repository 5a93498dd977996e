/*
 * Stores a scenery slot's character settings in the slot's data store: posture, whether it is a
 * playable avatar, a default look target and the slot ids it must not look at. Create fetches or
 * creates these values after the base slot data exists. The view position is the slot position
 * raised by a height that depends on posture.
 */
namespace SYDENOR.VTS
{
    using Catalog;
    using UnityEngine;

    public class CharacterSlot : ScenerySlot
    {
        /// <summary>
        /// These negative values are look-target markers, so they cannot clash with real slot ids;
        /// a new slot defaults to LOOK_ONESELF.
        /// </summary>
        public const int LOOK_CAMERA = -1;
        public const int LOOK_ONESELF = -2;


        public StringEnumData<EPosture> Posture { get; private set; }
        public BoolData IsPlayableAvatar { get; private set; }
        public IntData DefaultLookTargetSlot { get; private set; }
        public ListData NotLookableSlotsData { get; private set; }


        protected override void Create(bool isNew)
        {
            base.Create(isNew);

            Posture = Data.GetOrCreateStringEnum(nameof(Posture),"pr", EPosture.Stand);
            DefaultLookTargetSlot = Data.GetOrCreate(nameof(DefaultLookTargetSlot),"d", LOOK_ONESELF);
            NotLookableSlotsData = Data.GetOrCreateList("NotLookableSlot", "n");
            IsPlayableAvatar = Data.GetOrCreate(nameof(IsPlayableAvatar),"pa", true);
        }
        public bool CanLookAt(int slotId)
        {
            // Returns false when any list entry, read as IntData, equals slotId; an empty list
            // allows every id.
            return !NotLookableSlotsData.ContainsOne(data => ((IntData)data).Value == slotId);
        }

        public Vector3 GetPosOffset()
        {
            // A standing character gets 1.5 and any other posture gets 1, so a standing slot at
            // (2,0,3) has its view position at (2,1.5,3).
            var characterHeight = Posture.Value == EPosture.Stand ? 1.5f : 1f;
            return new Vector3(0, characterHeight, 0);
        }

        public Vector3 GetViewPos()
        {
            return Position.Value + GetPosOffset();
        }
    }
}
