using System.Collections.Concurrent;

namespace CyveZa.Classes
{
    /// <summary>
    /// One lock object per name: the same name always gives the same object, from any thread.
    /// </summary>
    public class NamedMonitor
    {
        private readonly ConcurrentDictionary<string, object> _locks = new ConcurrentDictionary<string, object>();

        public object this[string name] => _locks.GetOrAdd(name, _ => new object());
    }
}
