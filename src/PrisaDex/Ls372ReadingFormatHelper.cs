using PrisaDex.MLInfrastructure;

namespace PrisaDex;

public static class Ls372ReadingFormatHelper
{
    public const string NotAvailableValue = "--";

    public const string SensorUnits = "Ω";

    public static string GenerateTemperatureReadingText(Temperature temperature, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != 0)
        {
            return readingStatus.ToString();
        }
        if ((temperature == null || !((TemperatureBase)temperature).Value.HasValue) ? true : false)
        {
            return "--";
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotation(((TemperatureBase)temperature).Value.Value, significantDigits, (EngineeringNotationWithUnitPrefix.OptionFlags)10);
    }

    public static string GenerateTemperatureReadingTextWithUnits(Temperature temperature, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != 0)
        {
            return readingStatus.ToString();
        }
        if ((temperature == null || !((TemperatureBase)temperature).Value.HasValue) ? true : false)
        {
            return "--";
        }
        EngineeringNotationWithUnitPrefix engineeringNotationWithUnitPrefix = EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithMilliUnitPrefix(((TemperatureBase)temperature).Value.Value, significantDigits, (EngineeringNotationWithUnitPrefix.OptionFlags)10);
        string description = ((TemperatureBase)temperature).Units.GetDescription();
        return $"{engineeringNotationWithUnitPrefix}{description}";
    }

    public static EngineeringNotationWithUnitPrefix GenerateTemperatureReadingTextWithUnitPrefix(Temperature temperature, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != 0)
        {
            return null;
        }
        if ((temperature == null || !((TemperatureBase)temperature).Value.HasValue) ? true : false)
        {
            return null;
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithMilliUnitPrefix(((TemperatureBase)temperature).Value.Value, significantDigits, (EngineeringNotationWithUnitPrefix.OptionFlags)10);
    }

    public static EngineeringNotationWithUnitPrefix GenerateTemperatureReadingTextWithUnitPrefix(Temperature temperature, int significantDigits)
    {
        if ((temperature == null || !((TemperatureBase)temperature).Value.HasValue) ? true : false)
        {
            return null;
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithMilliUnitPrefix(((TemperatureBase)temperature).Value.Value, significantDigits, (EngineeringNotationWithUnitPrefix.OptionFlags)10);
    }

    public static string GenerateSensorReadingText(double? reading, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != 0)
        {
            return readingStatus.ToString();
        }
        if (!reading.HasValue)
        {
            return "--";
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotation(reading.Value, significantDigits, (EngineeringNotationWithUnitPrefix.OptionFlags)10);
    }

    public static string GenerateSensorReadingTextWithUnits(double? reading, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != 0)
        {
            return readingStatus.ToString();
        }
        if (!reading.HasValue)
        {
            return "--";
        }
        EngineeringNotationWithUnitPrefix engineeringNotationWithUnitPrefix = EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithUnitPrefix(reading.Value, significantDigits, (EngineeringNotationWithUnitPrefix.OptionFlags)10, "pmnkuµfazyrqMGT");
        return $"{engineeringNotationWithUnitPrefix}{"Ω"}";
    }

    public static EngineeringNotationWithUnitPrefix GenerateSensorReadingTextWithUnitPrefix(double? reading, int significantDigits, Ls372InputReadingStatus readingStatus)
    {
        if (readingStatus != 0)
        {
            return null;
        }
        if (!reading.HasValue)
        {
            return null;
        }
        return EngineeringNotationWithUnitPrefix.ToEngineeringNotationWithUnitPrefix(reading.Value, significantDigits, (EngineeringNotationWithUnitPrefix.OptionFlags)10, "pmnkuµfazyrqMGT");
    }
}
