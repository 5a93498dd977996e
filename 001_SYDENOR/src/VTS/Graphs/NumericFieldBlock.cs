/*
 * Adds to NumberAbstractBlock an expected answer, given either as a literal or as an expression,
 * and flags for decimal and negative input. OnGetRefs reports whichever form is set, and
 * NumericFieldBlockInfo pairs the block with PlayerNumericFieldBlock.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
public class NumericFieldBlock : NumberAbstractBlock
{
    public StringData ExpectedAnswer { get; private set; }
    public StringData ExpectedAnswerExpression { get; private set; }

    public BoolData AllowDecimal { get; private set; }
    public BoolData AllowNegative { get; private set; }

    public NumericFieldBlock()
        : base("NumericField")
    { }

    protected override void Init(DictionaryData parameters)
    {
        base.Init(parameters);

        // The literal answer defaults to the string "0", while the expression starts empty.
        ExpectedAnswer = parameters.GetOrCreate("ea", "0");
        ExpectedAnswerExpression = parameters.GetOrCreate("eae", string.Empty);
        AllowDecimal = parameters.GetOrCreate("ad", false);
        AllowNegative = parameters.GetOrCreate("an", false);
    }

    protected override string GetRecapTitleKey() => "Recap_Content_NumericField";

    protected override void OnGetRefs(RefsCollector refs)
    {
        base.OnGetRefs(refs);

        // When HasValue is true, only the expression's variables are searched; otherwise the
        // literal answer is added as non-localized text.
        if (ExpectedAnswerExpression.HasValue)
        {
            refs.SearchVariableRefsInExpression(ExpectedAnswerExpression);
        }
        else
        {
            refs.AddNotLocalizedText(ExpectedAnswer, true);
        }
    }
}

public class NumericFieldBlockInfo : BlockInfoContainer<NumericFieldBlock, PlayerNumericFieldBlock>
{ }
}
