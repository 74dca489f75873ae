/*
 * Builds one input simulator for each temperature input, taken from the base settings and from any
 * option card whose input collection is set. It then pairs each configured output with an input
 * and advances them all every 500 ms through the injected timer. ConnectSimulator fills Inputs and
 * Outputs and then starts the timer. DisconnectSimulator and Dispose stop the timer. Curves are
 * read from and written to the settings object, keyed by location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.MCSPlatform.SensorCurves;
using PrisaDex.MLInfrastructure.Interfaces;
using MCSPlatformCommon.DataFeed;

namespace PrisaDex.Zenneria
{
  public class Ls346Simulator
  {
    public const int TimerIntervalInMilliseconds = 500;
    /// <summary>
    /// System.Random is not thread-safe, so RandomNumber reads it only under RandomLock. The
    /// generator is static and shared by every instance.
    /// </summary>
    private static readonly Random RandomGenerator = new Random();
    private static readonly object RandomLock = new object();
    private readonly Ls346Settings settings;
    private readonly ITimer timer;
    /// <summary>
    /// Set while a tick is running, so a tick raised during another returns at once instead of
    /// entering the loops again.
    /// </summary>
    private bool tickLock;

    public Ls346Simulator(Ls346Settings settings, ITimer timer)
    {
      this.settings = settings;
      this.timer = timer;
      this.Inputs = new Dictionary<string, Ls346InputSimulator>();
      this.Outputs = new Dictionary<int, Ls346OutputSimulator>();
      this.timer.Tick += this.Timer_Tick;
      this.timer.Interval = TimeSpan.FromMilliseconds(TimerIntervalInMilliseconds);
    }

    public static double RandomNumber
    {
      get
      {
        lock (Ls346Simulator.RandomLock)
          return Ls346Simulator.RandomGenerator.NextDouble();
      }
    }

    public Dictionary<string, Ls346InputSimulator> Inputs { get; }

    public Dictionary<int, Ls346OutputSimulator> Outputs { get; }

    public bool HasCurveInLocation(int location)
    {
      return this.settings.Ls346SimulatorSettings.SimulatorUserCurves.ContainsKey(location);
    }

    public Curve ReadCurve(int location)
    {
      Curve curve;
      // Returns null when no curve is stored at the location.
      return !this.settings.Ls346SimulatorSettings.SimulatorUserCurves.TryGetValue(location, out curve) ? null : curve;
    }

    public void WriteCurve(int location, Curve curve)
    {
      // Replaces any curve already stored at this location.
      this.settings.Ls346SimulatorSettings.SimulatorUserCurves[location] = curve.Copy();
    }

    public void DeleteCurve(int location)
    {
      this.settings.Ls346SimulatorSettings.SimulatorUserCurves.Remove(location);
    }

    public string GetOutputMode(int outputChannel)
    {
      Ls346OutputSimulator outputSimulator;
      // A channel with no simulated output reports the fixed mode string "0,0,0".
      return !this.Outputs.TryGetValue(outputChannel, out outputSimulator) ? "0,0,0" : outputSimulator.GetOutputMode;
    }

    public void Dispose()
    {
      this.timer.Stop();
      this.timer.Tick -= this.Timer_Tick;
    }

    public void ConnectSimulator(IReadOnlyDictionary<string, DataChannel> dataChannels)
    {
      // Reconnecting rebuilds both dictionaries from the current settings. Two inputs with the
      // same name would make Add throw.
      this.Inputs.Clear();
      foreach (Ls346TemperatureInputSettings baseInputSettings in this.settings.BaseInputSettings)
        this.Inputs.Add(baseInputSettings.Input.ToString(), new Ls346InputSimulator(baseInputSettings, dataChannels, baseInputSettings.ReadingType));
      foreach (KeyValuePair<Ls346Slot, Ls346OptionCardBase> selectedOptionCard in this.settings.SelectedOptionCards)
      {
        if (selectedOptionCard.Value?.InputSettingsCollection != null)
        {
          foreach (Ls346InputSettingsBase settingsBase in selectedOptionCard.Value.InputSettingsCollection)
          {
            if (settingsBase is Ls346TemperatureInputSettings temperatureSettings)
              this.Inputs.Add(settingsBase.Input.ToString(), new Ls346InputSimulator(temperatureSettings, dataChannels, temperatureSettings.ReadingType));
          }
        }
      }
      // An output paired with no input takes, in order, one of the inputs that no output names; with none left, it is not simulated.
      List<Ls346InputSimulator> freeInputs = this.Inputs.Where(input => this.settings.AvailableOutputSettings.All(output => output.Input.ToString() != input.Key)).Select(input => input.Value).ToList();
      int freeInputIndex = 0;
      this.Outputs.Clear();
      foreach (Ls346OutputSettings availableOutputSetting in this.settings.AvailableOutputSettings)
      {
        // freeInputIndex advances only when the named input is missing, because ?? skips the right
        // side otherwise. Example: inputs X and Y exist, and no output names Y. Output A names X
        // and output B names an absent input. Then A takes X and B takes Y. A third unmatched
        // output would find nothing at index 1 and be skipped.
        Ls346InputSimulator controlInput = this.Inputs.GetValueOrDefault(availableOutputSetting.Input.ToString()) ?? freeInputs.ElementAtOrDefault(freeInputIndex++);
        if (controlInput == null)
          continue;
        // The key is the output enum cast to int, which is the same key GetOutputMode looks up.
        this.Outputs.Add((int) availableOutputSetting.Output, new Ls346OutputSimulator(availableOutputSetting, controlInput, dataChannels));
      }
      // The timer starts only after both dictionaries are complete, so no tick sees them partly
      // filled.
      this.timer.Start();
    }

    public void DisconnectSimulator()
    {
      this.timer.Stop();
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
      if (this.tickLock)
        return;
      try
      {
        this.tickLock = true;
        // In each tick, every input advances before any output.
        foreach (KeyValuePair<string, Ls346InputSimulator> input in this.Inputs)
          input.Value.SimulationTick();
        foreach (KeyValuePair<int, Ls346OutputSimulator> output in this.Outputs)
          output.Value.SimulationTick();
      }
      finally
      {
        // The finally block clears the flag even when a simulator throws, so later ticks are not
        // blocked.
        this.tickLock = false;
      }
    }
  }
}
