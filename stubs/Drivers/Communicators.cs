// Stand-in for the host SDK (MCSPlatformCommon.Communicators): the communicator a driver talks to its instrument through, its
// exceptions and the SCPI query builder, written from this repo's callers. No instrument is reached here: on a real interface the
// stand-in communicator reports that no instrument answers; on the simulator interface it answers from the simulated-command table
// and takes commands without effect (the drivers' own simulators stand in for the instrument). The query builder is real.
using MCSPlatformCommon.Drivers;
using MCSPlatformCommon.Settings;

namespace MCSPlatformCommon.Communicators
{
    public interface ICommunicator
    {
        /// <summary>Opens the interface; throws <see cref="InstrumentCommunicationException"/> if no instrument answers on it.</summary>
        void Connect(InterfaceSettings interfaceSettings);

        void Disconnect();

        void Write(string command);

        string Read();

        string Query(string query);
    }

    public interface IScpiCommunicator : ICommunicator
    {
    }

    public class InstrumentCommunicationException : Exception
    {
        public InstrumentCommunicationException(string instrument, string message)
            : base(message)
        {
            Instrument = instrument;
        }

        public InstrumentCommunicationException(string instrument, string message, Exception innerException)
            : base(message, innerException)
        {
            Instrument = instrument;
        }

        public string Instrument { get; }
    }

