/*
 * Turns the model's look-target entries into gaze commands on the avatars in the simulation, then
 * always continues the graph through the True output. Each entry is keyed by character ID. Entries
 * of type Manual, and entries whose character has no avatar, are skipped without affecting the
 * others.
 */
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Graphs;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerCharacterLookAtBlock : GenericPlayerBlock<CharacterLookAtBlock>
    {

        public override void OnExecute()
        {
            foreach (var kv in Model.LookTargets)
            {
                CharacterLookTargetInfo lookTarget = kv.Value;
                // Manual targets issue no command here, so that avatar keeps whatever gaze it
                // already has.
                if (lookTarget.Type.Value != ELookTargetType.Manual)
                {

                    VTSAvatar avatar = _sim.GetAvatarByCharacterID(kv.Key, false);

                    if (avatar == null)
                    {
                        continue;
                    }

                    string id = lookTarget.TargetID.Value;
                    float delay = lookTarget.Delay.Value;
                    float time = lookTarget.Duration.Value;
                    // Every command in this block uses the same fixed priority of 1.
                    int priority = 1;

                    switch (lookTarget.Type.Value)
                    {
                        case ELookTargetType.Auto:
                            avatar.ResetLookAt(delay, priority);
                            break;
                        case ELookTargetType.Forward:
                            avatar.AddLookForwardCommand(delay, time, priority);
                            break;
                        case ELookTargetType.Character:
                            // The target ID is resolved to another avatar with the same lookup
                            // used for the avatar that looks.
                            VTSAvatar targetCharacter = _sim.GetAvatarByCharacterID(id, false);
                            avatar.AddLookAtAvatarCommand(targetCharacter, delay, time, priority);
                            break;
                        case ELookTargetType.POI:
                            {
                                // For POI targets the ID is stored as a string and must parse as
                                // an integer scenery POI index. A null ID, a non-numeric ID or an
                                // unknown POI issues no command, and execution still reaches the
                                // True output.
                                if (id != null && int.TryParse(id, out int intId))
                                {
                                    var targetTransform = _sim.GetSceneryPOI(intId);

                                    if (targetTransform != null)
                                    {
                                        avatar.AddLookCommand(targetTransform, true, delay, time, priority, 0.075f);
                                    }
                                }
                                break;
                            }
                    }
                }
            }

            TriggerOutput(EFlowOutput.True);
        }
    }
}
