/*
 * Semicolon-separated sample calls where {0} stands for the function name, covering numbers, _pi,
 * quoted strings and booleans.
 */
using UnityEngine;

namespace SYDENOR.ExpressionParsing
{
	public static class FunctionExamples
	{
        public const string TRIGO = "{0}(1);{0}(_pi);{0}(2 * _pi)";
        public const string ROUND = "{0}(2.33);{0}(-5.3);{0}(8)";
        public const string TEXT = "{0}('Paris');{0}('New York')";
		public const string TYPE_TEST = "{0}(true);{0}(-7);{0}(3.15);{0}('Paris')";
    }
}
