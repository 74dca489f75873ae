/*
 * Translates one relay's mode and its mode-dependent source between RELAY commands, query
 * responses and driver calls. Only Alarm mode uses an input channel and an alarm condition, and
 * only Stability mode uses a control output; every other mode sends NONE as the source.
 */
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;
using MCSPlatformCommon.Commands;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria.Commands;

public class Ls346RelayCommand : Ls346ScpiCommand
{
    public Ls346RelayCommand(Ls346Relay relay)
    {
        Relay = relay;
    }

    public Ls346Relay Relay { get; }

    //Query relay state
    public string RelayQuery => $"RELAY? {Relay.RelayNumber}";

    /// <inheritdoc />
    public override void SimulatorCallback(ILs346Driver driver)
    {
        // The mode is read first because it decides which mode-specific values are fetched; the
        // values not fetched keep what they held before.
        Relay.RelayMode = driver.GetRelayMode(Relay.RelayNumber);
        if (Relay.RelayMode == Ls346RelayMode.Alarm)
        {
            Relay.AlarmCondition = driver.GetRelayAlarmCondition(Relay.RelayNumber);
            Relay.AlarmInput = driver.GetRelayAlarmInputChannel(Relay.RelayNumber);
        }
        else if (Relay.RelayMode == Ls346RelayMode.Stability)
        {
            Relay.ControlOutput = driver.GetRelayControlOutputChannel(Relay.RelayNumber);
        }
    }

    /// <inheritdoc />
    public override string ToScpi()
    {
        // Outside Alarm mode the condition field is sent as LowAlarm, that is 0.
        var alarmCondition =
            Relay.RelayMode == Ls346RelayMode.Alarm ? Relay.AlarmCondition : Ls346RelayAlarmCondition.LowAlarm;

        var alarmSource = "NONE";
        if (Relay.RelayMode == Ls346RelayMode.Alarm)
        {
            alarmSource = Relay.AlarmInput.GetDescription()
                .ToUpperInvariant();
        }
        else if (Relay.RelayMode == Ls346RelayMode.Stability)
        {
            // Stability mode sends the output's numeric value, so relay 1 whose control output has
            // value 2 yields "RELAY 1,3,2,0".
            alarmSource = ((int)Relay.ControlOutput).ToString();
        }

        return $"RELAY {Relay.RelayNumber},{(int)Relay.RelayMode},{alarmSource},{(int)alarmCondition}";
    }

    /// <inheritdoc />
    public override void FromScpi(string scpi)
    {
        var tokens = scpi.Split(',');

        var mode = ScpiUtilities.FromScpi<Ls346RelayMode>(tokens[0]);
        var inputOrControlValue = tokens[1].Trim();
        var condition = ScpiUtilities.FromScpi<Ls346RelayAlarmCondition>(tokens[2]);

        Relay.RelayMode = mode;
        // The source is stored only when the mode matches and the text parses as a channel name,
        // ignoring case; otherwise the previous channel stays.
        if (mode == Ls346RelayMode.Alarm &&
            Enum.TryParse(typeof(Ls346InputChannel), inputOrControlValue, true, out var input))
        {
            Relay.AlarmInput = (Ls346InputChannel)input;
        }
        else if (mode == Ls346RelayMode.Stability &&
                 Enum.TryParse(typeof(Ls346OutputChannel), inputOrControlValue, true, out var output))
        {
            Relay.ControlOutput = (Ls346OutputChannel)output;
        }

        Relay.AlarmCondition = condition;
    }

    /// <inheritdoc />
    public override void ToDriver(ILs346Driver driver)
    {
        driver.SetRelay(Relay);
    }
}
