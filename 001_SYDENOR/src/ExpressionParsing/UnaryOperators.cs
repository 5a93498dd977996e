/*
 * Defines the three prefix operators: + returns an int or float unchanged, - negates it, and !
 * inverts a bool.
 */
namespace SYDENOR.ExpressionParsing {
    public class IdentityOperator : UnaryOperator {

        public IdentityOperator() : base('+') {

            AddOverload<int, int>((value) => value, "{0}5;{0}42");
            AddOverload<float, float>((value) => value, "{0}5.20;{0}42.1337");

        }

    }

    public class NegativeOperator : UnaryOperator {

        public NegativeOperator() : base('-') {

            // By default int arithmetic is unchecked, so negating int.MinValue gives int.MinValue
            // back.
            AddOverload<int, int>((value) => -value, "{0}5;{0}42");
            AddOverload<float, float>((value) => -value, "{0}5.20;{0}42.1337");

        }

    }

    public class LogicalNegationOperator : UnaryOperator {

        public LogicalNegationOperator() : base('!') {

            AddOverload<bool, bool>((value) => !value, "!true;!false;!(3 > 5);!(8 == 8)");

        }

    }

}
