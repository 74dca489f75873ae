// Stand-in for the host SDK (PrisaDex.MLInfrastructure): helper classes (exceptions, maths, enum descriptions, weak event handlers,
// JSON files), written from this repo's callers.
using System.Collections.Specialized;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;

namespace PrisaDex.MLInfrastructure.Exceptions
{
    public class OperationFailedException : Exception
    {
        public OperationFailedException(string message)
            : base(message)
        {
        }
    }
}

namespace PrisaDex.MLInfrastructure
{
    public static class MathHelper
    {
        public const double Tolerance = 1e-9;

        public static bool AreEqual(this double first, double second)
        {
            return Math.Abs(first - second) <= Tolerance * Math.Max(1.0, Math.Max(Math.Abs(first), Math.Abs(second)));
        }
    }

    public static class EnumExtensions
    {
        /// <summary>The [Description] text of an enum value, else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>The values of an enum type as (description, value) pairs, less the excluded ones.</summary>
        public static List<KeyValuePair<string, Enum>> ToKeyValueList(this Type enumType, params Enum[] excluded)
        {
            return Enum.GetValues(enumType).Cast<Enum>()
                .Where(value => !excluded.Contains(value))
                .Select(value => new KeyValuePair<string, Enum>(value.GetDescription(), value))
                .ToList();
        }
    }

    /// <summary>A FluentValidation validator of a host model.</summary>
    public abstract class FluentValidator<T> : FluentValidation.AbstractValidator<T>
    {
    }

    public static class Utilities
    {
        public static void AddWeakCollectionChangedHandler(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler)
        {
            source.CollectionChanged += handler;
        }

        public static void AddWeakPropertyChangedHandler(this INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            source.PropertyChanged += handler;
        }

        public static void RemoveWeakPropertyChangedHandler(this INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            source.PropertyChanged -= handler;
        }
    }

    /// <summary>Reads and writes a model as JSON, keeping the concrete types of polymorphic members.</summary>
    public static class JsonSerializer<T>
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
        };

        public static T CreateFromFile(string fileName)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName), Settings);
        }

        public static void SaveToFile(T model, string fileName)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(model, typeof(T), Settings));
        }
    }
}

namespace PrisaDex.MLInfrastructure.Types
{
    public enum DataType
    {
        Temperature,
        Voltage,
        Resistance,
        Celsius,
        Real64,
        Double,
        Int,
        Int64,
        Long,
        Boolean,
        String,
    }
}
