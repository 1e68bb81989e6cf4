using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.Interop
{
    /// <summary>
    /// The connection-point plumbing of one event of an IMAPI2 object: each handler added
    /// is advised as a sink of the events interface on the object's connection point, and
    /// unadvised when it is removed.
    /// </summary>
    internal sealed class ConnectionPointEvents
    {
        private readonly IConnectionPointContainer m_container;
        private readonly Type m_eventsInterface;
        private readonly List<KeyValuePair<Delegate, int>> m_cookies = new List<KeyValuePair<Delegate, int>>();
        private IConnectionPoint m_connectionPoint;

        public ConnectionPointEvents(object source, Type eventsInterface)
        {
            m_container = (IConnectionPointContainer)source;
            m_eventsInterface = eventsInterface;
        }

        public void Advise(Delegate handler, object sink)
        {
            lock (m_cookies)
            {
                if (m_connectionPoint == null)
                {
                    Guid iid = m_eventsInterface.GUID;
                    m_container.FindConnectionPoint(ref iid, out m_connectionPoint);
                }
                int cookie;
                m_connectionPoint.Advise(sink, out cookie);
                m_cookies.Add(new KeyValuePair<Delegate, int>(handler, cookie));
            }
        }

        public void Unadvise(Delegate handler)
        {
            lock (m_cookies)
            {
                int index = m_cookies.FindIndex(pair => pair.Key.Equals(handler));
                if (index >= 0)
                {
                    m_connectionPoint.Unadvise(m_cookies[index].Value);
                    m_cookies.RemoveAt(index);
                }
            }
        }
    }
}
