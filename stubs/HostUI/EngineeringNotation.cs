// Stand-in for the host SDK (PrisaDex.MLInfrastructure): number formatting in engineering notation with SI unit prefixes,
// written from this repo's callers. The formatting is computed for real.
using System.Globalization;

namespace PrisaDex.MLInfrastructure
{
    /// <summary>A number split into its text (mantissa) and SI unit prefix, e.g. 0.01234 -> "12.34" and "m".</summary>
    public class EngineeringNotationWithUnitPrefix
    {
        /// <summary>All SI prefixes from 1e-30 to 1e30 in steps of 1e3; the entry for 1e0 is empty and always allowed.</summary>
        private static readonly string[] Prefixes = { "q", "r", "y", "z", "a", "f", "p", "n", "µ", "m", "", "k", "M", "G", "T", "P", "E", "Z", "Y", "R", "Q" };

        private const int SmallestExponent = -30;

        public const string AllPrefixes = "qryzafpnµmkMGTPEZYRQ";

        [Flags]
        public enum OptionFlags
        {
            /// <summary>Writes "+" before positive numbers.</summary>
            ShowPlusSign = 1,

            /// <summary>The digits are significant digits; otherwise they are digits after the decimal point.</summary>
            SignificantDigits = 2,

            /// <summary>Drops the zeroes at the end of the decimals (and the decimal point when none is left).</summary>
            RemoveTrailingZeroes = 4,

            /// <summary>Writes micro as "µ"; otherwise as "u".</summary>
            UseMicroSign = 8,
        }

        public EngineeringNotationWithUnitPrefix(string value, string unitPrefix)
        {
            Value = value;
            UnitPrefix = unitPrefix;
        }

        public string Value { get; }

        public string UnitPrefix { get; }

        /// <summary>The number and its prefix, ready for a unit: "12.34 m".</summary>
        public override string ToString()
        {
            return $"{Value} {UnitPrefix}";
        }

        /// <summary>The number with a power of ten that is a multiple of three: 0.01234 -> "12.34E-3".</summary>
        public static string ToEngineeringNotation(double value, int digits, OptionFlags options)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            var exponent = NaturalExponent(value);
            var text = FormatMantissa(value, exponent, digits, options, out var overflow);
            if (overflow)
            {
                exponent += 3;
                text = FormatMantissa(value, exponent, digits, options, out _);
            }

            return exponent == 0 ? text : $"{text}E{exponent}";
        }

