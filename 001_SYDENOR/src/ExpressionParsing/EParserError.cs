namespace SYDENOR.ExpressionParsing
{
    /// <summary>
    /// UnknownError is zero, so an error field that is never set reads as UnknownError.
    /// </summary>
    public enum EParserError
	{
		UnknownError, // TO USE ONLY FOR NON-IDENTIFIED ERRORS IN THE TOP-LEVEL Parse METHOD !!!
        CustomError,

		// MISSINGS
		EmptyExpression,
		BadParenthesis,
		MissingExpression,
		MissingOperator,
		MissingOperand,
		MissingQuote,

		// UNKNOWNS
		UnknownFunction,
		UnknownUnaryOperator,
		UnknownBinaryOperator,
		UnknownVariable,

		// MISC
		BadName,
		NullParameter,
        WrongParameters,

        // PARSING ERRORS
        NumberParsingError
	}
}
