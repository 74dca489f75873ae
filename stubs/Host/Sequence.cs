// Stand-in for the host SDK's sequence model (PrisaDex.MCSPlatform.Models: Node, SerializerKnownTypes; PrisaDex.MCSPlatform.Sequence.*:
// step registry, step info, profile sequence, script builder; MCSPlatform.Sequence: the ToVb script extension), written from this
// repo's callers. The registries really record what is registered, and the script builder really collects the script text that the
// steps write.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Media;
using MCSPlatformCommon.Models;
using PrisaDex.MCSPlatform.Sequence.Enums;
using PrisaDex.MCSPlatform.Sequence.Interfaces;
using PrisaDex.MCSPlatform.Sequence.Models;
using PrisaDex.MLInfrastructure.Models;

namespace PrisaDex.MCSPlatform.Models
{
    /// <summary>A step of a measurement sequence.</summary>
    [DataContract(Namespace = "")]
    public abstract class Node : ModelBase
    {
        private string name;

        [DataMember]
        public Guid Id { get; set; } = Guid.NewGuid();

        [DataMember]
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public virtual string Title => Name;

        public bool IsBranchNode { get; set; }

        /// <summary>The step's icon (an ImageSource in the host; object here, so that the serializer can read a step without WPF).</summary>
        public object Icon { get; set; }

        /// <summary>The instruments the step works on.</summary>
        [DataMember]
        public DeviceInfoCollection DeviceMetadata { get; private set; } = new DeviceInfoCollection();

        /// <summary>The step's place in its sequence ("1", "2", ...), set by the sequence before it builds its script.</summary>
        public string CurrentAddress { get; set; } = string.Empty;

        /// <summary>The address in a form that can be part of a script name.</summary>
        public string ScriptFriendlyAddress => (CurrentAddress ?? string.Empty).Replace('.', '_');

        public abstract Node CopyNode();

        public virtual bool Equals(Node model)
        {
            return model != null
                && model.GetType() == GetType()
                && model.Id == Id
                && model.Name == Name
                && model.DeviceMetadata.SequenceEqual(DeviceMetadata);
        }

        /// <summary>Writes the step's part of the sequence script.</summary>
        public abstract void BuildScript(IScriptBuilder scriptBuilder);

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // The serializer runs no constructor or initializer: give the members not in the file their defaults.
            DeviceMetadata = new DeviceInfoCollection();
            CurrentAddress = string.Empty;
        }
    }

    [CollectionDataContract(Namespace = "")]
    public class DeviceInfoCollection : ObservableCollection<DeviceInfo>
    {
        public void AddRange(IEnumerable<DeviceInfo> devices)
        {
            foreach (var device in devices)
            {
                Add(device);
            }
        }

        public List<DeviceInfo> Copy()
        {
            return this.Select(device => device?.Copy()).ToList();
        }
    }

    /// <summary>The types that the host's serializer must know for each serialized type (registered by the modules).</summary>
    public static class SerializerKnownTypes
    {
        private static readonly Dictionary<Type, List<Type>> KnownTypes = new Dictionary<Type, List<Type>>();

        public static void RegisterType(Type type, Type knownType)
        {
            lock (KnownTypes)
            {
                if (!KnownTypes.TryGetValue(type, out var types))
                {
                    types = new List<Type>();
                    KnownTypes.Add(type, types);
                }

                if (!types.Contains(knownType))
                {
                    types.Add(knownType);
                }
            }
        }
    }
}

namespace MCSPlatform.Sequence
{
    // The host's sequence assembly (named "MCSPlatform.Sequence") also has this root namespace: the step imports it at file level.
    public static class ScriptExtensions
    {
        /// <summary>The script (Visual Basic) literal of a boolean.</summary>
        public static string ToVb(this bool value)
        {
            return value ? "True" : "False";
        }
    }
}

namespace PrisaDex.MCSPlatform.Sequence
{
    public sealed class SequenceNodeRegistry : IGeneratedSequenceNodeRegistry
    {
        private readonly List<StepNodeInfo> nodes = new List<StepNodeInfo>();

        public IReadOnlyList<StepNodeInfo> RegisteredNodes
        {
            get
            {
                lock (nodes)
                {
                    return nodes.ToList();
                }
            }
        }

        public void Register(StepNodeInfo nodeInfo)
        {
            ArgumentNullException.ThrowIfNull(nodeInfo);
            lock (nodes)
            {
                nodes.Add(nodeInfo);
            }
        }
    }
}

namespace PrisaDex.MCSPlatform.Sequence.Enums
{
    public enum NodeCategory
    {
        Maintenance,
    }
}

namespace PrisaDex.MCSPlatform.Sequence.Interfaces
{
    /// <summary>Collects the script of a sequence: the main code of the steps and their subroutines.</summary>
    public interface IScriptBuilder
    {
        StringBuilder NodeCode { get; }

        StringBuilder Subroutines { get; }

        ushort CurrentIndent { get; }

        void Indent();

        void UnIndent();
    }

    /// <summary>The host's list of sequence steps that modules add.</summary>
    public interface IGeneratedSequenceNodeRegistry
    {
        IReadOnlyList<StepNodeInfo> RegisteredNodes { get; }

        void Register(StepNodeInfo nodeInfo);
    }
}

namespace PrisaDex.MCSPlatform.Sequence.Models
{
    /// <summary>Describes a kind of sequence step for the host's step palette.</summary>
    public sealed class StepNodeInfo
    {
        public StepNodeInfo(Type nodeType, NodeCategory category, string name, string description, string groupName, object options, object image)
        {
            NodeType = nodeType;
            Category = category;
            Name = name;
            Description = description;
            GroupName = groupName;
            Image = image;
        }

        public Type NodeType { get; }

        public NodeCategory Category { get; }

        public string Name { get; }

        public string Description { get; }

        public string GroupName { get; }

        public object Image { get; }
    }

    [CollectionDataContract(Namespace = "")]
    public class NodeList : ObservableCollection<PrisaDex.MCSPlatform.Models.Node>
    {
    }

    /// <summary>A measurement sequence (the modules name its type only).</summary>
    [DataContract(Namespace = "")]
    public class ProfileSequence
    {
    }
}

namespace PrisaDex.MCSPlatform.Sequence.ScriptGenerator
{
    public static class ScriptHelpers
    {
        public const int SpacesPerIndent = 4;

        /// <summary>The line indented by <paramref name="indent"/> levels, ending with a line break.</summary>
        public static string Indent(string line, ushort indent)
        {
            return new string(' ', indent * SpacesPerIndent) + line + Environment.NewLine;
        }
    }

    public sealed class ScriptBuilder : IScriptBuilder
    {
        public StringBuilder NodeCode { get; } = new StringBuilder();

        public StringBuilder Subroutines { get; } = new StringBuilder();

        public ushort CurrentIndent { get; private set; }

        public void Indent()
        {
            CurrentIndent++;
        }

        public void UnIndent()
        {
            if (CurrentIndent > 0)
            {
                CurrentIndent--;
            }
        }

        /// <summary>The whole script: the steps' main code followed by their subroutines.</summary>
        public override string ToString()
        {
            return NodeCode.ToString() + Subroutines.ToString();
        }
    }
}
