/*
 * Graph block holding a list of edit zones, each tied to a scene zone by ID, together with
 * block-wide output, transition, cursor and layer settings. Init binds EditZones to the "z" list
 * of the block parameters and the other settings to entries of the block data. OnGetRefs and
 * GetFontsId walk every edit zone, while GetAdditionalData and ApplyAdditionalData carry the names
 * of the scene zones the block uses so they can be recreated in a scene that lacks them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class InteractiveZoneBlock : Block, IFontBlock
    {
        public enum EZoneCursor { None, PointingHand }

        public ObservableList<EditInteractiveZoneData> EditZones { get; private set; }

        public IntData OutputTypeData { get; private set; }
        public BoolData HideOthers { get; private set; }
        public BoolData PreviousNotClickable { get; private set; }
        public BoolData CleanOnceClicked { get; private set; }

        public FloatData TransitionDuration { get; private set; }
        public BoolData SmoothAnim { get; private set; }
        public StringData VariableTransitionDuration { get; private set; }
        public IntData CursorOnHoverData { get; private set; }
        public EZoneCursor CursorOnHover { get => (EZoneCursor)CursorOnHoverData.Value; set => CursorOnHoverData.Value = (int)value; }
        public IntData Layer { get; private set; }
        public StringData VariableLayer { get; private set; }
        public StringData TranslationX { get; private set; }
        public StringData TranslationY { get; private set; }

        /// <summary>
        /// True only when OutputType is 0 and at least one zone would trigger the output by click;
        /// if every zone is hidden, unclickable or tied to an inventory item, the block does not
        /// wait.
        /// </summary>
        public bool WaitForInput
        {
            get =>
                OutputTypeData.Value == 0
                    ? EditZones.ContainsOne((z) => z.TriggersOutputWithClick)
                    : false;
        }

        /// <summary>
        /// OutputType 2 waits for the transition instead; any value other than 0 and 2 sets neither
        /// flag.
        /// </summary>
        public bool WaitForTransitionEnd => OutputTypeData.Value == 2;

        /// <summary>
        /// Names of the clicked-zone variables, e.g. VAR_CLICKED_POS_X is "_clickedZonePosX";
        /// InteractiveZoneBlockInfo declares them with their types.
        /// </summary>
        private const string VAR_PREFIX = "_clickedZone";
        public const string VAR_CLICKED_X = VAR_PREFIX + "X";
        public const string VAR_CLICKED_Y = VAR_PREFIX + "Y";
        public const string VAR_CLICKED_POS_X = VAR_PREFIX + "PosX";
        public const string VAR_CLICKED_POS_Y = VAR_PREFIX + "PosY";
        public const string VAR_CLICKED_SIZE_X = VAR_PREFIX + "SizeX";
        public const string VAR_CLICKED_SIZE_Y = VAR_PREFIX + "SizeY";
        public const string VAR_CLICKED_INDEX = VAR_PREFIX + "Index";

        public const string INDEX_MACRO = "_INDEX";

        public InteractiveZoneBlock()
            : base("InteractiveZone")
        {
            EditZones = new ObservableList<EditInteractiveZoneData>();
        }

        protected override void Init(DictionaryData parameters)
        {
            BindUtils.Bind(parameters.GetOrCreateList("z", "Zones"), this.EditZones);

            OutputTypeData = Data.GetOrCreate("zo", "OutputType", 0);
            HideOthers = Data.GetOrCreate("ho", false);
            PreviousNotClickable = Data.GetOrCreate("zp", "PreviousNotClickable", false);
            CleanOnceClicked = Data.GetOrCreate("zc", "CleanOnceClicked", true);

            TransitionDuration = Data.GetOrCreate("za", "TransitionDuration", 0.0f);
            VariableTransitionDuration = Data.GetOrCreate("vza", string.Empty);

            SmoothAnim = Data.GetOrCreate("zs", "Smooth", true);

            // The cursor is stored as an int that CursorOnHover casts, and new blocks default to
            // PointingHand.
            CursorOnHoverData = Data.GetOrCreate("ch", (int)EZoneCursor.PointingHand);

            Layer = parameters.GetOrCreate("zl", 0);
            VariableLayer = Data.GetOrCreate("vzl", string.Empty);

            TranslationX = Data.GetOrCreate("tx", string.Empty);
            TranslationY = Data.GetOrCreate("ty", string.Empty);
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }

        /// <summary>
        /// Compares the stored IDs with ==, so the match is exact and case-sensitive.
        /// </summary>
        public bool ContainsZone(string ID)
        {
            return EditZones.ContainsOne(Z => Z.ZoneID.Value == ID);
        }

        /// <summary>
        /// Adds the block-level expressions, then lets each zone add its own; hidden zones add
        /// nothing (see EditInteractiveZoneData.OnGetRefs).
        /// </summary>
        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            refs.SearchVariableRefsInExpression(VariableTransitionDuration);
            refs.SearchVariableRefsInExpression(VariableLayer);


            foreach (var zone in EditZones)
            {
                zone.OnGetRefs(refs);
            }
        }

        /// <summary>
        /// Yields one font ID per zone with a non-empty font, in list order; the same ID can appear
        /// several times.
        /// </summary>
        public IEnumerable<string> GetFontsId()
        {
            foreach (var editZone in EditZones)
            {
                string font = editZone.Style.Font.Value;
                if (!string.IsNullOrEmpty(font))
                    yield return font;
            }
        }

        /// <summary>
        /// Records, under the block's Type, each used zone's ID mapped to a clone of its scene
        /// name. Zones missing from the scene are skipped, and an ID already recorded is not added
        /// again, so two edit zones sharing an ID give one entry. Nothing is written when the block
        /// has no container scene.
        /// </summary>
        public override void GetAdditionalData(DictionaryData addData)
        {
            Scene scene = GetContainerScene();
            if (scene != null)
            {
                DictionaryData blockData = addData.GetOrCreateDictionary(Type);

                foreach (var editZone in EditZones)
                {
                    var sceneZone = InteractiveZoneGlobalData.GetZoneByID(scene, editZone.ZoneID.Value);
                    if (sceneZone != null && !blockData.ContainsKey(sceneZone.ID.Value))
                        blockData.Add(sceneZone.ID.Value, sceneZone.Name.Clone());
                }
            }
        }

        /// <summary>
        /// Reverse of GetAdditionalData, applied to the engine's current scene: each ID with a
        /// string name is added as a new zone if absent, while a zone already present keeps its
        /// existing name.
        /// </summary>
        public override void ApplyAdditionalData(DictionaryData addData)
        {
            DictionaryData blockData;
            if (VTSEngine.Instance.Scene != null && addData.TryGetDictionary(Type, out blockData))
            {
                foreach (string zoneID in blockData.Keys)
                {
                    StringData name = blockData.TryGet<StringData>(zoneID);
                    if (name != null)
                    {
                        bool isNew;
                        InteractiveZoneGlobalData.AddIfNewZone(zoneID, name.Value, out isNew);
                    }
                }
            }
        }
    }
}
