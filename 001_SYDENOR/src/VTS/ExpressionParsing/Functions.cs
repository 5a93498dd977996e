/*
 * Registers functions for the expression language with ExpressionParser, and defines the math,
 * color and random-text functions. Each function class gives its name through the base constructor
 * and adds typed lambda overloads. Each overload comes with a semicolon-separated list of example
 * calls, written with {0} where the function name goes.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.ExpressionParsing
{
    /// <summary>
    /// Adds nothing to Function: it only passes the name and alternative names through, so a
    /// subclass differs from a plain Function only in its type.
    /// </summary>
    public abstract class SFFunction : Function
    {
        public SFFunction(string name, params string[] nameOverrides) : base(name, nameOverrides)
        {
        }
    }

    public static class VTSParserActions
    {
        /// <summary>
        /// Registers each listed type through its generic parameter, one AddFunction call per type,
        /// grouped by blank lines.
        /// </summary>
        public static void AddActions()
        {
            ExpressionParser.AddFunction<LerpFunction>();
            ExpressionParser.AddFunction<LerpColorFunction>();

            ExpressionParser.AddFunction<RgbToHexaFunction>();
            ExpressionParser.AddFunction<SetColorAlphaFunction>();

            ExpressionParser.AddFunction<StringRandomFunction>();
            ExpressionParser.AddFunction<StringDistanceFunction>();
            ExpressionParser.AddFunction<StringSimilarFunction>();
            ExpressionParser.AddFunction<StringContainsSimilarFunction>();
            ExpressionParser.AddFunction<StringExtractFunction>();
            ExpressionParser.AddFunction<RegexMatchFunction>();
            ExpressionParser.AddFunction<JsonDeserializeFunction>();
            ExpressionParser.AddFunction<JsonSerializeFunction>();
            ExpressionParser.AddFunction<EscapeUrlFunction>();

            ExpressionParser.AddFunction<LoadMediaFunction>();
            ExpressionParser.AddFunction<UnloadMediaFunction>();
            ExpressionParser.AddFunction<IsMediaLoadedFunction>();

            ExpressionParser.AddFunction<KeyPressedFunction>();
            ExpressionParser.AddFunction<KeyDownFunction>();
            ExpressionParser.AddFunction<KeyUpFunction>();
            ExpressionParser.AddFunction<GetAxisFunction>();
            ExpressionParser.AddFunction<GetMouseXFunction>();
            ExpressionParser.AddFunction<GetMouseYFunction>();

            ExpressionParser.AddFunction<CreateDateFunction>();
            ExpressionParser.AddFunction<TodayFunction>();
            ExpressionParser.AddFunction<GetDayFunction>();
            ExpressionParser.AddFunction<GetMonthFunction>();
            ExpressionParser.AddFunction<GetYearFunction>();

            ExpressionParser.AddFunction<AddDaysFunction>();
            ExpressionParser.AddFunction<AddMonthsFunction>();
            ExpressionParser.AddFunction<AddYearsFunction>();

            ExpressionParser.AddFunction<DayOfWeekFunction>();
            ExpressionParser.AddFunction<DayOfYearFunction>();

            ExpressionParser.AddFunction<IsDateBeforeFunction>();
            ExpressionParser.AddFunction<IsDateAfterFunction>();

            ExpressionParser.AddFunction<DaysBetweenTwoDatesFunction>();
            ExpressionParser.AddFunction<FormatDateFunction>();
        }
    }

    public class LerpFunction : Function
    {
        public LerpFunction() : base("lerp")
        {
            // Mathf.Lerp clamps t to 0..1. So lerp(2, 4, 0.25) gives 2 + 2 × 0.25 = 2.5, and
            // lerp(3, -1, 0.95) gives 3 − 4 × 0.95 = −0.8. Any t above 1 returns b.
            AddOverload((float a, float b, float t) => { return Mathf.Lerp(a, b, t); }, "{0}(2, 4, 0.25);{0}(0, 100, 0.62);{0}(3, -1, 0.95)");
        }
    }

    public class LerpColorFunction : Function
    {
        public LerpColorFunction() : base("lerpColor")
        {
            // Both arguments are parsed as hex colors and blended channel by channel, with t
            // clamped to 0..1 by Color.Lerp, then written back as hex. For example, red to blue at
            // 0.5 gives r 0.5, g 0, b 0.5.
            AddOverload((string a, string b, float t) => { return Color.Lerp(a.HexaToColor(), b.HexaToColor(), t).ToHexa(); }, "{0}('#ff0000', '#00ff00', 0.25);{0}('#ff0000', '#0000ff', 0.5);{0}('#ff0000', '#0000ff', 0.9)");
        }
    }

    public class RgbToHexaFunction : Function
    {
        public RgbToHexaFunction() : base("rgb")
        {
            // Divides each 0-255 channel by 255 to reach Unity's 0..1 range, so 80 becomes about
            // 0.314. The three-argument Color constructor leaves alpha at 1.
            AddOverload((int r, int g, int b) => { return new Color(r / 255f, g / 255f, b / 255f).ToHexa(); }, "{0}(255, 0, 0);{0}(80, 200, 255)");
            // Same conversion, with alpha also scaled, so 128 becomes about 0.502.
            AddOverload((int r, int g, int b, int a) => { return new Color(r / 255f, g / 255f, b / 255f, a / 255f).ToHexa(); }, "{0}(255, 0, 0, 128);{0}(80, 200, 255, 255)");
        }
    }

    public class SetColorAlphaFunction : Function
    {
        public SetColorAlphaFunction() : base("setColorAlpha")
        {
            AddOverload((string hexa, int alpha) =>
            {
                // Only alpha changes. The other channels come from the parsed hex, and the 0-255
                // alpha is scaled as in rgb, so 64 gives about 0.251.
                Color color = hexa.HexaToColor();
                color.a = alpha / 255f;
                return color.ToHexa();
            }, "{0}('#ff00ffff', 64);{0}('#ffff0055', 255)");
        }
    }

    public class StringRandomFunction : Function
    {
        public StringRandomFunction() : base("randomText")
        {
            // Set before AddOverload, on the one function here whose result comes from
            // StringUtils.RandomString rather than only from its arguments.
            AllowToRefreshExamplesForRandom = true;
            AddOverload((int length) =>
            {
                return StringUtils.RandomString(length);
            }, "{0}(3);{0}(12)");
        }
    }
}
