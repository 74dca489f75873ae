/*
 * Models a thermocouple option card in a slot with two temperature inputs. It builds those input
 * settings from the slot's channels, hands out one view model per input, and supports copying and
 * value comparison of the settings.
 */
using System.Collections.Generic;
using System.Linq;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.Zenneria.OptionCards.ViewModels;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.OptionCards;

/// <summary>
///     Implements the Thermocouple input card.
/// </summary>
public class Ls346ThermocoupleOptionCard : Ls346OptionCardBase
{
    public Ls346ThermocoupleOptionCard(Ls346Slot slot) : base(Ls346OptionCard.Thermocouple, slot)
    {
    }

    public override IReadOnlyCollection<Ls346InputSettingsViewModelBase> GetInputSettingsViewModels()
    {
        // Each built view model is cast to the temperature view model type, so any other type
        // throws InvalidCastException.
        return InputSettingsCollection
            .Select(inputSettings => (Ls346TemperatureInputSettingsViewModel)inputSettings.BuildSettingsViewModel())
            .ToList();
    }

    public override void GetDataChannels()
    {
        throw new System.NotImplementedException();
    }

    public override void GetDynamicQueries()
    {
        throw new System.NotImplementedException();
    }

    public override void GetConstantQueries()
    {
        throw new System.NotImplementedException();
    }

    public override Ls346OptionCardBase Copy()
    {
        // A new card for the same slot is made, then its input list is replaced by the results of
        // each setting's own Copy, so the two cards do not share one list.
        var copy = new Ls346ThermocoupleOptionCard(Slot);
        //Copies the settings in the input setting collection
        var inputSettingsCopy = InputSettingsCollection.Select(inputSettings => inputSettings.Copy())
            .ToList();
        copy.InputSettingsCollection = inputSettingsCopy;

        return copy;
    }

    public override bool Equals(Ls346OptionCardBase other)
    {
        if (other == null)
        {
            return false;
        }

        // Types deriving from this card also pass this check.
        if (!other.GetType().IsAssignableTo(typeof(Ls346ThermocoupleOptionCard)))
        {
            return false;
        }

        var baseEquality = base.Equals(other);
        var otherOptionCard = (Ls346ThermocoupleOptionCard)other;
        // Settings must match element by element in the same order.
        return baseEquality && InputSettingsCollection.SequenceEqual(otherOptionCard.InputSettingsCollection);
    }

    protected override void BuildInputSettingsCollection()
    {
        Ls346ThermocoupleInputSettings BuildInputSetting(int sensorNumber)
        {
            return new Ls346ThermocoupleInputSettings(FindChannel(sensorNumber));
        }

        // Exactly two inputs are created, for sensors 1 and 2, in that order.
        var settings = new List<Ls346TemperatureInputSettings>()
        {
            BuildInputSetting(1),
            BuildInputSetting(2)
        };

        InputSettingsCollection = settings;
    }
}
