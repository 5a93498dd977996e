/*
 * Defines named functions for the scenario expression language, each registered under the name
 * passed to the base constructor and implemented as one or more typed overloads added with
 * AddOverload or AddVoidOverload. Most overloads first check ScenarioMain.Exists and then read or
 * change state on the ScenarioMain singleton: the current game, the graph manager, commit
 * settings, the scenery and its avatars. With no scenario running, they do nothing or return an
 * empty or false value. The walk and turn functions take 1-based character and slot indices from
 * scripts and convert them to 0-based indices. They report a bad index, a missing avatar or a
 * non-standing posture by throwing a ParserException with a localized message.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.ExpressionParsing;

using SYDENOR.ExpressionParsing;

using UnityEngine.UI;
using UnityEngine;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    //! Get from a scenario the max score of each skill used by scenario.
    public class GetSkillMaxScoresFunction : Function
    {
        public GetSkillMaxScoresFunction() : base ("getSkillMaxScores")
        {
            // The result has one entry for each entry of Scenario.SkillEvals whose skill appears
            // in the current game's UsedSkills, in SkillEvals order. With no scenario running, the
            // result is an empty list.
            AddOverload<List<object>>(() =>
            {
                if (ScenarioMain.Exists)
                {
                    ScenarioMain scenarioMain = ScenarioMain.Instance;
                    List<object> ret = new List<object>();
                    foreach (var skillEvValue in scenarioMain.Scenario.SkillEvals)
                    {
                        if (scenarioMain.CurrentGame.UsedSkills.Contains(skillEvValue.SkillID.Value))
                        {
                            // The Max of the last rule in the list is taken as the skill's top
                            // score. A used skill with no rules counts as out of 100.
                            if (skillEvValue.Rules.Count > 0)
                                ret.Add(skillEvValue.Rules.GetLast().Max.Value);
                            else
                                ret.Add(100);
                        }
                    }
                    return ret;
                }
                else
                    return new List<object>();
            });
        }
    }

    //! Check whether the current game has a given badge.
    public class HasBadgeFunction : Function
    {
        public HasBadgeFunction() : base("hasBadge")
        {
            AddOverload((Badge badge) =>
            {
                // The && short-circuits, so CurrentGame is never touched and false is returned
                // when no scenario exists.
                return ScenarioMain.Exists && ScenarioMain.Instance.CurrentGame.HasBadge(badge);
            });
        }
    }

    //! Convert a flag list [true/false] to a hexa string equivalent.
    public class FlagListToHexaFunction : Function
    {
        public FlagListToHexaFunction() : base("flagListToHexa")
        {
            AddOverload((List<object> flagList) =>
            {
                try
                {
                    // Each element is cast to bool, so a non-bool element throws and falls through
                    // to the empty string. In the example
                    // [true,false,true,true,true,false,false,true], the first flag is the high
                    // bit: 1011 gives B and 1001 gives 9.
                    return MathUtils.BitsToHexa(flagList.ConvertAll(v => (bool)v));
                }
                catch { }

                // Returned for any exception from the cast or the conversion, including a null
                // list.
                return "";
            }, "#{0}([true,false,true,true,true,false,false,true]);'B9'");
        }
    }

    //! Convert a hexa string to a flag list [true/false] equivalent.
    public class HexaToFlagListFunction : Function
    {
        public HexaToFlagListFunction() : base("hexaToFlagList")
        {
            AddOverload((string hexa) =>
            {
                try
                {
                    // Each bool is boxed to object so the result has the List<object> type that
                    // expression lists use. 'B9' gives back the eight flags of the example.
                    return MathUtils.HexaToBits(hexa).ConvertAll<object>(f => f);
                }
                catch { }

                // An unparsable string yields an empty list instead of an error.
                return new List<object>();
            }, "#{0}('B9');[true,false,true,true,true,false,false,true]");
        }
    }


    //! Copy a string to clipboard.
    public class CopyToClipboardFunction : Function
    {
        public CopyToClipboardFunction() : base("copyToClipboard")
        {
            AddVoidOverload((string str) =>
            {
                Utils.CopyStringToClipboard(str);
            });
        }
    }

    //! Allow or disallow multiple command executions by frame.
    public class AllowMultipleExecByFrameFunction : Function
    {

        public AllowMultipleExecByFrameFunction() : base("allowMultipleExecByFrame")
        {
            AddVoidOverload((bool value) =>
            {
                if (ScenarioMain.Exists)
                {
                    // True raises the per-frame block execution cap to 1000, and false sets it
                    // back to 1.
                    ScenarioMain.Instance.GraphManager.MaxBlockExecByFrame = (value) ? 1000 : 1;
                }
            });
        }
    }

    //! Send data to web page for web version.
    public class SendDataToWebPageFunction : Function
    {
        public SendDataToWebPageFunction() : base("sendDataToWebPage")
        {
            AddVoidOverload((string key, string value) =>
            {
                // The key and value are forwarded only while a scenario is running.
                if (ScenarioMain.Exists)
                    WebGLCallsWrapper.SendDataToWebPageCall(key, value);
            });
        }
    }

    //! Get data from web page for web version.
    public class GetDataFromWebPageFunction : Function
    {
        public GetDataFromWebPageFunction() : base("getDataFromWebPage")
        {
            AddOverload((string key) =>
            {
                // Returns an empty string when no scenario exists, so scripts always get a string.
                return (ScenarioMain.Exists) ? WebGLCallsWrapper.GetDataFromWebPageCall(key) : "";
            });
        }
    }

    //! Enable/Disable periodic commit.
    public class EnablePeriodicCommitFunction : Function, ISFFunction
    {
        public EnablePeriodicCommitFunction() : base("enablePeriodicCommit")
        {
            AddVoidOverload((bool enabled) =>
            {
                if (ScenarioMain.Exists)
                {
                    ScenarioMain.Instance.EnablePeriodicCommit = enabled;
                }
            });
        }
    }

    //! Commit current game data.
    public class CommitGameDataFunction : Function, ISFFunction
    {
        public CommitGameDataFunction() : base("commitGameData")
        {
            AddVoidOverload(() =>
            {
                // Commit current data
                if (ScenarioMain.Exists)
                    ScenarioMain.Instance.CommitGameData();
            });
        }
    }

    //! Commit current game data and mark it as finished.
    public class CommitFinalGameDataFunction : Function, ISFFunction
    {
        public CommitFinalGameDataFunction() : base("commitFinalGameData")
        {
            AddVoidOverload(() =>
            {
                if (ScenarioMain.Exists)
                {
                    ScenarioMain scenarioMain = ScenarioMain.Instance;

                    // The finished flag is set before committing, so the commit includes it.
                    scenarioMain.CurrentGame.SetFinished(true);

                    // Commit current data
                    scenarioMain.CommitGameData();
                }
            });
        }
    }

    //! Ends current game and starts a new one.
    public class RestartScenarioFunction : Function, ISFFunction
    {
        public RestartScenarioFunction() : base("restartScenario")
        {
            AddVoidOverload(() =>
            {
                if (!ScenarioMain.Exists) return;

                ScenarioMain scenarioMain = ScenarioMain.Instance;
                // The game is unpaused before the scene is reloaded.
                scenarioMain.PauseGame(false);
                // Block UI input
                scenarioMain.GetComponentInParent<Canvas>().rootCanvas.GetComponent<GraphicRaycaster>().enabled = false;
                // Reloading "ScenarioScene" behind an instant black fade is what starts the new
                // game. Input was blocked on the root canvas just before, so it cannot reach the
                // old UI during the fade.
                PersistentSingleton<TransitionManager>.Instance.StartSceneInstantFading("ScenarioScene", Color.black, true, true);
            });
        }
    }

    //! Exit project.
    public class ExitProjectFunction : Function, ISFFunction
    {
        /// <summary>
        /// Scripts call this as "exitExperience", not by the class name.
        /// </summary>
        public ExitProjectFunction() : base("exitExperience")
        {
            AddVoidOverload((bool finished) =>
            {
                if (ScenarioMain.Exists)
                {
                    ScenarioMain scenarioMain = ScenarioMain.Instance;

                    // Set that we need to force exiting
                    scenarioMain.ForceExitExperienceAtScenarioEnd = true;

                    // Set if game is finished
                    scenarioMain.CurrentGame.SetFinished(finished);

                    // The exit flag and the finished state are both set before the delayed end is
                    // started.
                    scenarioMain.EndScenarioWithDelay();
                }
            });
        }
    }

    /// <summary>
    /// Walk a character from its position to a specific slot.
    /// </summary>
    public class WalkCharacterFunction : Function
    {
        public WalkCharacterFunction() : base("walkTo")
        {
            // The two-argument form always applies the slot's end rotation.
            AddVoidOverload((int characterIndex, int slotIndex) =>
            {
                WalkTo(characterIndex, slotIndex, true);
            });

            AddVoidOverload((int characterIndex, int slotIndex, bool setEndRotation) =>
            {
                WalkTo(characterIndex, slotIndex, setEndRotation);
            });
        }

        /// <summary>
        /// Returns silently when there is no scenario, scenery handler or scenery. Otherwise it
        /// validates in order: character index, avatar presence, standing posture, scenery config
        /// and slot index. The first failed check throws.
        /// </summary>
        private static void WalkTo(int characterIndex, int slotIndex, bool setEndRotation)
        {
            if (!ScenarioMain.Exists) return;

            ScenarioMain scenarioMain = ScenarioMain.Instance;

            if (scenarioMain.CurrentSceneryHandler == null || scenarioMain.CurrentSceneryHandler.Scenery == null)
                return;

            // Scripts count from 1, so walkTo(2, 3) uses character 1 and slot 2. Error messages
            // add 1 back so they show the number the script used.
            characterIndex--;

            if (!scenarioMain.Project.Characters.IsValidIndex(characterIndex))
                throw new ParserException(EParserError.CustomError, Loc.Format("VarError_InvalidCharIndex", characterIndex + 1));

            Character character = scenarioMain.Project.Characters[characterIndex];

            VTSAvatar avatar = scenarioMain.GetAvatarByCharacterID(character.ID.Value, false);
            if (avatar == null)
                throw new ParserException(EParserError.CustomError, Loc.Format("VarError_InvalidCharIndex", characterIndex + 1));

            // Only an avatar in the Stand posture may walk. Any other posture is a script error.
            if (avatar.Posture != EPosture.Stand)
                throw new ParserException(EParserError.CustomError, Loc.Get("VarError_InvalidCharPosture"));

            slotIndex--;

            SceneryConfig sceneryconfig = scenarioMain.CurrentSceneryHandler.Scenery.Config;

            // A scenery without a config is reported the same way as an out-of-range slot.
            if (sceneryconfig == null || !sceneryconfig.CharacterSlots.IsValidIndex(slotIndex))
                throw new ParserException(EParserError.CustomError, Loc.Format("VarError_InvalidSlotIndex", slotIndex + 1));

            CharacterSlot slot = sceneryconfig.CharacterSlots[slotIndex];

            // Go
            VTSAvatarWalkTo.WalkTo(avatar, slot.Position.Value, slot.Rotation.Value, setEndRotation);
        }
    }

    /// <summary>
    /// Turn a character to a specific slot or to camera.
    /// </summary>
    public class TurnCharacterFunction : Function
    {
        public TurnCharacterFunction() : base("turnTo")
        {
            AddVoidOverload((int characterIndex, int slotIndex) =>
            {
                TurnTo(characterIndex, slotIndex);
            });
        }

        /// <summary>
        /// Applies the same character checks as WalkTo. A script slot of 0 or below turns the
        /// character toward the main camera. For example, turnTo(1, 0) gives slotIndex -1, so the
        /// avatar looks at Camera.main.
        /// </summary>
        private static void TurnTo(int characterIndex, int slotIndex)
        {
            if (!ScenarioMain.Exists) return;

            ScenarioMain scenarioMain = ScenarioMain.Instance;

            if (scenarioMain.CurrentSceneryHandler == null || scenarioMain.CurrentSceneryHandler.Scenery == null)
                return;

            characterIndex--;

            if (!scenarioMain.Project.Characters.IsValidIndex(characterIndex))
                throw new ParserException(EParserError.CustomError, Loc.Format("VarError_InvalidCharIndex", characterIndex + 1));

            Character character = scenarioMain.Project.Characters[characterIndex];

            VTSAvatar avatar = scenarioMain.GetAvatarByCharacterID(character.ID.Value, false);
            if (avatar == null)
                throw new ParserException(EParserError.CustomError, Loc.Format("VarError_InvalidCharIndex", characterIndex + 1));

            if (avatar.Posture != EPosture.Stand)
                throw new ParserException(EParserError.CustomError, Loc.Get("VarError_InvalidCharPosture"));

            slotIndex--;

            Vector3 posToLook;

            // The camera branch never reads the scenery config, so it works even when the config
            // is null.
            if (slotIndex < 0)
                posToLook = Camera.main.transform.position;
            else
            {
                SceneryConfig sceneryconfig = scenarioMain.CurrentSceneryHandler.Scenery.Config;

                if (sceneryconfig == null || !sceneryconfig.CharacterSlots.IsValidIndex(slotIndex))
                    throw new ParserException(EParserError.CustomError, Loc.Format("VarError_InvalidSlotIndex", slotIndex + 1));

                CharacterSlot slot = sceneryconfig.CharacterSlots[slotIndex];
                posToLook = slot.Position.Value;
            }

            // Go
            VTSAvatarWalkTo.TurnTo(avatar, posToLook);
        }
    }
}
