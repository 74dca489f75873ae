/*
 * Card for a kind with no supported inputs: it keeps whatever card kind and slot it is given and
 * builds no settings, so InputSettingsCollection stays null. It also returns null view models.
 * Copy and Equals both treat that null collection as a valid state.
 */
using PrisaDex.Zenneria.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using DryIoc;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.OptionCards
{
    public class Ls346UnsupportedOptionCard : Ls346OptionCardBase
    {
        #region Constructor

        public Ls346UnsupportedOptionCard(Ls346OptionCard card, Ls346Slot slot) : base(card, slot)
        {
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Callers get null here, not an empty collection.
        /// </summary>
        public override IReadOnlyCollection<Ls346InputSettingsViewModelBase> GetInputSettingsViewModels() { return null; }

        public override void GetDataChannels()
        {
            throw new NotImplementedException();
        }

        public override void GetDynamicQueries()
        {
            throw new NotImplementedException();
        }

        public override void GetConstantQueries()
        {
            throw new NotImplementedException();
        }

        public override Ls346OptionCardBase Copy()
        {
            var newOptionCard = new Ls346UnsupportedOptionCard(this.OptionCard, this.Slot);
            // The null-conditional keeps a null collection null in the copy instead of throwing.
            var newSettingsCollection = this.InputSettingsCollection?.Select((inputSettings) => inputSettings.Copy()).ToList();
            newOptionCard.InputSettingsCollection = newSettingsCollection;
            return newOptionCard;
        }

        public override bool Equals(Ls346OptionCardBase other)
        {
            if (other == null)
            {
                return false;
            }

            // Cards of other types are unequal, even when they have the same kind and slot.
            if (!other.GetType().IsAssignableTo(typeof(Ls346UnsupportedOptionCard)))
            {
                return false;
            }

            var baseClassEqual = base.Equals(other);

            var otherOptionCard = (Ls346UnsupportedOptionCard)other;

            var inputSettingsEqual = InputSettingsCollectionsAreEqual(otherOptionCard);

            return baseClassEqual && inputSettingsEqual;
        }

        #endregion

        #region Non Public Methods

        /// <summary>
        /// Leaves InputSettingsCollection null.
        /// </summary>
        protected override void BuildInputSettingsCollection() { }

        /// <summary>
        /// Two null collections are equal, and one null with one non-null are unequal. Otherwise
        /// the items are compared pairwise, in order.
        /// </summary>
        private bool InputSettingsCollectionsAreEqual(Ls346UnsupportedOptionCard otherCard)
        {
            if (this.InputSettingsCollection == null)
            {
                return otherCard.InputSettingsCollection == null;
            }

            return otherCard.InputSettingsCollection != null &&
                   this.InputSettingsCollection.SequenceEqual(otherCard.InputSettingsCollection);
        }

        #endregion
    }
}
