/*
 * Base for a card in one slot: it holds the card kind, the slot and the per-input settings, and
 * each subclass fills the settings list and supplies copying, view models and equality. The
 * constructor sets the card kind and slot first, then calls the subclass's
 * BuildInputSettingsCollection, so subclasses can rely on Slot, which FindChannel uses, while
 * building.
 */
using System.Runtime.Serialization;
using PrisaDex.MLInfrastructure.Models;
using PrisaDex.Zenneria.Enums;
using System;
using System.Collections.Generic;
using FluentValidation.Results;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.OptionCards
{
    public abstract class Ls346OptionCardBase : ModelBase
    {
        #region Constructors

        /// <summary>
        /// BuildInputSettingsCollection runs here, before any derived constructor body, so an
        /// override must not depend on state that the derived constructor sets.
        /// </summary>
        protected Ls346OptionCardBase(Ls346OptionCard optionCard, Ls346Slot slot)
        {
            OptionCard = optionCard;
            Slot = slot;
            SetupInputSettings();
        }
        #endregion
        #region Public Methods
        public abstract void GetDataChannels();
        public abstract void GetDynamicQueries();
        public abstract void GetConstantQueries();
        public abstract IReadOnlyCollection<Ls346InputSettingsViewModelBase> GetInputSettingsViewModels();
        public abstract Ls346OptionCardBase Copy();
        public virtual bool Equals(Ls346OptionCardBase other)
        {
            if (other == null)
            {
                return false;
            }

            // Only the card kind and slot are compared here; subclasses add their own settings
            // comparison on top.
            return OptionCard == other.OptionCard && Slot == other.Slot;
        }

        #endregion

        #region Non Public Methods

        protected abstract void BuildInputSettingsCollection();

        /// <summary>
        /// Joins the slot name and the sensor number and parses the result as a channel name. For
        /// example, a slot named X and sensor 3 give "X3". If no channel matches, it throws
        /// ArgumentException.
        /// </summary>
        protected Ls346InputChannel FindChannel(int sensorNumber)
        {
            if (Enum.TryParse(
                    $"{Slot}{sensorNumber}", out Ls346InputChannel inputChannel))
            {
                return inputChannel;
            }
            throw new ArgumentException($"Could not find channel for sensor number {sensorNumber}");
        }
        protected override ValidationResult Validate()
        {
            throw new NotImplementedException();
        }

        #endregion

        private void SetupInputSettings()
        {
            BuildInputSettingsCollection();
        }

        #region Properties

        [DataMember]
        public Ls346OptionCard OptionCard { get; }
        [DataMember]
        public Ls346Slot Slot { get; }

        [DataMember]
        public IReadOnlyCollection<Ls346InputSettingsBase> InputSettingsCollection { get; protected set; }
        

        #endregion
    }
}