        /// <summary>The number with the SI prefix that suits it among <paramref name="allowedPrefixes"/> (and no prefix).</summary>
        public static EngineeringNotationWithUnitPrefix ToEngineeringNotationWithUnitPrefix(double value, int digits, OptionFlags options, string allowedPrefixes)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return new EngineeringNotationWithUnitPrefix(value.ToString(CultureInfo.CurrentCulture), string.Empty);
            }

            var allowed = AllowedExponents(allowedPrefixes ?? string.Empty);
            var natural = NaturalExponent(value);
            var exponent = ChooseExponent(natural, allowed);
            var text = FormatMantissa(value, exponent, digits, options, out var overflow);
            if (overflow && exponent == natural && allowed.Contains(exponent + 3))
            {
                exponent += 3;
                text = FormatMantissa(value, exponent, digits, options, out _);
            }

            return new EngineeringNotationWithUnitPrefix(text, PrefixOf(exponent, options));
        }

        /// <summary>The number with "m" as the only prefix it may take (temperatures: mK, else K).</summary>
        public static EngineeringNotationWithUnitPrefix ToEngineeringNotationWithMilliUnitPrefix(double value, int digits, OptionFlags options)
        {
            return ToEngineeringNotationWithUnitPrefix(value, digits, options, "m");
        }

        /// <summary>The number to <paramref name="significantDigits"/> significant digits with any SI prefix, trailing zeroes dropped.</summary>
        public static EngineeringNotationWithUnitPrefix ToEngineeringNotationWithUnitPrefixWithoutTrailingZeroes(double value, int significantDigits)
        {
            return ToEngineeringNotationWithUnitPrefix(value, significantDigits,
                OptionFlags.SignificantDigits | OptionFlags.RemoveTrailingZeroes | OptionFlags.UseMicroSign, AllPrefixes);
        }

        private static int NaturalExponent(double value)
        {
            if (value == 0)
            {
                return 0;
            }

            return (int)Math.Floor(Math.Floor(Math.Log10(Math.Abs(value))) / 3) * 3;
        }

        private static SortedSet<int> AllowedExponents(string allowedPrefixes)
        {
            var allowed = new SortedSet<int> { 0 };
            for (var i = 0; i < Prefixes.Length; i++)
            {
                var prefix = Prefixes[i];
                if (prefix.Length > 0 && (allowedPrefixes.Contains(prefix) || (prefix == "µ" && allowedPrefixes.Contains('u'))))
                {
                    allowed.Add(SmallestExponent + 3 * i);
                }
            }

            return allowed;
        }

        /// <summary>The largest allowed exponent not above the natural one (so the mantissa is at least 1), else the smallest allowed.</summary>
        private static int ChooseExponent(int natural, SortedSet<int> allowed)
        {
            var notAbove = allowed.Where(exponent => exponent <= natural).ToList();
            return notAbove.Count > 0 ? notAbove.Max() : allowed.Min;
        }

        private static string PrefixOf(int exponent, OptionFlags options)
        {
            var prefix = Prefixes[(exponent - SmallestExponent) / 3];
            return prefix == "µ" && !options.HasFlag(OptionFlags.UseMicroSign) ? "u" : prefix;
        }

        /// <summary>Formats value / 10^exponent; <paramref name="overflow"/> tells that rounding reached 1000.</summary>
        private static string FormatMantissa(double value, int exponent, int digits, OptionFlags options, out bool overflow)
        {
            var mantissa = value / Math.Pow(10, exponent);
            var decimals = Decimals(mantissa, digits, options);
            var rounded = Math.Round(mantissa, decimals, MidpointRounding.AwayFromZero);
            if (options.HasFlag(OptionFlags.SignificantDigits) && rounded != 0)
            {
                var roundedDecimals = Decimals(rounded, digits, options);
                if (roundedDecimals < decimals)
                {
                    decimals = roundedDecimals;
                    rounded = Math.Round(mantissa, decimals, MidpointRounding.AwayFromZero);
                }
            }

            if (rounded == 0)
            {
                rounded = 0;
            }

            overflow = Math.Abs(rounded) >= 1000;

            var culture = CultureInfo.CurrentCulture;
            var text = rounded.ToString("F" + decimals, culture);
            var separator = culture.NumberFormat.NumberDecimalSeparator;
            if (options.HasFlag(OptionFlags.RemoveTrailingZeroes) && text.Contains(separator))
            {
                text = text.TrimEnd('0');
                if (text.EndsWith(separator, StringComparison.Ordinal))
                {
                    text = text.Substring(0, text.Length - separator.Length);
                }
            }

            if (options.HasFlag(OptionFlags.ShowPlusSign) && rounded > 0)
            {
                text = "+" + text;
            }

            return text;
        }

        private static int Decimals(double mantissa, int digits, OptionFlags options)
        {
            int decimals;
            if (!options.HasFlag(OptionFlags.SignificantDigits))
            {
                decimals = digits;
            }
            else
            {
                var significant = Math.Max(1, digits);
                decimals = mantissa == 0
                    ? significant - 1
                    : significant - 1 - (int)Math.Floor(Math.Log10(Math.Abs(mantissa)));
            }

            return Math.Clamp(decimals, 0, 15);
        }
    }

    /// <summary>The text helper of the host's unit entry controls, used to show a value with its SI prefix.</summary>
    public static class UnitUserControlHelper
    {
        /// <summary>The converted value to <paramref name="significantDigits"/> significant digits with its prefix: "12.345 m".</summary>
        public static string GetTextValueHelper(double value, int significantDigits, Func<double, double> conversion, string allowedPrefixes)
        {
            var converted = conversion == null ? value : conversion(value);
            return EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithUnitPrefix(converted, significantDigits,
                EngineeringNotationWithUnitPrefix.OptionFlags.SignificantDigits | EngineeringNotationWithUnitPrefix.OptionFlags.UseMicroSign,
                allowedPrefixes).ToString();
        }
    }
}
