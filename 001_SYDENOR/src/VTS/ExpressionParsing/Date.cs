/*
 * Date expression functions that exchange every date as a dd/MM/yyyy string. Each function parses
 * its arguments with ParseDate, works on the resulting DateTime, and formats any date result back
 * to the same pattern, so one function's output can be passed straight into another. Each
 * constructor registers a lambda under the function's expression name, and the first generic
 * argument of AddOverload is the lambda's return type.
 */
using System;
using SYDENOR.ExpressionParsing;
using UnityEngine;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.ExpressionParsing
{
    public abstract class DateFunction : Function
    {
        /// <summary>
        /// Shared pattern for both parsing and output, e.g. 23 April 2024 is "23/04/2024";
        /// single-digit day or month must be zero-padded on input.
        /// </summary>
        public const string DATE_FORMAT = "dd/MM/yyyy";

        public DateFunction(string name) : base(name)
        {

        }

        /// <summary>
        /// ParseExact rejects any text not matching DATE_FORMAT with a FormatException, for example
        /// "23/4/2024" or "2024-04-23", so callers get no fallback parsing.
        /// </summary>
        public static DateTime ParseDate(string date)
        {
            return DateTime.ParseExact(date, DATE_FORMAT, Utils.DateCulture);
        }
    }

    public class CreateDateFunction : DateFunction
    {
        public CreateDateFunction() : base("createDate")
        {
            // The DateTime constructor throws on an impossible date such as month 13 or 30
            // February, and the result is returned already formatted, e.g. (2024, 4, 23) gives
            // "23/04/2024".
            AddOverload<string, int, int, int>((year, month, day) =>
            {
                return new DateTime(year, month,day).ToString(DATE_FORMAT);

            },"{0}(2024, 04, 23)");
        }
    }

    public class GetDayFunction : DateFunction
    {
        public GetDayFunction() : base("getDay")
        {
            AddOverload<int, string>((date) =>
            {
                return ParseDate(date).Day;

            }, "{0}('23/04/2024')");
        }
    }

    public class GetMonthFunction : DateFunction
    {
        public GetMonthFunction() : base("getMonth")
        {
            AddOverload<int, string>((date) =>
            {
                return ParseDate(date).Month;

            },"{0}('23/04/2024')");
        }
    }

    public class GetYearFunction : DateFunction
    {
        public GetYearFunction() : base("getYear")
        {
            AddOverload<int, string>((date) =>
            {
                return ParseDate(date).Year;

            }, "{0}('23/04/2024')");
        }
    }

    public class TodayFunction : DateFunction
    {
        public TodayFunction() : base("today")
        {
            AddOverload<string>(() =>
            {
                // DateTime.Today is the local date with the time set to midnight.
                return DateTime.Today.ToString(DATE_FORMAT);

            },"{0}()");
        }
    }

    public class AddDaysFunction : DateFunction
    {
        public AddDaysFunction() : base("addDays")
        {
            AddOverload<string, string, int>((date, days) =>
            {
                DateTime parsedDate = ParseDate(date);
                // AddDays also accepts negative counts, e.g. '23/12/2018' with 12 gives
                // "04/01/2019", crossing the year boundary.
                parsedDate = parsedDate.AddDays(days);
                return parsedDate.ToString(DATE_FORMAT);

            }, "{0}('23/12/2018', 12)");
        }
    }

    public class AddMonthsFunction : DateFunction
    {
        public AddMonthsFunction() : base("addMonths")
        {
            AddOverload<string, string, int>((date, months) =>
            {
                DateTime parsedDate = ParseDate(date);
                // AddMonths clamps to the last valid day of the target month, e.g. '31/01/2024'
                // plus 1 gives "29/02/2024".
                parsedDate = parsedDate.AddMonths(months);

                return parsedDate.ToString(DATE_FORMAT);

            }, "{0}('23/12/2018', 3)");
        }
    }

    public class AddYearsFunction : DateFunction
    {
        public AddYearsFunction() : base("addYears")
        {
            AddOverload<string, string, int>((date, years) =>
            {
                DateTime parsedDate = ParseDate(date);
                // A leap day moves to 28 February in a non-leap target year, e.g. '29/02/2024'
                // plus 1 gives "28/02/2025".
                parsedDate = parsedDate.AddYears(years);
                return parsedDate.ToString(DATE_FORMAT);

            }, "{0}('23/12/2018', 2)");
        }
    }

    public class DayOfWeekFunction : DateFunction
    {
        public DayOfWeekFunction() : base("dayOfWeek")
        {
            AddOverload<int, string>((date) =>
            {
                // .NET numbers Sunday as 0, so Sunday alone is remapped to 7, giving Monday=1
                // through Sunday=7; '08/01/2024' is a Monday and returns 1, '22/04/2000' is a
                // Saturday and returns 6.
                if (ParseDate(date).DayOfWeek != DayOfWeek.Sunday)
                {
                    return (int)ParseDate(date).DayOfWeek;
                }
                else
                {
                    return 7;
                }

            }, "{0}('08/01/2024');{0}('22/04/2000')");
        }
    }

    public class DayOfYearFunction : DateFunction
    {
        public DayOfYearFunction() : base("dayOfYear")
        {
            AddOverload<int, string>((date) =>
            {
                // Counts from 1 on 1 January, so '08/01/2024' gives 8 and '22/04/2000' gives 113
                // (31+29+31+22, 2000 being a leap year).
                return ParseDate(date).DayOfYear;

            }, "{0}('08/01/2024');{0}('22/04/2000')");
        }
    }

    public class IsDateBeforeFunction : DateFunction
    {
        public IsDateBeforeFunction() : base("isDateBefore")
        {
            AddOverload<bool, string, string>((date1, date2) =>
            {
                // Strict comparison: equal dates return false here and in isDateAfter.
                return (ParseDate(date1).CompareTo(ParseDate(date2)) < 0);
                
            }, "{0}('08/01/2024', '14/01/2024');{0}('14/01/2024', '08/01/2024')");
        }
    }

    public class IsDateAfterFunction : DateFunction
    {
        public IsDateAfterFunction() : base("isDateAfter")
        {
            AddOverload<bool, string, string>((date1, date2) =>
            {
                return (ParseDate(date1).CompareTo(ParseDate(date2)) > 0);
                
            },"{0}('08/01/2024', '14/01/2024');{0}('14/01/2024', '08/01/2024')");
        }
    }

    public class DaysBetweenTwoDatesFunction : DateFunction
    {
        public DaysBetweenTwoDatesFunction() : base("daysBetweenTwoDates")
        {
            AddOverload<int, string, string>((date1, date2) =>
            {
                // Subtracts the first argument from the second, so the result is signed:
                // ('08/01/2024', '14/01/2024') gives 6, equal dates give 0, and the reversed order
                // gives -6. Parsed dates carry no time part, so TotalDays is already whole before
                // the cast.
                return (int)(ParseDate(date2).Subtract(ParseDate(date1))).TotalDays;

            },"{0}('08/01/2024', '14/01/2024');{0}('08/01/2024', '08/01/2024');{0}('14/01/2024', '08/01/2024')");
        }
    }

    public class FormatDateFunction : DateFunction
    {
        public FormatDateFunction() : base("formatDate")
        {
            AddOverload<string, string>((date) =>
            {
                // The one-argument form takes its output pattern from the engine's configured
                // format instead of DATE_FORMAT.
                return ParseDate(date).ToString(VTSEngine.GetDateFormat());

            },"{0}('08/01/2024')");

            AddOverload<string, string, string>((date, format) =>
            {
                // The pattern is a standard .NET custom format, e.g. '08/01/2024' with
                // 'yyyy/MM/dd' produces year first; the call passes no culture, so the current
                // culture supplies the separator that '/' stands for.
                return ParseDate(date).ToString(format);

            },"{0}('08/01/2024', 'dd/MM/yyyy');{0}('08/01/2024', 'yyyy/MM/dd');{0}('14/01/2024', 'MM-dd-yyyy');{0}('14/01/2024', 'MM_dd_yyyy')");
        }
    }

}
