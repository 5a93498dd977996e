/*
 * Extends NumberAbstractBlock with a slider range and a valid sub-range, where each bound is given
 * as a number and as an optional expression, plus a decimal limit. A new block is seeded with a 0
 * to 100 range and a 45 to 55 valid band, and OnGetRefs scans all four expressions for variable
 * references. SliderBlockInfo pairs the block with PlayerSliderBlock.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class SliderBlock : NumberAbstractBlock
    {
        public IntData DecimalLimit { get; private set; }

        public FloatData MinLimit { get; private set; }
        public StringData MinLimitExpression { get; private set; }

        public FloatData MaxLimit { get; private set; }
        public StringData MaxLimitExpression { get; private set; }

        public FloatData MinValid { get; private set; }
        public StringData MinValidExpression { get; private set; }

        public FloatData MaxValid { get; private set; }
        public StringData MaxValidExpression { get; private set; }

        public SliderBlock()
            : base("Slider")
        { }

        protected override void Init(DictionaryData parameters)
        {
            base.Init(parameters);

            DecimalLimit = parameters.GetOrCreate("dl", 0);

            MinLimit = parameters.GetOrCreate("minl", 0f);
            MinLimitExpression = parameters.GetOrCreate("minle", "");

            MaxLimit = parameters.GetOrCreate("maxl", 0f);
            MaxLimitExpression = parameters.GetOrCreate("maxle", "");

            MinValid = parameters.GetOrCreate("minv", 0f);
            MinValidExpression = parameters.GetOrCreate("minve", "");

            MaxValid = parameters.GetOrCreate("maxv", 0f);
            MaxValidExpression = parameters.GetOrCreate("maxve", "");

            // MinLimit keeps its 0 default, so a new slider spans 0 to 100 with MinValid 45 and
            // MaxValid 55; blocks without _isNew keep their stored values.
            if (_isNew)
            {
                MinValid.Value = 45;
                MaxValid.Value = 55;
                MaxLimit.Value = 100;
            }
        }

        protected override string GetRecapTitleKey() => "Recap_Content_Slider";

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            // Every expression is scanned, even an empty one, and unlike the other number blocks
            // no numeric value is reported as text.
            refs.SearchVariableRefsInExpression(MinLimitExpression, null, 0, null);
            refs.SearchVariableRefsInExpression(MaxLimitExpression, null, 0, null);

            refs.SearchVariableRefsInExpression(MinValidExpression, null, 0, null);
            refs.SearchVariableRefsInExpression(MaxValidExpression, null, 0, null);
        }
    }

    public class SliderBlockInfo : BlockInfoContainer<SliderBlock, PlayerSliderBlock>
    { }
}
