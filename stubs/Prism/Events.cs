// Stand-in for Prism (Prism.Events), which is not served here: event aggregator with real publish/subscribe, written from this repo's callers.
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
        private readonly List<Action<TPayload>> subscriptions = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (subscriptions)
            {
                subscriptions.Add(action);
            }
        }

        public virtual void Publish(TPayload payload)
        {
            List<Action<TPayload>> actions;
            lock (subscriptions)
            {
                actions = subscriptions.ToList();
            }

            foreach (var action in actions)
            {
                action(payload);
            }
        }
    }
}
