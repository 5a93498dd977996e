/*
 * Defines the binary operators of the expression language. Each is a BinaryOperator subclass whose
 * constructor passes a number and one or more symbols to the base class, then registers one typed
 * lambda per operand-type pair through AddOverload. The type arguments read result first, then
 * left and right operand, so AddOverload<bool, int, float> compares an int on the left with a
 * float on the right. The optional last string holds ';'-separated sample expressions with {0} in
 * the operator's place. AndOperator and OrOperator also override TryPreProcess to settle the
 * result from the left value alone.
 */
using System;
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing {

    /// <summary>
    /// The numbers given to the base constructors rise from 2 here to 8 for OrOperator, in the same
    /// order as C#'s own precedence of these operators.
    /// </summary>
    public class MultOperator : BinaryOperator {

        public MultOperator() : base(2, "*")  {

            AddOverload<int, int, int>((a, b) => a * b, "3 {0} 2;3 {0} 2 {0} 5;(6 {0} 2) {0} (4 {0} -4)");
            AddOverload<float, float, float>((a, b) => a * b, "3.2 {0} 2;3.2 {0} 2 {0} 5.7;(7.5 {0} 2.5) {0} (1.5 {0} -1.5)");

        }

    }

    public class DivOperator : BinaryOperator {

        public DivOperator() : base(2, "/") {

            // Int division truncates toward zero, so 7 / 2 is 3 and -7 / 2 is -3. An int divisor
            // of 0 throws DivideByZeroException, while the float overload yields infinity or NaN.
            AddOverload<int, int, int>((a, b) => a / b, "3 {0} 2;3 {0} 2 {0} 5;(6 {0} 2) {0} (4 {0} -4)");
            AddOverload<float, float, float>((a, b) => a / b, "3.2 {0} 2;3.2 {0} 2 {0} 5.7;(7.5 {0} 2.5) {0} (1.5 {0} -1.5)");

        }

    }

    public class ModuloOperator : BinaryOperator {

        public ModuloOperator() : base(2, "%") {

            // The int remainder takes the sign of the left operand, so -7 % 3 is -1. The float
            // overload keeps the fraction, so 8.7 % 3.1 is about 2.5.
            AddOverload<int, int, int>((a, b) => a % b, "8 {0} 3;19 {0} 4;6 {0} 2;15 {0} 15");
            AddOverload<float, float, float>((a, b) => a % b, "8.7 {0} 3.1;19.0 {0} 4.25;6.50 {0} 3.25;15.7 {0} 15.7");

        }

    }

    public class AddOperator : BinaryOperator {

        public AddOperator() : base(3, "+") {

            AddOverload<int, int, int>((a, b) => a + b, "3 {0} 2;3 {0} 2 {0} 5;(6 {0} 2) {0} (4 {0} -4)");
            AddOverload<float, float, float>((a, b) => a + b, "3.2 {0} 2;3.2 {0} 2 {0} 5.7;(7.5 {0} 2.5) {0} (1.5 {0} -1.5)");

            // The concatenation overloads cover each order of mixed operands. Here an int is on
            // the left and a string on the right, so 34 + 'Paris' gives "34Paris"; the next line
            // handles 'Paris ' + 2.
            AddOverload<string, int, string>((a, b) => a + b, "34 {0} 'Paris';'Paris ' {0} 2;'New ' {0} 12 {0} ' York'");
            AddOverload<string, string, int>((a, b) => a + b, "34 {0} 'Paris';'Paris ' {0} 2;'New ' {0} 12 {0} ' York'");
            // A float is turned into text with the current culture, so 3.4 + 'Paris' gives
            // "3,4Paris" where the decimal separator is a comma.
            AddOverload<string, float, string>((a, b) => a + b, "3.4 {0} 'Paris';'Paris ' {0} 2.1;'New ' {0} 12.7 {0} ' York'");
            AddOverload<string, string, float>((a, b) => a + b, "3.4 {0} 'Paris';'Paris ' {0} 2.1;'New ' {0} 12.7 {0} ' York'");
            AddOverload<string, string, string>((a, b) => a + b, "'New' {0} 'York';'Paris' {0} ' - ' {0} 'New York'");

        }

    }

    public class SubOperator : BinaryOperator {

        public SubOperator() : base(3, "-") {

            AddOverload<int, int, int>((a, b) => a - b, "3 {0} 2;3 {0} 2 {0} 5;(6 {0} 2) {0} (4 {0} -4)");
            AddOverload<float, float, float>((a, b) => a - b, "3.2 {0} 2;3.2 {0} 2 {0} 5.7;(7.5 {0} 2.5) {0} (1.5 {0} -1.5)");

        }

    }

    public class InfOperator : BinaryOperator {

        public InfOperator() : base(4, "<") {

            AddOverload<bool, int, int>((a, b) => a < b, "3 {0} 5;8 {0} 8;12 {0} 10");
            AddOverload<bool, float, float>((a, b) => a < b, "3.2 {0} 5.75;8.38 {0} 8.38;12.3 {0} 10.43");

        }

    }

    public class SupOperator : BinaryOperator {

        public SupOperator() : base(4, ">") {

            AddOverload<bool, int, int>((a, b) => a > b, "3 {0} 5;8 {0} 8;12 {0} 10");
            AddOverload<bool, float, float>((a, b) => a > b, "3.2 {0} 5.75;8.38 {0} 8.38;12.3 {0} 10.43");

        }

    }

    public class InfOrEqualOperator : BinaryOperator {

        public InfOrEqualOperator() : base(4, "<=") {

            AddOverload<bool, int, int>((a, b) => a <= b, "3 {0} 5;8 {0} 8;12 {0} 10");
            AddOverload<bool, float, float>((a, b) => a <= b, "3.2 {0} 5.75;8.38 {0} 8.38;12.3 {0} 10.43");

        }

    }

    public class SupOrEqualOperator : BinaryOperator {

        public SupOrEqualOperator() : base(4, ">=") {

            AddOverload<bool, int, int>((a, b) => a >= b, "3 {0} 5;8 {0} 8;12 {0} 10");
            AddOverload<bool, float, float>((a, b) => a >= b, "3.2 {0} 5.75;8.38 {0} 8.38;12.3 {0} 10.43");

        }

    }

    public class EqualOperator : BinaryOperator {

        public EqualOperator() : base(5, "==") {

            AddOverload<bool, int, int>((a, b) => a == b, "3 {0} 5;8 {0} 8;12 {0} 10");
            // Mixed int/float equality converts the int to float first, so 8 == 8.0 is true. Past
            // 2^24 precision is lost: 16777217 == 16777216.0 is also true.
            AddOverload<bool, int, float>((a, b) => a == b, "3 {0} 5.2;8 {0} 8.0;12 {0} 10");
            AddOverload<bool, float, int>((a, b) => a == b, "3.2 {0} 5;8.0 {0} 8;12.3 {0} 10.0");
            AddOverload<bool, float, float>((a, b) => a == b, "3.2 {0} 5.75;8.38 {0} 8.38;12.3 {0} 10.43");
            AddOverload<bool, bool, bool>((a, b) => a == b, "true {0} false;(3 < 5) {0} (8 <= 10)");
            AddOverload<bool, string, string>((a, b) => a == b, "'Paris' {0} 'Paris';'Paris' {0} ' Paris';'Paris' {0} 'New York'");
            // Lists and dictionaries are equal only when both sides are the same instance, so two
            // lists holding the same items compare unequal. These overloads have no usage
            // examples.
            AddOverload<bool, List<object>, List<object>>((a, b) => ReferenceEquals(a, b));
            AddOverload<bool, Dictionary<string, object>, Dictionary<string, object>>((a, b) => ReferenceEquals(a, b));
            // The object fallback uses Object.Equals. It is true for two nulls and false for
            // values of different runtime types, such as true and 42.
            AddOverload<bool, object, object>((a, b) => Object.Equals(a, b), "true {0} 42;13.37 {0} 'New York'");

        }

    }

    public class DifferentOperator : BinaryOperator {

        public DifferentOperator() : base(5, "!=") {

            AddOverload<bool, int, int>((a, b) => a != b, "3 {0} 5;8 {0} 8;12 {0} 10");
            AddOverload<bool, int, float>((a, b) => a != b, "3 {0} 5.2;8 {0} 8.0;12 {0} 10");
            AddOverload<bool, float, float>((a, b) => a != b, "3.2 {0} 5;8.0 {0} 8;12.3 {0} 10.0");
            AddOverload<bool, float, int>((a, b) => a != b, "3.2 {0} 5.75;8.38 {0} 8.38;12.3 {0} 10.43");
            AddOverload<bool, bool, bool>((a, b) => a != b, "true {0} false;(3 < 5) {0} (8 <= 10)");
            AddOverload<bool, string, string>((a, b) => a != b, "'Paris' {0} 'Paris';'Paris' {0} ' Paris';'Paris' {0} 'New York'");
            AddOverload<bool, List<object>, List<object>>((a, b) => !ReferenceEquals(a, b));
            AddOverload<bool, Dictionary<string, object>, Dictionary<string, object>>((a, b) => !ReferenceEquals(a, b));
            AddOverload<bool, object, object>((a, b) => !Object.Equals(a, b), "true {0} 42;13.37 {0} 'New York'");

        }

    }

    public class AndOperator : BinaryOperator {

        public AndOperator() : base(6, "and", "AND", "&&") {

            AddOverload<bool, bool, bool>((a, b) => a && b, "true {0} true;true {0} false;false {0} true;false {0} false;3 < 5 {0} 8 <= 10;11 < 12 {0} 3 == -10;3 < 5 {0} 8 <= 10 {0} 'Paris' == 'New York'");

        }

        /// <summary>
        /// Returns true with value set when the left operand alone fixes the result. Object.Equals
        /// matches only a boxed bool false, so a left value of 0 or null falls through and returns
        /// false with value null.
        /// </summary>
        public override bool TryPreProcess(object leftValue, out object value) {

            // if left expression is "false", we don't need to evaluate the right expression
            if (Object.Equals(leftValue, false)) {

                value = false;
                return true;

            }

            value = null;
            return false;
        }

    }

    public class OrOperator : BinaryOperator {

        public OrOperator() : base(8, "or", "OR", "||") {

            AddOverload<bool, bool, bool>((a, b) => a || b, "true {0} true;true {0} false;false {0} true;false {0} false;3 < 5 {0} 8 <= 10;11 < 12 {0} 3 == -10;3 < 5 {0} 8 <= 10 {0} 'Paris' == 'New York'");

        }

        /// <summary>
        /// Mirrors AndOperator.TryPreProcess: only a boxed bool true gives (true, true), and any
        /// other left value gives (false, null).
        /// </summary>
        public override bool TryPreProcess(object leftValue, out object value) {

            // if left expression is "true", we don't need to evaluate the right expression
            if (Object.Equals(leftValue, true)) {

                value = true;
                return true;

            }

            value = null;
            return false;
        }

    }

    public class XorOperator : BinaryOperator {

        public XorOperator() : base(7, "xor", "XOR", "xOR", "^") {

            // For two bools, a != b is exclusive or: true xor false is true, while true xor true
            // and false xor false are false.
            AddOverload<bool, bool, bool>((a, b) => a != b, "true {0} true;true {0} false;false {0} true;false {0} false;3 < 5 {0} 8 <= 10;11 < 12 {0} 3 == -10;3 < 5 {0} 8 <= 10 {0} 'Paris' == 'New York'");

        }

    }

}
