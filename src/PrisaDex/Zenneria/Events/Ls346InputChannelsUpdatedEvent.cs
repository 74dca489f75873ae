using System.Collections.ObjectModel;
using Prism.Events;

namespace PrisaDex.Zenneria.Events
{
    /// <summary>
    /// This pub sub event is utilized to signify that the list of available input channels for the input drop down have been modified.
    /// <para />
    /// This event should be fired whenever an option card is found in or removed from the Zenneria.
    /// </summary>
    public class Ls346InputChannelsUpdatedEvent : PubSubEvent<Ls346InputChannelsUpdatedEventArgs>
    {
    }

    /// <summary>
    /// This class represents the event arguments for the <see cref="Ls346InputChannelsUpdatedEvent"/>
    /// </summary>
    public class Ls346InputChannelsUpdatedEventArgs
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="inputs">The available inputs that can be used. This should be the updated list.</param>
        public Ls346InputChannelsUpdatedEventArgs(ReadOnlyCollection<string> inputs)
        {
            // The collection is stored as passed, with no null check. Subscribers should treat it
            // as the full current list of inputs rather than a set of changes.
            Inputs = inputs;
        }

        /// <summary>
        /// This property represents the updated list of input channels available in the Zenneria.
        /// </summary>
        public ReadOnlyCollection<string> Inputs { get; }
    }
}
