/*
 * Configures a code-entry block on top of NumberAbstractBlock. Init adds the expected answer, its
 * optional expression and two display flags, and OnGetRefs reports either the expression's
 * variables or the literal answer. DigicodeBlockInfo ties the block to PlayerDigicodeBlock.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
public class DigicodeBlock : NumberAbstractBlock
{
    public const int CODE_MAX_CHAR = 12;

    public StringData ExpectedAnswer { get; private set; }
    public StringData ExpectedAnswerExpression { get; private set; }

    public BoolData AllowEmptyExit { get; private set; }
    public BoolData PasswordDisplay { get; private set; }

    public DigicodeBlock()
        : base("Digicode")
    { }

    protected override void Init(DictionaryData parameters)
    {
        // Base parameters are read first, so the shared instruction, score and media fields are
        // set up before the code-specific ones.
        base.Init(parameters);

        ExpectedAnswer = parameters.GetOrCreate("ea", string.Empty);
        ExpectedAnswerExpression = parameters.GetOrCreate("eae", string.Empty);
        AllowEmptyExit = parameters.GetOrCreate("ae", false);
        PasswordDisplay = parameters.GetOrCreate("pd", false);
    }

    protected override string GetRecapTitleKey() => "Recap_Content_Digicode";

    protected override void OnGetRefs(RefsCollector refs)
    {
        base.OnGetRefs(refs);

        // When an expression is set it replaces the literal answer, so only the variables it uses
        // are reported.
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

/// <summary>
/// Adds no members; it only pairs DigicodeBlock with PlayerDigicodeBlock as the type arguments of
/// BlockInfoContainer.
/// </summary>
public class DigicodeBlockInfo : BlockInfoContainer<DigicodeBlock, PlayerDigicodeBlock>
{ }
}
