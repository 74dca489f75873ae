// The host's part, and no more: builds the container with the host's services, starts the driver modules,
// lists what they registered, then runs the commands typed on standard input, one a line:
//   <driver> connect | disconnect | channels | <member> [args...]      quit
using System.Collections;
using System.Globalization;
using System.Reflection;
using MCSPlatformCommon.Drivers;
using PrisaDex;
using PrisaDex.MCSPlatform.Sequence;
using PrisaDex.MCSPlatform.SensorCurves;
using PrisaDex.MCSPlatform.Sequence.Interfaces;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using Prism.Ioc;

// Builds the host container, runs two modules' initialization against it, prints the drivers and
// sequence steps they registered, then turns each line read from standard input into one driver
// command. Run finds or creates the driver named by the first word. It handles connect, disconnect
// and channels itself; any other word is resolved by reflection as a property to read or write, or
// as a method to call. Convert turns the text arguments into parameter values, and Show renders
// the result. Drivers created by Run stay in the dictionary for the whole session, so their state
// carries from line to line.
var container = HostServices.CreateContainer().Build();
new Ls372Module().OnInitialized(container);
new PriraRel().OnInitialized(container);

// The cast to the concrete class throws InvalidCastException if the container maps the interface
// to another type.
var registry = (DriverRegistry)container.Resolve<IDriverRegistry>();
foreach (var registered in registry.Drivers)
{
    Console.WriteLine($"driver: {registered.DriverName} ({registered.GetType().Name}): {registered.Description}");
}

foreach (var node in ((SequenceNodeRegistry)container.Resolve<IGeneratedSequenceNodeRegistry>()).RegisteredNodes)
{
    Console.WriteLine($"sequence step: {node.Name} ({node.NodeType.Name}, {node.Category}, {node.GroupName})");
}

// Keys ignore case, so "Foo" and "foo" reach the same driver instance.
var drivers = new Dictionary<string, InstrumentDriverBase>(StringComparer.OrdinalIgnoreCase);
var curveFiles = new CurveFileService(() => new CurveFileReader(), null, null, null);
string line;
// Stops at end of input, when ReadLine gives null, or at a line that is "quit" once trimmed.
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Run needs a driver name and a command, so a blank or one-word line is skipped without a
    // message.
    if (words.Length < 2)
    {
        continue;
    }

    try
    {
        // The last argument is everything after the command, with its inner spaces kept; "d Write
        // A B" gives args ["A","B"] and rest "A B". It is null when no third word exists.
        Console.WriteLine(Run(words[0], words[1], words.Skip(2).ToArray(), line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2)));
    }
    catch (Exception exception)
    {
        // Method.Invoke wraps the driver's exception in TargetInvocationException, so it is
        // unwrapped to report the real error; the loop then carries on.
        var error = exception is TargetInvocationException { InnerException: not null } ? exception.InnerException : exception;
        Console.WriteLine($"error: {error.GetType().Name}: {error.Message}");
    }
}

string Run(string driverName, string command, string[] args, string rest)
{
    if (!drivers.TryGetValue(driverName, out var driver))
    {
        // The factory gets null, and the new driver is cached before the command runs, so it stays
        // even if the command fails.
        driver = drivers[driverName] = registry.GetFactory(driverName)(null);
    }

    switch (command)
    {
        case "connect":
            try
            {
                // Only a missing assembly whose name starts with "Presentation" is caught; any
                // other failure ends the command before Connected is set.
                driver.AddToMonitorPane(container.Resolve<IMonitorPaneTemplateService>());
            }
            catch (FileNotFoundException exception) when (exception.FileName?.StartsWith("Presentation") == true)
            {
                Console.WriteLine($"AddToMonitorPane: the monitor pane is WPF, which does not run here ({exception.FileName.Split(',')[0]})");
            }

            driver.Connected = true;
            return "connected";
        case "disconnect":
            driver.Disconnect();
            return "disconnected";
        case "channels":
            return driver.DataChannels == null
                ? "no data channels"
                : string.Join(Environment.NewLine, driver.DataChannels.Values.Select(channel => $"{channel.ChannelName} = {channel.Value}"));
    }

    // Zero arguments read the property and one argument writes it. Anything else falls through to
    // the method search below.
    var property = driver.GetType().GetProperty(command);
    if (property != null && args.Length == 0)
    {
        return Show(property.GetValue(driver));
    }

    if (property != null && args.Length == 1 && property.CanWrite)
    {
        property.SetValue(driver, Convert(args[0], property.PropertyType));
        return "ok";
    }

    // The first public method with this name and argument count wins. With several such overloads,
    // the one chosen depends on the order of GetMethods.
    var method = driver.GetType().GetMethods().FirstOrDefault(m => m.Name == command && m.GetParameters().Length == args.Length);
    if (method == null && rest != null)
    {
        // A member that takes one string (Write, Query) takes the rest of the line after its name.
        method = driver.GetType().GetMethods().FirstOrDefault(m => m.Name == command && !m.IsGenericMethod && m.GetParameters().Select(p => p.ParameterType).SequenceEqual([typeof(string)]));
        args = [rest];
    }

    method = method ?? throw new MissingMemberException(driver.GetType().Name, command);
    var parameters = method.GetParameters();
    // Each word is converted to the type of the parameter at the same position.
    var result = method.Invoke(driver, args.Select((arg, i) => Convert(arg, parameters[i].ParameterType)).ToArray());
    return method.ReturnType == typeof(void) ? "ok" : Show(result);
}

object Convert(string text, Type type)
{
    // A nullable type is parsed as its underlying type, so text never produces null.
    type = Nullable.GetUnderlyingType(type) ?? type;
    if (type == typeof(Temperature))
    {
        // The number is always taken as kelvin and parsed with invariant culture, so "4.2" reads
        // the same under any locale.
        return new Temperature(double.Parse(text, CultureInfo.InvariantCulture), TemperatureUnits.Kelvin);
    }

    if (type == typeof(Curve))
    {
        return curveFiles.ReadCurveFile(text);
    }

    if (type.IsEnum)
    {
        // Names match without regard to case, and Enum.Parse also accepts numeric text.
        return Enum.Parse(type, text, true);
    }

    return type == typeof(string) ? text : System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}

string Show(object value)
{
    // The arms are tried in order: string comes before IEnumerable so text is not split into
    // characters, and IDictionary comes before IEnumerable so keys are kept. Dictionary values and
    // list items are rendered recursively.
    return value switch
    {
        null => "null",
        string text => text,
        Curve curve => $"{curve.Name}, serial number {curve.SerialNumber}, format {curve.Format.GetDescription()}, {curve.Breakpoints.Count} points:"
            + string.Concat(curve.Breakpoints.Select(point => $"{Environment.NewLine}  {Show(point.Sensor)} {Show(point.Temperature)}")),
        IDictionary dictionary => string.Join(", ", dictionary.Keys.Cast<object>().Select(key => $"{key}: {Show(dictionary[key])}")),
        IEnumerable items => string.Join(", ", items.Cast<object>().Select(Show)),
        _ => System.Convert.ToString(value, CultureInfo.InvariantCulture),
    };
}
