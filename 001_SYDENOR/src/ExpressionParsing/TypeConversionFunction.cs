/*
 * Defines conversion and type-test functions. toInteger, toDecimal and toText convert a value to
 * int, float or text, and string parsing falls back to a default. The is* functions report a
 * value's runtime type through a single object overload.
 */
using System;

namespace SYDENOR.ExpressionParsing {

    public class ToIntFunction : Function {

        public ToIntFunction() : base("toInteger") {

            // The cast truncates toward zero: toInteger(34.7) is 34, and -3.9 would give -3.
            AddOverload<int, float>(value => (int) value, "{0}(12.0);{0}(34.7)");
            AddOverload<int, int>(value => value, "{0}(25)");
            AddOverload<int, string>(str => Convert(str, 0), "{0}('320');{0}('-53.20');{0}('Paris')");
            AddOverload<int, string, int>((str, defaultValue) => Convert(str, defaultValue), "{0}('320', 17);{0}('-53.20', 17);{0}('Paris', 17)");

        }

        public int Convert(string str, int defaultValue) {
            // Int32.TryParse accepts only integer text, so '320' gives 320. '-53.20' and 'Paris'
            // both give defaultValue, which is 0 from the one-argument overload and 17 in the
            // examples.
            if (Int32.TryParse(str, out int result))
                return result;

            return defaultValue;
        }
    }

    public class ToFloatFunction : Function {

        public ToFloatFunction() : base("toDecimal") {

            AddOverload<float, int>(value => value, "{0}(25)");
            AddOverload<float, float>(value => value, "{0}(12.0);{0}(34.7)");
            AddOverload<float, string>(str => Convert(str, 0.0f), "{0}('320');{0}('-53.20');{0}('Paris')");
            AddOverload<float, string, float>((str, defaultValue) => Convert(str, defaultValue), "{0}('320.0', 3.1);{0}('-53.20', 3.1);{0}('Paris', 3.1)");

        }

        public float Convert(string str, float defaultValue) {
            // Single.TryParse uses the current culture's separators, so how '-53.20' parses
            // depends on that culture; unparsable text such as 'Paris' gives defaultValue.
            if (Single.TryParse(str, out float result))
                return result;

            return defaultValue;
        }
    }

    public class ToStringFunction : Function {

        public ToStringFunction() : base("toText") {

            AddOverload<string, int>(value => value.ToString(), "{0}(25)");
            // The '0.0##' format keeps one to three decimals: 12.0 gives "12.0", and 34.758032
            // gives "34.758".
            AddOverload<string, float>(value => value.ToString("0.0##"), "{0}(12.0);{0}(34.758032)");
            // bool.ToString gives "True" or "False", which is lowered to match the language's true
            // and false.
            AddOverload<string, bool>(value => value.ToString().ToLower(), "{0}(true);{0}(false)");
            AddOverload<string, string>(value => value, "{0}('Paris');{0}('New York')");

        }

    }

    public class IsBoolFunction : Function {

        public IsBoolFunction() : base("isFlag", "isBoolean") {

            // Tests the runtime type only, with no conversion, so isFlag(-7) and isFlag('Paris')
            // are false.
            AddOverload<bool, object>(value => value is bool, "{0}(true);{0}(-7);{0}(3.15);{0}('Paris')");

        }

    }

    public class IsIntFunction : Function {

        public IsIntFunction() : base("isInteger") {

            AddOverload<bool, object>(value => value is int, "{0}(true);{0}(-7);{0}(3.15);{0}('Paris')");

        }

    }

    public class IsFloatFunction : Function {

        public IsFloatFunction() : base("isDecimal") {

            AddOverload<bool, object>(value => value is float, "{0}(true);{0}(-7);{0}(3.15);{0}('Paris')");

        }

    }

    public class IsStringFunction : Function {

        public IsStringFunction() : base("isText") {

            AddOverload<bool, object>(value => value is string, "{0}(true);{0}(-7);{0}(3.15);{0}('Paris')");

        }

    }

}
