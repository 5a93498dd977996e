/*
 * Group block that owns an inner graph of blocks and can also act as a named function with
 * parameters. Init binds the function parameters and then builds the inner graph from the stored
 * "Graph" dictionary. When no graph is stored, it creates a start block linked to an end block.
 * Init then locates the start and end blocks. A function group cannot be connected and its
 * connectors cannot be deleted. Additional data is passed through to every inner block.
 */
using System;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class GroupBlock : AbstractGroupBlock
    {
        public StringData CustomColor { get; private set; }
        public BoolData IsFunction { get; private set; }
        public ObservableList<FunctionParam> FunctionParams { get; private set; }

        public override int Variant
        {
            get => IsFunction.Value ? 1 : 0;
        }


        public GroupBlock() : base("Group")
        {
            EditableParamsInReviewer = true;

            FunctionParams = new ObservableList<FunctionParam>();
        }


        protected override void Init(DictionaryData parameters)
        {
            base.Init(parameters);
            CustomColor = parameters.GetOrCreate("c", "Color", string.Empty);
            // A missing or empty colour is replaced by opaque mid grey, RGB 150,150,150, stored as
            // a hex string.
            if (string.IsNullOrEmpty(CustomColor.Value))
            {
                CustomColor.Value = ColorUtils.Rgb(150, 150, 150, 255).ToHexa();
            }
            IsFunction = parameters.GetOrCreate("f", false);

            BindUtils.Bind<FunctionParam>(
                parameters.GetOrCreateList("p"),
                FunctionParams
            );

            // The return value is ignored; the check below relies on graphData being null when
            // nothing is stored under "Graph".
            Data.TryGetDictionary("Graph", out DictionaryData graphData);
            Graph = new Graph(Project, Owner.BlockFactory, graphData);
            Graph.SetContainer<GroupBlock>(this);
            Graph.MainColor = Owner.MainColor;

            if (graphData == null)
            {
                Block start = Graph.AddBlock<GroupStartBlock>(new Vector2(-320, 0));
                Block end = Graph.AddBlock<GroupEndBlock>(new Vector2(320, 24));

                Graph.AddLink(start, end);
                // The new graph's data is added under "Graph", so it is stored and found by the
                // lookup above on the next load.
                Data.Add("Graph", Graph.Data);
            }

            // Runs after the graph exists in both branches, so StartBlock and EndBlock refer to
            // this graph.
            UpdateStartAndEndBlocks();
        }


        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            // A function group whose name no function call uses gets a warning.
            if (refs.searchSuggestions && IsFunction.Value && !refs.FunctionCallNames.Contains(Name.Value))
            {
                refs.AddSuggestion(ESuggestionType.Warning, null, "FunctionBlockNotReferenced", Name.Value);
            }
            GetGraphRefs(refs);
        }


        public override void GetDisplayedNameInfo(DisplayedNameInfo info)
        {
            if (Name.IsNullOrEmpty)
            {
                base.GetDisplayedNameInfo(info);
                return;
            }
            info.rawText = Name.Value;
            info.fontStyle = FontStyles.Italic;
        }

        public override Color GetColorToDisplay()
        {
            return CustomColor.Value.HexaToColor();
        }


        public override bool CanBeConnected()
        {
            return !IsFunction.Value;
        }


        public override bool IsConnectorDeletable(BlockConnector connector)
        {
            return !IsFunction.Value;
        }


        public override void GetAdditionalData(DictionaryData addData)
        {
            foreach (Block block in Graph.Blocks)
            {
                block.GetAdditionalData(addData);
            }
        }


        public override void ApplyAdditionalData(DictionaryData addData)
        {
            foreach (Block block in Graph.Blocks)
            {
                block.ApplyAdditionalData(addData);
            }
        }
    }
}
