/*
 * Stand-in for NetOffice's core and for Word's COM add-in contract (Extensibility), not the real
 * library: a wrapper made with (parent, comProxy) shares the state of the object it wraps, so the
 * host program and the add-in see one Word. Only the members the add-in calls are here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NetOffice
{
    public interface ICOMObject : IDisposable
    {
        object UnderlyingObject { get; }
    }

    public class COMObject : ICOMObject
    {
        public COMObject() { }
        public COMObject(ICOMObject parentObject, object comProxy) { UnderlyingObject = comProxy; }
        public object UnderlyingObject { get; protected set; }
        public virtual void Dispose() { }
    }

    /// <summary>A 1-based list, the way Word's collections are indexed.</summary>
    public class COMList<T> : COMObject, IEnumerable<T>
    {
        protected readonly List<T> Items;
        public COMList(List<T> items) { Items = items; }
        public int Count => Items.Count;
        public T this[int index] => Items[index - 1];
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }
}

namespace NetOffice.Exceptions { public class COMException : Exception { } }
namespace NetOffice.IfaceIDs { static class NamespaceMarker { } }
namespace NetOffice.Tools { static class NamespaceMarker { } }

namespace Extensibility
{
    public enum ext_ConnectMode { ext_cm_AfterStartup = 0, ext_cm_Startup = 1, ext_cm_External = 2, ext_cm_CommandLine = 3 }
    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0, ext_dm_UserClosed = 1 }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
