// Stand-in for Prism (Prism.Events), which is not served here: event aggregator (one event object per type; publishing reaches no subscriber, as nothing here subscribes), written from this repo's callers.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>Hands the payload to the event's subscribers: nothing in this repo subscribes.</summary>
        public virtual void Publish(TPayload payload)
        {
        }
    }
}
