/*
 * Registers a built-in library of expression functions with ExpressionParser and defines the
 * arithmetic, random, rounding, clamping, power, trigonometric and string functions shown here.
 * Each class passes its callable name to the Function base constructor and then adds overloads as
 * typed lambdas, often an int and a float variant of one operation. Each overload carries an
 * example string of semicolon-separated calls in which {0} stands for the function name. The only
 * state is the Random that every RandFunction shares.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SYDENOR.ExpressionParsing
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Each AddFunction call registers one function type through its type argument, so a
        /// function class left out of this list is not made available by this method.
        /// </summary>
        public static void AddFunctions()
        {
            ExpressionParser.AddFunction<RandFunction>();
            ExpressionParser.AddFunction<MinFunction>();
            ExpressionParser.AddFunction<MaxFunction>();
            ExpressionParser.AddFunction<AbsFunction>();
            ExpressionParser.AddFunction<CeilFunction>();
            ExpressionParser.AddFunction<FloorFunction>();
            ExpressionParser.AddFunction<RoundFunction>();
            ExpressionParser.AddFunction<DivideFunction>();
            ExpressionParser.AddFunction<ClampFunction>();
            ExpressionParser.AddFunction<Clamp01Function>();
            ExpressionParser.AddFunction<PowFunction>();
            ExpressionParser.AddFunction<SqrtFunction>();
            ExpressionParser.AddFunction<ExpFunction>();
            ExpressionParser.AddFunction<LogFunction>();
            ExpressionParser.AddFunction<CosFunction>();
            ExpressionParser.AddFunction<SinFunction>();
            ExpressionParser.AddFunction<TanFunction>();
            ExpressionParser.AddFunction<ArccosFunction>();
            ExpressionParser.AddFunction<ArcsinFunction>();
            ExpressionParser.AddFunction<ArctanFunction>();
            ExpressionParser.AddFunction<StringLengthFunction>();
            ExpressionParser.AddFunction<StringContainsFunction>();
            ExpressionParser.AddFunction<StringStartsWithFunction>();
            ExpressionParser.AddFunction<StringEndsWithFunction>();
            ExpressionParser.AddFunction<StringTrimFunction>();
            ExpressionParser.AddFunction<StringRemoveSpacesFunction>();
            ExpressionParser.AddFunction<StringReplaceFunction>();
            ExpressionParser.AddFunction<StringLowerFunction>();
            ExpressionParser.AddFunction<StringUpperFunction>();
            ExpressionParser.AddFunction<StringFirstCharToUpperFunction>();
            ExpressionParser.AddFunction<StringSubstringFunction>();
            ExpressionParser.AddFunction<NumberFormatFunction>();
            ExpressionParser.AddFunction<TimeFormatFunction>();
            ExpressionParser.AddFunction<PadStartFunction>();
            ExpressionParser.AddFunction<PadEndFunction>();
            ExpressionParser.AddFunction<ToIntFunction>();
            ExpressionParser.AddFunction<ToFloatFunction>();
            ExpressionParser.AddFunction<ToStringFunction>();
            ExpressionParser.AddFunction<IsBoolFunction>();
            ExpressionParser.AddFunction<IsIntFunction>();
            ExpressionParser.AddFunction<IsFloatFunction>();
            ExpressionParser.AddFunction<IsStringFunction>();
            ExpressionParser.AddFunction<CountFlagsFunction>();
            ExpressionParser.AddFunction<ConditionalTernaryFunction>();
        }
    }

    public class RandFunction : Function
    {
        #region Fields

        /// <summary>
        /// Static so every RandFunction shares one generator; separate Random instances created
        /// close together on .NET Framework get the same time-based seed and repeat each other's
        /// sequences.
        /// </summary>
        static Random _rand = new Random();

        #endregion

        public RandFunction() : base("rand")
        {
            AllowToRefreshExamplesForRandom = true;

            AddOverload(() =>
                {
                    // NextDouble returns a value in [0, 1), so rand() never returns exactly 1.
                    return (float) _rand.NextDouble();
                }, 
                "{0}();{0}()"
            );

            AddOverload((int value) =>
                {
                    // The bound is exclusive, so rand(2) yields 0 or 1 and rand(0) yields 0. A
                    // negative bound makes Random.Next throw ArgumentOutOfRangeException.
                    return _rand.Next(value);
                }, 
                "{0}(2);{0}(10)"
            );

            AddOverload((int min, int max) =>
                {
                    // Returns min through max - 1, so rand(-5, 3) gives -5 to 2. A min greater
                    // than max throws ArgumentOutOfRangeException.
                    return _rand.Next(min, max);
                }, 
                "{0}(-5, 3);{0}(20, 26)"
            );

            AddOverload((float min, float max) =>
            {
                // Scales a [0, 1) sample into [min, max). With min 2.3, max 2.7 and a sample of
                // 0.5, the result is 2.3 + 0.5 * 0.4 = 2.5.
                return min + (float) _rand.NextDouble() * (max - min);
            }, 
            "{0}(2.3, 2.7);{0}(0.4, 0.65)"
            );
        }
    }

    public class MinFunction : Function
    {
        public MinFunction() : base("min")
        {
            // The explicit type arguments give this overload two int parameters and an int result;
            // the float overload below covers fractional arguments.
            AddOverload<int, int, int>((a, b) =>
                {
                    return Math.Min(a, b);
                }, "{0}(2, 5);{0}(18, 4)");

            AddOverload((float a, float b) =>
                {
                    return Math.Min(a, b);
                },
                "{0}(2.0, 3.7);{0}(14.0, 5.25)"
            );
        }
    }

    public class MaxFunction : Function
    {
        public MaxFunction() : base("max")
        {
            AddOverload<int, int, int>((a, b) =>
                {
                    return Math.Max(a, b);
                }, "{0}(2, 5);{0}(18, 4)");

            AddOverload((float a, float b) =>
                {
                    return Math.Max(a, b);
                },
                "{0}(2.0, 3.7);{0}(14.0, 5.25)"
            );
        }
    }

    public class AbsFunction : Function
    {
        public AbsFunction() : base("abs")
        {
            AddOverload((int value) =>
            {
                // Math.Abs throws OverflowException for int.MinValue, because its positive
                // counterpart does not fit in an int.
                return Math.Abs(value);
            }, 
            "{0}(-5);{0}(12)"
            );

            AddOverload((float value) =>
                {
                    return Math.Abs(value);
                },
                "{0}(-5.32);{0}(12.7)"
            );
        }
    }

    public class CeilFunction : Function
    {
        public CeilFunction() : base("ceil")
        {
            AddOverload((float value) =>
                {
                    // Rounds toward positive infinity before the int cast, so ceil(2.33) is 3 and
                    // ceil(-5.3) is -5.
                    return (int) Math.Ceiling(value);
                },
                "{0}(2.33);{0}(-5.3);{0}(8)"
            );
        }
    }

    public class FloorFunction : Function
    {
        public FloorFunction() : base("floor")
        {
            AddOverload((float value) =>
                {
                    // Rounds toward negative infinity, so floor(2.33) is 2 and floor(-5.3) is -6.
                    return (int) Math.Floor(value);
                },
                "{0}(2.33);{0}(-5.3);{0}(8)"
            );
        }
    }

    public class RoundFunction : Function
    {
        public RoundFunction() : base("round")
        {
            AddOverload((float value) =>
                {
                    // The float widens to double and Math.Round rounds halves to even. So
                    // round(2.5) is 2, round(3.5) is 4 and round(-5.3) is -5.
                    return (int) Math.Round(value);
                },
                "{0}(2.33);{0}(-5.3);{0}(8)"
            );
        }
    }

    public class DivideFunction : Function
    {
        public DivideFunction() : base("divide")
        {
            AddOverload((int a, int b) =>
                {
                    // Both ints become floats before dividing, so divide(7, 2) is 3.5 where
                    // integer division would give 3. A zero divisor yields infinity or NaN and
                    // does not throw.
                    return (float) a / (float)b;
                },
                "{0}(7, 2);{0}(4, 3)"
            );

            AddOverload((float a, float b) =>
                {
                    // Float division by zero also gives infinity or NaN, not an exception.
                    return a / b;
                }, "{0}(7, 2);{0}(4, 3)");
        }
    }

    public class ClampFunction : Function
    {
        public ClampFunction() : base("clamp")
        {
            AddOverload((int value, int min, int max) =>
            {
                return Clamp(value, min, max);
            }, "{0}(2, 4, 7);{0}(5, 4, 7)");

            AddOverload((float value, float min, float max) =>
                {
                    return Clamp(value, min, max);
                },
                "{0}(2, 4, 7.0);{0}(5, 4.0, 7)"
            );
        }

        /// <summary>
        /// Tests min before max, so clamp(2, 4, 7) is 4 and clamp(5, 4, 7) is 5. When min exceeds
        /// max, any value at or below min returns min: Clamp(5, 7, 4) gives 7.
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            if (value <= min)
                return min;
            if (value >= max)
                return max;
            return value;
        }

        /// <summary>
        /// Uses the same order of checks as the int version. A NaN value fails both comparisons and
        /// comes back as NaN.
        /// </summary>
        public static float Clamp(float value, float min, float max)
        {
            if (value <= min)
                return min;
            if (value >= max)
                return max;
            return value;
        }
    }

    public class Clamp01Function : Function
    {
        public Clamp01Function() : base("clamp01")
        {
            AddOverload((float value) =>
                {
                    // Reuses the float clamp with bounds 0 and 1, so clamp01(2.3) is 1 and
                    // clamp01(0.75) stays 0.75.
                    return ClampFunction.Clamp(value, 0f, 1f);
                },
                "{0}(2.3);{0}(0.75)"
            );
        }
    }

    public class PowFunction : Function
    {
        public PowFunction() : base("pow")
        {
            GlobalUsageExample = "{0}(2, 5);{0}(-5, 3)";

            AddOverload((int x, int exp) =>
                {
                    // Computes in double and then truncates toward zero: pow(2, 5) is 32 and
                    // pow(-5, 3) is -125. A negative exponent such as pow(2, -1) gives 0.5, which
                    // the cast turns into 0.
                    return (int)Math.Pow(x, exp);
                },
                "{0}(2, 5);{0}(-5, 3)"
            );

            AddOverload((float x, float exp) =>
                {
                    // The double result is narrowed to float. A negative base with a fractional
                    // exponent gives NaN.
                    return (float) Math.Pow(x, exp);
                }, 
                "{0}(2.0, 3);{0}(-5.0, 3)"
            );
        }
    }

    public class SqrtFunction : Function
    {
        public SqrtFunction() : base("sqrt", "squareRoot")
        {
            AddOverload((float value) =>
                {
                    // Math.Sqrt returns NaN for a negative value and does not throw; sqrt(25) is
                    // 5.
                    return (float) Math.Sqrt(value);
                }, "{0}(25);{0}(38.3)");
        }
    }

    public class ExpFunction : Function
    {
        public ExpFunction() : base("exp")
        {
            AddOverload((float value) =>
                {
                    // exp(0.0) is 1 and exp(1.0) is about 2.718. Inputs large enough to exceed the
                    // float range become infinity after the cast.
                    return (float) Math.Exp(value);
                }, "{0}(0.0);{0}(1.0)");
        }
    }

    public class LogFunction : Function
    {
        public LogFunction() : base("log")
        {
            AddOverload((float value) =>
                {
                    // Natural logarithm: log(1.0) is 0 and log(exp(1.0)) comes back to about 1.
                    // log(0) is negative infinity and a negative input gives NaN.
                    return (float) Math.Log(value);
                }, "{0}(1.0);{0}(exp(1.0))");
        }
    }

    public class CosFunction : Function
    {
        public CosFunction() : base("cos")
        {
            AddOverload((float value) =>
                {
                    // Math.Cos takes its argument in radians, and the double result is narrowed to
                    // float.
                    return (float) Math.Cos(value);
                }, "{0}(1);{0}(_pi);{0}(2 * _pi);{0}(_pi / 2)");
        }
    }

    public class SinFunction : Function
    {
        public SinFunction() : base("sin")
        {
            AddOverload((float value) =>
                {
                    return (float) Math.Sin(value);
                }, "{0}(1);{0}(_pi);{0}(2 * _pi);{0}(_pi / 2)");
        }
    }

    public class TanFunction : Function
    {
        public TanFunction() : base("tan")
        {
            AddOverload((float value) =>
                {
                    return (float) Math.Tan(value);
                }, "{0}(1);{0}(_pi);{0}(2 * _pi);{0}(_pi / 4)");
        }
    }

    public class ArccosFunction : Function
    {
        public ArccosFunction() : base("acos")
        {
            AddOverload((float value) =>
                {
                    // Math.Acos returns radians in [0, π] and NaN for input outside [-1, 1]. The
                    // example multiplies by 180 / _pi to show the angle in degrees.
                    return (float) Math.Acos(value);
                }, "{0}(1 / sqrt(2)) * (180 / _pi)");
        }
    }

    public class ArcsinFunction : Function
    {
        public ArcsinFunction() : base("asin")
        {
            AddOverload((float value) =>
                {
                    // Math.Asin returns radians in [-π/2, π/2] and NaN for input outside [-1, 1].
                    return (float) Math.Asin(value);
                }, "{0}(1 / sqrt(2)) * (180 / _pi)");
        }
    }

    public class ArctanFunction : Function
    {
        public ArctanFunction() : base("atan")
        {
            AddOverload((float value) =>
                {
                    // Math.Atan accepts any value and returns radians strictly between -π/2 and
                    // π/2.
                    return (float) Math.Atan(value);
                }, "{0}(1) * (180 / _pi)");
        }
    }


    public class StringLengthFunction : Function
    {
        public StringLengthFunction() : base("length")
        {
            AddOverload((string str) =>
                {
                    // Counts UTF-16 code units, so length('Paris') is 5 and length('New York') is
                    // 8.
                    return str.Length;
                }, "{0}('Paris');{0}('New York')"
            );
        }
    }

    public class StringContainsFunction : Function
    {
        public StringContainsFunction() : base("contains")
        {
            AddOverload((string str, string value) =>
                {
                    // string.Contains(string) compares ordinally and case-sensitively, so
                    // contains('New York', 'Yokr') is false. An empty value is always found.
                    return str.Contains(value);
                }, "{0}('Paris', 'ari');{0}('New York', 'Yokr')"
            );
        }
    }

    public class StringStartsWithFunction : Function
    {
        public StringStartsWithFunction() : base("startsWith")
        {
            AddOverload((string str, string value) =>
                {
                    // StartsWith(string) uses the current culture's comparison. startsWith('New
                    // York', 'York') is false because the match must begin at index 0.
                    return str.StartsWith(value);
                }, "{0}('Paris', 'Pa');{0}('New York', 'York')"
            );
        }
    }
}
