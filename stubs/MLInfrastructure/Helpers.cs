// Stand-in for the host SDK (PrisaDex.MLInfrastructure): helper classes (exceptions, maths, enum descriptions, weak event handlers,
// JSON files), written from this repo's callers.
using System.Collections.Specialized;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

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

    /// <summary>Reads a model from JSON, keeping the concrete types of polymorphic members. A member that can be set is
    /// replaced by what the file holds (not added to the defaults that the constructor made); a read-only collection is filled.</summary>
    public static class JsonSerializer<T>
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new ReplaceWritableMembersResolver(),
            Formatting = Formatting.Indented,
        };

        public static T CreateFromFile(string fileName)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName), Settings);
        }

        private sealed class ReplaceWritableMembersResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (property.Writable)
                {
                    property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                }

                return property;
            }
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
