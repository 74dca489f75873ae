using PrisaDex.MLInfrastructure;
using System.ComponentModel;

namespace PrisaDex;

/// <summary>
/// Explicit values 0 to 3 are what Ls346RelayCommand writes and reads as the last RELAY field.
/// </summary>
[Scriptable]
public enum Ls346RelayAlarmCondition
{
    [Description("Low Alarm")]
    //Relay switches on low limit alarm
    LowAlarm = 0,

    [Description("High Alarm")]
    //Relay switches on high limit alarm
    HighAlarm = 1,

    [Description("Either Low or High Alarm")]
    //Relay switches on low or high alarm
    EitherAlarm = 2,

    [Description("Both Low and High Alarms")]
    //Relay switches when both low and high alarm condition set
    BothAlarms = 3,
}
