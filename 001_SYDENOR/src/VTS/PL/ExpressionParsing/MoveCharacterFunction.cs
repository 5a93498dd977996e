/*
 * Expression function moveCharacter tweens a character's avatar to one of the current scenery's
 * character slots. The overloads default the duration to 1 and the delay to 0. The call does
 * nothing if any of these is missing: the ScenarioMain, the scenery, the avatar or the config. It
 * also does nothing if either index is out of range.
 */
using UnityEngine;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.Avatars;
using SYDENOR.ExpressionParsing;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class MoveCharacterFunction : Function
    {
        public MoveCharacterFunction() : base("moveCharacter")
        {
            AddVoidOverload((int characterIndex, int slotIndex) =>
            {
                MoveCharacter(characterIndex, slotIndex);
            });
            AddVoidOverload((int characterIndex, int slotIndex, float duration) =>
            {
                MoveCharacter(characterIndex, slotIndex, duration);
            });
            AddVoidOverload((int characterIndex, int slotIndex, float duration, float delay) =>
            {
                MoveCharacter(characterIndex, slotIndex, duration, delay);
            });
        }

        static void MoveCharacter(int characterIndex, int slotIndex, float duration = 1, float delay = 0)
        {
            if (!Singleton<ScenarioMain>.Exists) return;

            var scenarioMain = Singleton<ScenarioMain>.Instance;
            if (scenarioMain.CurrentSceneryHandler == null
                || scenarioMain.CurrentSceneryHandler.Scenery == null) return;

            // Script indices are 1-based: character 1 maps to Project.Characters[0], and 0 becomes
            // -1, which fails IsValidIndex.
            --characterIndex;
            if (!(scenarioMain.Project.Characters.IsValidIndex(characterIndex))) return;
            var character = scenarioMain.Project.Characters[characterIndex];

            var videoPlayerAvatar = scenarioMain.GetAvatarByCharacterID(character.ID.Value);
            if (videoPlayerAvatar == null) return;

            // The slot index is 1-based in the same way, so moveCharacter(2, 3) uses Characters[1]
            // and CharacterSlots[2].
            --slotIndex;
            var config = scenarioMain.CurrentSceneryHandler.Scenery.Config;
            if (config == null) return;
            if (!config.CharacterSlots.IsValidIndex(slotIndex)) return;

            // Any translator already on the avatar is stopped and destroyed before a new one is
            // added, so the previous tween stops driving the avatar.
            if (videoPlayerAvatar.TryGetComponent<CharacterTranslator>(out var translator))
            {
                translator.Stop();
            }
            var newTranslator = videoPlayerAvatar.gameObject.AddComponent<CharacterTranslator>();
            newTranslator.Init(config.CharacterSlots[slotIndex], duration, delay);
        }
    }
}
