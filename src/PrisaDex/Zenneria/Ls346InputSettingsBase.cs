/*
 * Holds the settings model for one LS346 input channel: its channel, display name, whether it
 * appears on the monitor pane, and runtime state such as the driver connection flag and monitor
 * service. Name, Input and ShowOnMonitorPane are data members, and they are the only members that
 * Copy carries over and Equals compares. Validation always succeeds at this level, and subclasses
 * can override BuildSettingsViewModel and Copy to supply richer types.
 */
using System.Runtime.Serialization;
using PrisaDex.Zenneria.ViewModels;
using PrisaDex.MLInfrastructure.Models;
using PrisaDex.MLInfrastructure.Services;
using FluentValidation.Results;
using MCSPlatformCommon.Drivers;


namespace PrisaDex.Zenneria
{
    public class Ls346InputSettingsBase : ModelBase, ISynchronousSettings
    {
        #region Fields
        #region Private Fields
        private bool showOnMonitorPane;
        private bool isDriverConnected;
        private string name;
        #endregion //Private Fields
        #endregion //Fields

        #region Constructor

        public Ls346InputSettingsBase(Ls346InputChannel channel)
        {
            Input = channel;
            // Set through the property setter, so SetProperty runs for the initial value too.
            ShowOnMonitorPane = false;
        }

        #endregion //Constructor

        #region Properties

        #region Public Properties

        #region Name
        [DataMember]
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }
        #endregion //Name

        /// <summary>
        /// Not a data member, and neither copied nor compared.
        /// </summary>
        public bool SynchronousSettingsEnabled { get; set; }

        #region IsDriverConnected

        public bool IsDriverConnected
        {
            get => isDriverConnected;
            set => SetProperty(ref isDriverConnected, value);
        }

        #endregion //IsDriverConnected

        /// <summary>
        /// Runtime reference only; Copy does not carry it and Equals ignores it.
        /// </summary>
        public Ls346MonitorService MonitorService { get; set; }

        #region Input

        /// <summary>
        /// Plain auto-property, so unlike Name it does not go through SetProperty.
        /// </summary>
        [DataMember]
        public Ls346InputChannel Input { get; set; }

        #endregion //Input

        #region ShowOnMonitorPane

        [DataMember]
        public bool ShowOnMonitorPane
        {
            get { return showOnMonitorPane; }
            set { SetProperty(ref showOnMonitorPane, value); }
        }

        #endregion //ShowOnMonitorPane

        #endregion //Public Properties

        #endregion //Properties

        #region Methods

        #region Protected Methods
        /// <summary>
        /// Always returns an empty result, so base input settings never report validation errors.
        /// </summary>
        protected override ValidationResult Validate()
        {
            return new ValidationResult();
        }
        #endregion //Protected Methods

        #region Public Methods

        public virtual Ls346InputSettingsViewModelBase BuildSettingsViewModel()
        {
            return new Ls346InputSettingsViewModelBase(this);
        }

        public virtual Ls346InputSettingsBase Copy()
        {
            // The copy starts from the same channel; IsDriverConnected, MonitorService and
            // SynchronousSettingsEnabled keep their defaults.
            return new Ls346InputSettingsBase(Input)
            {
                Name = Name,
                ShowOnMonitorPane = ShowOnMonitorPane
            };
        }

        public override bool Equals(object other)
        {
            //check if other is null...
            if (other is not Ls346InputSettingsBase otherInputSettingsBase) return false;

            //... or the same object reference (i.e. same reference in memory)
            if (otherInputSettingsBase == this) return true;

            //below, we do the actual equality comparison of objects
            //left is local (this), right is other
            var isEqual = Input == otherInputSettingsBase.Input;
            // Because the type test accepts any Ls346InputSettingsBase, a subclass instance equals
            // a base instance whenever these three members match.
            isEqual &= ShowOnMonitorPane == otherInputSettingsBase.ShowOnMonitorPane;
            isEqual &= Name == otherInputSettingsBase.Name;
            return isEqual;
        }

        public override int GetHashCode()
        {
            // Hashing only Input stays consistent with Equals, because objects that compare equal
            // share the same Input.
            return Input.GetHashCode();
        }
        #endregion //Public Methods
        #endregion //Methods
    }
}
