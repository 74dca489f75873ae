/*
 * Turns LS372 temperature and sensor readings into display text or engineering-notation objects,
 * and every method applies the same guards in the same order before formatting. A reading status
 * other than Valid is checked first and yields the status name for string methods or null for the
 * prefix-object methods. A missing value is checked next and yields NotAvailableValue or null. All
 * formatting goes through EngineeringNotationWithUnitPrefix with the shared ReadingNotationOptions
 * flags, so significant digits and the micro sign behave the same for temperature and sensor
 * output.
 */
using PrisaDex.MLInfrastructure;

namespace PrisaDex;

public static class Ls372ReadingFormatHelper
{
    /// <summary>
    /// Returned by the string methods when the status is Valid but there is no numeric value; the
    /// prefix-object methods return null instead.
    /// </summary>
    public const string NotAvailableValue = "--";

    public const string SensorUnits = "Ω";

    /// <summary>
    /// Every formatting call in this class uses these flags, so changing them changes temperature
    /// and sensor text together.
    /// </summary>
    private const EngineeringNotationWithUnitPrefix.OptionFlags ReadingNotationOptions = EngineeringNotationWithUnitPrefix.OptionFlags.SignificantDigits | EngineeringNotationWithUnitPrefix.OptionFlags.UseMicroSign;

    public static string GenerateTemperatureReadingText(Temperature temperature, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        // Status is checked before the value, so an invalid status with a null temperature still
        // yields the status name, not NotAvailableValue.
        if (readingStatus != Ls372InputReadingStatus.Valid)
        {
            return readingStatus.ToString();
        }
        if ((temperature == null || !temperature.Value.HasValue) ? true : false)
        {
            return NotAvailableValue;
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotation(temperature.Value.Value, significantDigits, ReadingNotationOptions);
    }

    public static string GenerateTemperatureReadingTextWithUnits(Temperature temperature, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != Ls372InputReadingStatus.Valid)
        {
            return readingStatus.ToString();
        }
        if ((temperature == null || !temperature.Value.HasValue) ? true : false)
        {
            return NotAvailableValue;
        }
        // The formatted object's string form is placed directly before the description of
        // temperature.Units, with no separator between them.
        EngineeringNotationWithUnitPrefix engineeringNotationWithUnitPrefix = EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithMilliUnitPrefix(temperature.Value.Value, significantDigits, ReadingNotationOptions);
        string description = temperature.Units.GetDescription();
        return $"{engineeringNotationWithUnitPrefix}{description}";
    }

    public static EngineeringNotationWithUnitPrefix GenerateTemperatureReadingTextWithUnitPrefix(Temperature temperature, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != Ls372InputReadingStatus.Valid)
        {
            return null;
        }
        if ((temperature == null || !temperature.Value.HasValue) ? true : false)
        {
            return null;
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithMilliUnitPrefix(temperature.Value.Value, significantDigits, ReadingNotationOptions);
    }

    /// <summary>
    /// Unlike the overload above, this one checks no status; only a null temperature or a null
    /// Value yields null.
    /// </summary>
    public static EngineeringNotationWithUnitPrefix GenerateTemperatureReadingTextWithUnitPrefix(Temperature temperature, int significantDigits)
    {
        if ((temperature == null || !temperature.Value.HasValue) ? true : false)
        {
            return null;
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithMilliUnitPrefix(temperature.Value.Value, significantDigits, ReadingNotationOptions);
    }

    public static string GenerateSensorReadingText(double? reading, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != Ls372InputReadingStatus.Valid)
        {
            return readingStatus.ToString();
        }
        if (!reading.HasValue)
        {
            return NotAvailableValue;
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotation(reading.Value, significantDigits, ReadingNotationOptions);
    }

    public static string GenerateSensorReadingTextWithUnits(double? reading, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != Ls372InputReadingStatus.Valid)
        {
            return readingStatus.ToString();
        }
        if (!reading.HasValue)
        {
            return NotAvailableValue;
        }
        // Uses the overload that takes a prefix string, not the milli-prefix one the temperature
        // methods use, and appends SensorUnits directly after the formatted text.
        EngineeringNotationWithUnitPrefix engineeringNotationWithUnitPrefix = EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithUnitPrefix(reading.Value, significantDigits, ReadingNotationOptions, "pmnkuµfazyrqMGT");
        return $"{engineeringNotationWithUnitPrefix}{SensorUnits}";
    }

    public static EngineeringNotationWithUnitPrefix GenerateSensorReadingTextWithUnitPrefix(double? reading, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != Ls372InputReadingStatus.Valid)
        {
            return null;
        }
        if (!reading.HasValue)
        {
            return null;
        }
        // Passes the same prefix string as GenerateSensorReadingTextWithUnits; keep the two in
        // step so the object form and the text form agree.
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithUnitPrefix(reading.Value, significantDigits, ReadingNotationOptions, "pmnkuµfazyrqMGT");
    }
}
