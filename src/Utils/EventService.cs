/*
 * Keeps an ordered list of async handlers for each event name. Subscribe creates the list on first
 * use, and Unsubscribe drops the name once its list is empty. RaiseAsync awaits each handler in
 * turn, passing all of them the same argument array.
 */
namespace Solvolia.Utils
{
    /// <summary>
    /// Technically, it's a topic based event aggrega service
    /// </summary>
    public class EventService
    {
        private Dictionary<string, List<Func<object[], Task>>> _handlers = new Dictionary<string, List<Func<object[], Task>>>();

        public void Subscribe(string eventName, Func<object[], Task> eventHandler)
        {
            if (!_handlers.ContainsKey(eventName))
            {
                _handlers[eventName] = new List<Func<object[], Task>>();
            }

            _handlers[eventName].Add(eventHandler);
        }

        public void Unsubscribe(string eventName, Func<object[], Task> eventHandler)
        {
            if (!_handlers.ContainsKey(eventName))
            {
                return;
            }

            // List.Remove takes out only the first matching delegate, so a handler subscribed
            // twice stays subscribed once.
            _handlers[eventName].Remove(eventHandler);

            if (_handlers[eventName].Count == 0)
            {
                _handlers.Remove(eventName);
            }
        }

        public async Task RaiseAsync(string eventName, params object[] eventArgs)
        {
            if (_handlers.ContainsKey(eventName))
            {
                // ToList copies the list first, so a handler that subscribes or unsubscribes
                // during the raise does not break the loop.
                foreach (var handler in _handlers[eventName].ToList())
                {
                    await handler.Invoke(eventArgs);
                }
            }
        }
    }
}
