/*
 * A Unity component holding the inspector settings of one block type; BlockInfo copies them when
 * CreateBlockInfo runs. The generic subclass ties the type to its model and player classes. It
 * puts defaultConfigIcon first and additionalConfigs after it, so the icon count is the variant
 * count and additional config k becomes variant k + 1. Variables, functions and Init are empty
 * hooks for subclasses.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public abstract class BlockInfoContainer : MonoBehaviour
    {
        public string BlockType { get; set; }

        public bool released = true;
        public bool isDefaultBlock = false;
        public bool editableInReviewer = false;
        public bool inScenario = true;
        public bool inScene = true;
        public bool onlyInListMenu = false;
        public bool inLibrary = true;
        public bool vr = false;
        public bool gazeCompatible = false;
        public EBlockCategory category;
        public Color customColor = Color.white;
        public Sprite defaultConfigIcon;
        public Sprite[] additionalConfigs;
        public bool showVariantsInLibrary = true;
        public bool hasDoc = true;
        public string[] packs;
        public string docKeyOverride;
        public string tutoVideoKeyEN;
        public string tutoVideoKeyFR;

        public abstract BlockInfo CreateBlockInfo();

        public string GetBlockTypeFromComponentName()
        {
            // Strips the "BlockInfo" suffix from the component's class name, so a component class
            // named SceneBlockInfo gives "Scene".
            return GetType().Name.RemoveSuffix(typeof(BlockInfo).Name);
        }

        public virtual IEnumerable<VTSVarDefinition> GetVariables()
        {
            yield break;
        }

        public virtual IEnumerable<Function> GetFunctions()
        {
            yield break;
        }

        public virtual void Init() { }
    }

    public abstract class BlockInfoContainer<TModel, TPlayer> : BlockInfoContainer
                                                                where TModel : Block, new()
                                                                where TPlayer : PlayerBlock, new()
    {
        public override BlockInfo CreateBlockInfo()
        {
            BlockInfo blockInfo = new BlockInfo(this);
            List<Sprite> icons = new List<Sprite>() { defaultConfigIcon };
            icons.AddRange(additionalConfigs);
            blockInfo.SetConstructors<TModel, TPlayer>(icons);
            return blockInfo;
        }
    }
}
