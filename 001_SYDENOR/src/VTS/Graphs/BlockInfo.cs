/*
 * Holds the read-only description of one block type, copied from its BlockInfoContainer, plus
 * values derived from it. These are the display color, the pack feature it needs, its doc and
 * tutorial keys and whether it works in VR. SetConstructors then adds one model ConstructorInfo
 * per configuration icon, plus a player factory. MainConstructor, the first of those, only exists
 * after that call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class BlockInfo
    {
        public readonly string type;
        public readonly bool inScenario;
        public readonly bool inScene;
        public bool onlyInListMenu;
        public readonly bool inLibrary;
        public readonly bool vr;
        public readonly bool gazeCompatible;
        public readonly bool isDefaultBlock;
        public readonly bool editableInReviewer;
        public readonly EBlockCategory category;
        public readonly Color color;
        public readonly string neededFeature;

        public readonly bool showVariantsInLibrary;
        public readonly bool hasDoc;
        public readonly string docKeyOverride;

        public readonly string tutoVideoKeyEN;
        public readonly string tutoVideoKeyFR;

        public const string BLOCK_TUTO_KEY_PREFIX = "_Block_Tuto_";

        public static readonly Color transitionBlockColor = StringExtensions.HexaToColor("#FA9205");
        public static readonly Color interactionBlockColor = StringExtensions.HexaToColor("#8CB900");
        public static readonly Color utilsBlockColor = StringExtensions.HexaToColor("#227E93");

        public const string TRANSITION_STYLE = "transition_block";
        public const string INTERACTION_STYLE = "interaction_block";
        public const string UTILS_STYLE = "utils_block";

        public bool NeedsFeature => !string.IsNullOrEmpty(neededFeature);

        public ConstructorInfo[] ModelConstructors { get; private set; }
        public ConstructorInfo MainConstructor => ModelConstructors[0];

        public Func<PlayerBlock> PlayerConstructor { get; private set; }

        public BlockInfo(BlockInfoContainer container)
        {
            type = container.BlockType;
            inScenario = container.inScenario;
            inScene = container.inScene;
            isDefaultBlock = container.isDefaultBlock;
            editableInReviewer = container.editableInReviewer;
            onlyInListMenu = container.onlyInListMenu;
            inLibrary = container.inLibrary;
            vr = container.vr;
            gazeCompatible = container.gazeCompatible;
            category = container.category;
            showVariantsInLibrary = container.showVariantsInLibrary;
            hasDoc = container.hasDoc;
            docKeyOverride = container.docKeyOverride;
            tutoVideoKeyEN = container.tutoVideoKeyEN;
            tutoVideoKeyFR = container.tutoVideoKeyFR;
            // Only the first pack counts: packs "A" and "B" give the feature "Pack_A". With no
            // packs, neededFeature stays null and NeedsFeature is false.
            if (container.packs != null && container.packs.Length > 0)
            {
                neededFeature = "Pack_" + container.packs[0];
            }

            color = GetColor(category, container.customColor);
        }

        public void SetConstructors<TModel, TPlayer>(List<Sprite> icons) where TModel : Block, new()
                                                                         where TPlayer : PlayerBlock, new()
        {
            // Icon i becomes variant i. The main variant keeps the plain type as its constructor
            // ID and the others get an index suffix, so three icons for type "X" give "X", "X_1"
            // and "X_2". Only variant 0 is listed in the library unless showVariantsInLibrary is
            // set.
            ModelConstructors = new ConstructorInfo[icons.Count];
            for (int i = 0; i < icons.Count; ++i)
            {
                // The loop index is copied because a C# for-loop variable is shared across
                // iterations; without the copy, every lambda would see icons.Count when it runs.
                // SetDefaultConfig receives this copy, so each variant's model knows its own
                // index.
                int id = i;
                string constructorId = type;
                if (i > 0)
                {
                    constructorId += "_" + i;
                }

                ModelConstructors[i] = new ConstructorInfo(type, constructorId, icons.Count > 1, i, (int)category,
                                                           onlyInListMenu, inLibrary && (i == 0 || showVariantsInLibrary),
                                                           showVariantsInLibrary,
                                                           color, icons[i],
                                                           owner =>
                                                           {
                                                               TModel model = new TModel();
                                                               model.SetOwner(owner);
                                                               model.SetDefaultConfig(id);
                                                               return model;
                                                           });
            }

            PlayerConstructor = () => new TPlayer();
        }

        /// <summary>
        /// customColor is used only for the Custom category. Scene and Scenario take their classes'
        /// MainColor, and any value not listed gets gray.
        /// </summary>
        public static Color GetColor(EBlockCategory category, Color customColor)
        {
            switch (category)
            {
                case EBlockCategory.None:
                    return Color.white;
                case EBlockCategory.Internal:
                    return Color.white;
                case EBlockCategory.Transition:
                    return transitionBlockColor;
                case EBlockCategory.Interaction:
                    return interactionBlockColor;
                case EBlockCategory.Utils:
                    return utilsBlockColor;
                case EBlockCategory.Scene:
                    return Scene.MainColor;
                case EBlockCategory.Scenario:
                    return Scenario.MainColor;
                case EBlockCategory.Custom:
                    return customColor;
                default:
                    return Color.gray;
            }
        }

        public string GetDocKey()
        {
            // Null when hasDoc is false. Otherwise it is the override if one is set, else "block_"
            // plus the lowercased type, so type "QA" gives "block_qa".
            return hasDoc ? (string.IsNullOrEmpty(docKeyOverride) ? "block_" + type.ToLower() : docKeyOverride) : null;
        }

        public bool HasDoc()
        {
            return !string.IsNullOrEmpty(GetDocKey());
        }

        public bool VRCompatible()
        {
            // Requires the vr flag, plus either controller input in the app or gaze support for
            // the block.
            return vr && (AppInfos.useControllerInput || gazeCompatible);
        }

        public string GetTutoVideoKey()
        {
            // The prefix plus the type, so type "QA" gives "_Block_Tuto_QA".
            return BLOCK_TUTO_KEY_PREFIX + type;
        }
    }
}
