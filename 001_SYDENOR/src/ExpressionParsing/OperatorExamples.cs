/*
 * Semicolon-separated sample expressions with {0} marking each operator slot, grouped into unary,
 * binary, comparison and logical sets.
 */
using UnityEngine;

namespace SYDENOR.ExpressionParsing
{
	public static class OperatorExamples
	{
        public const string UNARY_INT = "{0}5;{0}42";
        public const string UNARY_FLOAT = "{0}5.20;{0}42.1337";

        /// <summary>
        /// Every {0} takes the same format argument, so formatting with '+' gives '3 + 2;3 + 2 +
        /// 5;(6 + 2) + (4 + -4)'.
        /// </summary>
        public const string BINARY_INT = "3 {0} 2;3 {0} 2 {0} 5;(6 {0} 2) {0} (4 {0} -4)";
        public const string BINARY_FLOAT = "3.2 {0} 2;3.2 {0} 2 {0} 5.7;(7.5 {0} 2.5) {0} (1.5 {0} -1.5)";

        public const string COMPARISON_INT = "3 {0} 5;8 {0} 8;12 {0} 10";
        public const string COMPARISON_FLOAT = "3.2 {0} 5.75;8.38 {0} 8.38;12.3 {0} 10.43";

        public const string LOGICAL = "true {0} true;true {0} false;false {0} true;false {0} false;3 < 5 {0} 8 <= 10;11 < 12 {0} 3 == -10;3 < 5 {0} 8 <= 10 {0} 'Paris' == 'New York'";
	}
}
