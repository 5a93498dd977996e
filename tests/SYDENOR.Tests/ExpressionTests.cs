using System;
using SYDENOR.ExpressionParsing;
using Xunit;

namespace SYDENOR.Tests
{
    public class ExpressionTests
    {
        private static ExpressionParser ParserWithX(object x)
        {
            // Only x is known; any other name throws UnknownVariableException when it is looked
            // up.
            return new ExpressionParser(name => name == "x" ? x : throw new UnknownVariableException(name));
        }

        [Fact]
        public void EvaluatesVariablesAndFunctionsAndRejectsMalformedText()
        {
            var parser = ParserWithX(3);

            // Integer operands give a boxed int, so the result equals the int 7.
            Assert.Equal(7, parser.GetValue("1 + 2 * x"));
            Assert.Equal(3, parser.GetValue("max(2, x)"));
            var error = Assert.Throws<ParserException>(() => parser.GetValue("1 +"));
            Assert.Equal(EParserError.MissingOperand, error.Error);
        }

        /// <summary>
        /// * and % share one precedence and group left: 2 * 3 % 4 is (2 * 3) % 4 = 2. Likewise 10 -
        /// 4 - 3 = 3.
        /// </summary>
        [Theory]
        [InlineData("1 + 2 * 3", 7)]
        [InlineData("(1 + 2) * 3", 9)]
        [InlineData("10 - 4 - 3", 3)]
        [InlineData("2 * 3 % 4", 2)]
        [InlineData("-2 * -3", 6)]
        public void OperatorsFollowPrecedenceAndLeftAssociativity(string expression, int expected)
        {
            Assert.Equal(expected, new ExpressionParser().GetValue(expression));
        }

        [Fact]
        public void AndBindsTighterThanOrAndShortCircuits()
        {
            var calls = 0;
            var parser = new ExpressionParser(name => { calls++; return false; });

            // Since and binds tighter, this is true or (false and false). Grouped the other way it
            // would give false.
            Assert.Equal(true, parser.GetValue("true or false and false"));
            Assert.Equal(false, parser.GetValue("false and y"));
            Assert.Equal(true, parser.GetValue("true or y"));
            // y is never looked up because the right side is skipped once the left side decides
            // the result.
            Assert.Equal(0, calls);
        }

        [Fact]
        public void UnknownNamesAreReportedWithTheirName()
        {
            var function = Assert.Throws<UnknownElementException>(() => new ExpressionParser().GetValue("2 + foo(1)"));
            Assert.Equal(EParserError.UnknownFunction, function.Error);
            Assert.Equal("foo", function.Name);
            // The index is where the name starts: "2 + " is 4 characters.
            Assert.Equal(4, function.ErrorIndex);

            // With no evaluator an unknown variable fails at parse time; with one, at evaluation.
            var variable = Assert.Throws<UnknownVariableException>(() => new ExpressionParser().ParseExpression("y + 1"));
            Assert.Equal("y", variable.Name);
            var parsed = ParserWithX(1).ParseExpression("y + 1");
            Assert.Throws<UnknownVariableException>(() => parsed.GetValue());
            // The ? suffix asks whether a variable exists and gives false instead of throwing.
            Assert.Equal(false, ParserWithX(1).GetValue("y?"));
            Assert.Equal(true, ParserWithX(1).GetValue("x?"));
        }

        [Fact]
        public void ExternalVariablesAreReadAgainAtEachEvaluation()
        {
            var x = 1;
            // The evaluator is called at every GetValue, so a parsed expression sees later
            // changes.
            var expression = new ExpressionParser(name => x).ParseExpression("x * 10");

            Assert.Equal(10, expression.GetValue());
            x = 4;
            Assert.Equal(40, expression.GetValue());
        }

        [Fact]
        public void DivisionByZeroThrowsForIntegersOnly()
        {
            var parser = new ExpressionParser();

            Assert.Throws<DivideByZeroException>(() => parser.GetValue("1 / 0"));
            // Float division by zero gives infinity, as IEEE arithmetic does. Integer division
            // truncates, while divide() always gives a float.
            Assert.Equal(float.PositiveInfinity, parser.GetValue("1.0 / 0"));
            Assert.Equal(1, parser.GetValue("3 / 2"));
            Assert.Equal(3.5f, parser.GetValue("divide(7, 2)"));
        }

        [Theory]
        [InlineData("", EParserError.EmptyExpression, -1)]
        [InlineData("(1 + 2", EParserError.BadParenthesis, -1)]
        [InlineData("1 + 2)", EParserError.BadParenthesis, 5)]
        [InlineData("1 2", EParserError.MissingOperator, 2)]
        [InlineData("\"abc", EParserError.MissingQuote, 3)]
        [InlineData("2ab + 1", EParserError.NumberParsingError, 0)]
        [InlineData("max(1,)", EParserError.MissingExpression, 6)]
        public void MalformedTextGivesTheErrorAndPosition(string expression, EParserError error, int index)
        {
            var exception = Assert.ThrowsAny<ParserException>(() => new ExpressionParser().GetValue(expression));

            Assert.Equal(error, exception.Error);
            Assert.Equal(index, exception.ErrorIndex);
        }

        [Fact]
        public void WrongArgumentTypesAreRejected()
        {
            var exception = Assert.ThrowsAny<ParserException>(() => new ExpressionParser().GetValue("sqrt(\"a\")"));

            Assert.Equal(EParserError.WrongParameters, exception.Error);
        }
    }
}