    /// <summary>The instrument reported a command, execution, device or query error in its standard event status register.</summary>
    public class ScpiErrorException : Exception
    {
        public ScpiErrorException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The stand-in communicator (see the file's header).</summary>
    public class ScpiCommunicator : IScpiCommunicator
    {
        private readonly object sync = new object();
        private InterfaceSettings interfaceSettings;
        private string pendingResponse;

        /// <summary>Raised with every line written (queries included), so that a test can see what a driver sends.</summary>
        public event Action<string> LineWritten;

        public bool IsConnected { get; private set; }

        public void Connect(InterfaceSettings settings)
        {
            ArgumentNullException.ThrowIfNull(settings);
            lock (sync)
            {
                IsConnected = false;
                pendingResponse = null;
                interfaceSettings = settings;
                if (!(settings is SimulatorSettings))
                {
                    throw new InstrumentCommunicationException(
                        settings.ResourceName,
                        $"No instrument answers on {settings}.",
                        new TimeoutException($"No answer from {settings.ResourceName} within {settings.TimeoutInMilliseconds} ms."));
                }

                IsConnected = true;
            }
        }

        public void Disconnect()
        {
            lock (sync)
            {
                IsConnected = false;
                pendingResponse = null;
            }
        }

        public void Write(string command)
        {
            lock (sync)
            {
                ThrowIfNotConnected();
                LineWritten?.Invoke(command);
                var answers = new List<string>();
                foreach (var part in command.Split(';').Select(part => part.Trim()).Where(part => part.Length > 0))
                {
                    if (part.Contains('?'))
                    {
                        answers.Add(Answer(part));
                    }
                }

                pendingResponse = answers.Count > 0 ? string.Join(";", answers) : pendingResponse;
            }
        }

        public string Read()
        {
            lock (sync)
            {
                ThrowIfNotConnected();
                if (pendingResponse == null)
                {
                    throw NoAnswer("Read");
                }

                var response = pendingResponse;
                pendingResponse = null;
                return response;
            }
        }

        public string Query(string query)
        {
            lock (sync)
            {
                Write(query);
                return Read();
            }
        }

        private string Answer(string query)
        {
            var commands = ((SimulatorSettings)interfaceSettings).SimulatedCommands;
            var entry = commands?.FirstOrDefault(pair => string.Equals(pair.Key.Trim(), query, StringComparison.OrdinalIgnoreCase));
            if (entry?.Key == null)
            {
                throw NoAnswer(query);
            }

            return entry.Value.Value.TrimEnd('\r', '\n');
        }

        private InstrumentCommunicationException NoAnswer(string query)
        {
            return new InstrumentCommunicationException(
                interfaceSettings?.ResourceName,
                $"The simulator interface has no answer to \"{query}\".",
                new TimeoutException($"No answer to \"{query}\"."));
        }

        private void ThrowIfNotConnected()
        {
            if (!IsConnected)
            {
                throw new InstrumentCommunicationException(interfaceSettings?.ResourceName, "The communicator is not connected.");
            }
        }
    }

    /// <summary>Joins several queries into one SCPI line, sends it, and hands each part of the answer to its query's callback.</summary>
    public interface IScpiQueryBuilder
    {
        /// <summary>Sends "*CLS" before the queries (clears the instrument's event status first). On by default.</summary>
        bool UsePrefix { get; set; }

        /// <summary>Ends the line with "*ESR?" and throws <see cref="ScpiErrorException"/> if the instrument reports an error. On by default.</summary>
        bool UseSuffix { get; set; }

        /// <param name="query">One SCPI query, e.g. "KRDG? A".</param>
        /// <param name="responseCallback">Gets this query's part of the answer.</param>
        /// <param name="noResponseCallback">Called instead when the answer has no part for this query.</param>
        void RegisterQuery(string query, Action<string> responseCallback, Action noResponseCallback);

        void ExecuteQuery(ICommunicator communicator);

        void ExecuteQuery(IInstrument instrument);
    }

    public class ScpiQueryBuilder : IScpiQueryBuilder
    {
        public const string Prefix = "*CLS";
        public const string Suffix = "*ESR?";

        private const ScpiUtilities.StandardEventStatusRegister ErrorBits =
            ScpiUtilities.StandardEventStatusRegister.QueryError | ScpiUtilities.StandardEventStatusRegister.DeviceDependentError |
            ScpiUtilities.StandardEventStatusRegister.ExecutionError | ScpiUtilities.StandardEventStatusRegister.CommandError;

        private readonly List<(string Query, Action<string> ResponseCallback, Action NoResponseCallback)> queries =
            new List<(string, Action<string>, Action)>();

        public bool UsePrefix { get; set; } = true;

        public bool UseSuffix { get; set; } = true;

        public void RegisterQuery(string query, Action<string> responseCallback, Action noResponseCallback)
        {
            queries.Add((query, responseCallback, noResponseCallback));
        }

        public void ExecuteQuery(ICommunicator communicator)
        {
            Execute(communicator.Query);
        }

        public void ExecuteQuery(IInstrument instrument)
        {
            Execute(instrument.Query);
        }

        /// <summary>The line that <see cref="ExecuteQuery(ICommunicator)"/> sends.</summary>
        public string BuildQuery()
        {
            var parts = new List<string>();
            if (UsePrefix)
            {
                parts.Add(Prefix);
            }

            parts.AddRange(queries.Select(query => query.Query));
            if (UseSuffix)
            {
                parts.Add(Suffix);
            }

            return string.Join(";", parts);
        }

        private void Execute(Func<string, string> query)
        {
            if (queries.Count == 0)
            {
                return;
            }

            var line = BuildQuery();
            var answers = (query(line) ?? string.Empty).Split(';').Select(answer => answer.Trim()).ToList();

            if (UseSuffix && answers.Count > queries.Count)
            {
                var eventStatus = (ScpiUtilities.StandardEventStatusRegister)answers[answers.Count - 1].ScpiConvert<int>();
                answers.RemoveAt(answers.Count - 1);
                if ((eventStatus & ErrorBits) != 0)
                {
                    throw new ScpiErrorException($"The instrument reported {eventStatus} for \"{line}\".");
                }
            }

            for (var index = 0; index < queries.Count; index++)
            {
                if (index < answers.Count)
                {
                    queries[index].ResponseCallback?.Invoke(answers[index]);
                }
                else
                {
                    queries[index].NoResponseCallback?.Invoke();
                }
            }
        }
    }
}

namespace PrisaDex.MLInfrastructure.VisaIo
{
    // The callers import this namespace without naming a type from it; this type keeps the namespace in existence.
    public static class NamespaceAnchor
    {
    }
}
