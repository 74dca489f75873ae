// Stand-in for the host SDK (MCSPlatformCommon.Drivers.ScpiUtilities): SCPI text conversions (extension methods) and the IEEE 488.2
// status registers, written from this repo's callers. The parsing is real.
using System.Globalization;
using System.Reflection;
using PrisaDex.MLInfrastructure;

namespace MCSPlatformCommon.Drivers
{
    public static class ScpiUtilities
    {
        /// <summary>IEEE 488.2 standard event status register (*ESR?).</summary>
        [Flags]
        public enum StandardEventStatusRegister
        {
            QueryError = 4,
            DeviceDependentError = 8,
            ExecutionError = 16,
            CommandError = 32,
        }

        /// <summary>IEEE 488.2 status byte (*STB?).</summary>
        [Flags]
        public enum StatusRegister
        {
        }

        public static string ToScpi(this bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>A SCPI boolean: 1/0, ON/OFF, TRUE/FALSE (or any number: non-zero is true).</summary>
        public static bool FromScpi(this string response)
        {
            var text = Clean(response);
            switch (text.ToUpperInvariant())
            {
                case "1":
                case "ON":
                case "TRUE":
                    return true;
                case "0":
                case "OFF":
                case "FALSE":
                    return false;
            }

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                return number != 0;
            }

            throw new FormatException($"\"{response}\" is not a SCPI boolean.");
        }

        /// <summary>An enum from its number, its name or its [Description] (case ignored); other types as <see cref="ScpiConvert{T}"/>.</summary>
        public static T FromScpi<T>(this string response)
        {
            return response.ScpiConvert<T>();
        }

        /// <summary>Converts a SCPI response (numbers in invariant culture, booleans, enums, strings) to <typeparamref name="T"/>.</summary>
        public static T ScpiConvert<T>(this string response)
        {
            return (T)Convert(response, typeof(T));
        }

        /// <summary>Splits a comma-separated SCPI response into its trimmed values.</summary>
        public static string[] SplitResponse(this string response)
        {
            return (response ?? string.Empty).Split(',').Select(Clean).ToArray();
        }

        /// <summary>Joins parameters into a SCPI parameter list ("a,b,c").</summary>
        public static string ToParamList(this IEnumerable<string> values)
        {
            return string.Join(",", values);
        }

        private static object Convert(string response, Type type)
        {
            var text = Clean(response);
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return text.Length == 0 ? null : Convert(text, underlying);
            }

            if (type == typeof(string))
            {
                return text.Trim('"');
            }

            if (type == typeof(bool))
            {
                return text.FromScpi();
            }

            if (type.IsEnum)
            {
                return ToEnum(text, type);
            }

            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                return System.Convert.ChangeType(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            }

            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer))
            {
                return System.Convert.ChangeType(integer, type, CultureInfo.InvariantCulture);
            }

            // An integer written as a real number ("+5.000E+00").
            var real = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (real != Math.Floor(real))
            {
                throw new FormatException($"\"{response}\" is not an integer.");
            }

            return System.Convert.ChangeType((long)real, type, CultureInfo.InvariantCulture);
        }

        private static object ToEnum(string text, Type type)
        {
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) && number == Math.Floor(number))
            {
                return Enum.ToObject(type, (long)number);
            }

            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            var match = fields.FirstOrDefault(field => string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase))
                ?? fields.FirstOrDefault(field => string.Equals(((Enum)field.GetValue(null)).GetDescription(), text, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match.GetValue(null);
            }

            throw new FormatException($"\"{text}\" is not a value of {type.Name}.");
        }

        private static string Clean(string response)
        {
            return (response ?? string.Empty).Trim();
        }
    }
}
