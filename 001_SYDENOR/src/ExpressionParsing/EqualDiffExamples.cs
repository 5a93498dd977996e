/*
 * Sample expressions separated by semicolons, each with a {0} slot for the operator, pairing
 * integers, decimals, booleans, quoted strings or mixed operand types.
 */
using UnityEngine;

namespace SYDENOR.ExpressionParsing
{
	public static class EqualDiffExamples
	{
		public const string II = "3 {0} 5;8 {0} 8;12 {0} 10";
		public const string IF = "3 {0} 5.2;8 {0} 8.0;12 {0} 10";
		public const string FI = "3.2 {0} 5;8.0 {0} 8;12.3 {0} 10.0";
		public const string FF = "3.2 {0} 5.75;8.38 {0} 8.38;12.3 {0} 10.43";
		public const string BB = "true {0} false;(3 < 5) {0} (8 <= 10)";
		public const string SS = "'Paris' {0} 'Paris';'Paris' {0} ' Paris';'Paris' {0} 'New York'";
        public const string OO = "true {0} 42;13.37 {0} 'New York'";
	}
}
