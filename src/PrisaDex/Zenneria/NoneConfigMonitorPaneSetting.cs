/*
 * Bindable, serializable flag that says whether one input channel is shown on the monitor pane;
 * only the flag raises change notification.
 */
using System.Runtime.Serialization;
using Prism.Mvvm;

namespace PrisaDex.Zenneria
{
    [DataContract(Name = "NoneConfigMonitorPaneSetting", Namespace = "")]
    public sealed class NoneConfigMonitorPaneSetting : BindableBase
    {
        #region Fields

        private bool showOnMonitorPane;
        #endregion

        public NoneConfigMonitorPaneSetting(Ls346InputChannel inputChannel, bool showOnMonitorPane)
        {
            // The backing field is set directly so construction raises no change notification.
            this.showOnMonitorPane = showOnMonitorPane;
            InputChannel = inputChannel;
        }

        #region Public Properties

        /// <summary>
        /// The channel cannot change after construction except through deserialization.
        /// </summary>
        [DataMember]
        public Ls346InputChannel InputChannel { get; private set; }

        [DataMember]
        public bool ShowOnMonitorPane
        {
            get => showOnMonitorPane;
            set => SetProperty(ref showOnMonitorPane, value);
        }

        #endregion
    }
}
