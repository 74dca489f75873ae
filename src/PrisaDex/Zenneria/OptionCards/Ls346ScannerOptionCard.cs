/*
 * Scanner card with four temperature inputs, one for each sensor number from 1 to 4, each tied to
 * the channel that FindChannel derives from this card's slot. The list is built during base
 * construction, copied item by item in Copy, and compared in order in Equals.
 */
using System.Collections.Generic;
using System.Linq;
using DryIoc;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.Zenneria.OptionCards.ViewModels;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.OptionCards
{
    public class Ls346ScannerOptionCard : Ls346OptionCardBase
    {
        #region Constructor

        public Ls346ScannerOptionCard(Ls346Slot slot) : base(Ls346OptionCard.Scanner, slot)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each settings object builds its own view model, which is then cast to the temperature
        /// view model type; any other type throws InvalidCastException.
        /// </summary>
        public override IReadOnlyCollection<Ls346InputSettingsViewModelBase> GetInputSettingsViewModels()
        {
            return InputSettingsCollection.Select(
                inputSettings => (Ls346TemperatureInputSettingsViewModel)inputSettings.BuildSettingsViewModel()
                ).ToList();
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
            // The new card's constructor builds fresh default settings, which the next lines
            // replace with copies of this card's settings.
            var newOptionCard = new Ls346ScannerOptionCard(this.Slot);
            var newSettingsCollection = this.InputSettingsCollection.Select((inputSettings) => inputSettings.Copy()).ToList();
            newOptionCard.InputSettingsCollection = newSettingsCollection;
            return newOptionCard;
        }

        public override bool Equals(Ls346OptionCardBase other)
        {
            if (other == null)
            {
                return false;
            }

            // Rejects other card types before the cast below, so that cast cannot fail.
            if (!other.GetType().IsAssignableTo(typeof(Ls346ScannerOptionCard)))
            {
                return false;
            }

            var baseClassEqual = base.Equals(other);

            var otherOptionCard = (Ls346ScannerOptionCard)other;
            // SequenceEqual compares items pairwise, in order, using their own equality, so the
            // same settings in a different order count as unequal.
            var inputSettingsEqual = InputSettingsCollection.SequenceEqual(otherOptionCard.InputSettingsCollection);
            
            return baseClassEqual && inputSettingsEqual;
        }

        #endregion

        #region Non Public Methods

        protected override void BuildInputSettingsCollection()
        {
            // If the slot has no channel for one of these sensor numbers, FindChannel's
            // ArgumentException escapes the constructor.
            var settings = new List<Ls346TemperatureInputSettings>
            {
                new Ls346TemperatureInputSettings(FindChannel(1)),
                new Ls346TemperatureInputSettings(FindChannel(2)),
                new Ls346TemperatureInputSettings(FindChannel(3)),
                new Ls346TemperatureInputSettings(FindChannel(4))
            };
            InputSettingsCollection = settings;
        }
        #endregion
    }
}
