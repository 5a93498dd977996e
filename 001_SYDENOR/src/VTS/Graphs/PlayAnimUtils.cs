using SYDENOR.VTS.Catalog;

namespace SYDENOR.VTS.Graphs
{
    public static class PlayAnimUtils
    {
        /// <summary>
        /// False when either argument is null, when the character sits in no used slot, or when the
        /// pose fails the avatar and posture test.
        /// </summary>
        public static bool CheckPoseCompatibility(CPose pose, Character character)
        {
            // Check if data model not destroy by OnScenePoseChange
            if (pose == null || character == null)
                return false;

            int selectedSlot = -1;
            // No break: if the character appears in several slot links, the last match wins.
            foreach (var slotLink in VTSEngine.Instance.Scene.GetUsedCharacterSlotLinks())
            {
                if (slotLink.CharacterID.Value == character.ID.Value)
                {
                    selectedSlot = slotLink.Slot.Value;
                }
            }

            // Character is not in the scenery
            if (selectedSlot < 0)
                return false;

            // Get slot posture
            ISceneryConfig scenery = VTSEngine.Instance.Project.GetScenery(VTSEngine.Instance.Scene.SceneryID.Value, true);
            // Stand is the fallback when the scenery config lists fewer slots than the selected
            // index.
            var posture = EPosture.Stand;
            if (scenery.Config.CharacterSlots.Count > selectedSlot)
            {
                posture = scenery.Config.CharacterSlots[selectedSlot].Posture.Value;
            }

            // The avatar may not be found; the private overload then returns false on a null
            // target.
            var cav = CatalogManager.GetAssetByID<CAvatar>(character.AvatarID.Value);

            return CheckPoseCompatibility(pose, cav, posture);
        }

        public static bool CheckPoseCompatibility(CPose pose, VTS.Avatars.VTSAvatar target)
        {
            return CheckPoseCompatibility(pose, target.AvatarRef, target.Posture);
        }

        /// <summary>
        /// 
        /// Check if a pose is compatible with a CAvatar and posture
        /// 
        /// </summary>
        /// <param name="pose">Pose to test</param>
        /// <param name="target"><see cref="CAvatar"/> ruled test</param>
        /// <param name="posture">CAvatar concerned posture</param>
        private static bool CheckPoseCompatibility(CPose pose, CAvatar target, EPosture posture)
        {
            // All three tests must pass: same posture, every base model bit of the avatar present
            // in the pose, and matching or unisex gender.
            if (pose == null || target == null)
                return false;

            // Posture test
            if (posture != pose.Posture.Value)
                return false;

            // BaseModel test
            if ((pose.AvailableBaseModel.Value & target.BaseModel) != target.BaseModel)
                return false;

            // Gender Test
            if (pose.Gender.Value != target.Gender && pose.Gender.Value != EGender.Generic)
                return false;

            return true;
        }
    }
}
