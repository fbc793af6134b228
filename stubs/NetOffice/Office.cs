/*
 * Stand-in for NetOffice.OfficeApi (Office's ribbon, task panes and document properties), not the
 * real library: the host program plays Office's part through these in-memory objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2, msoCTPDockPositionBottom = 3, msoCTPDockPositionFloating = 4 }
}

namespace NetOffice.OfficeApi.Tools { static class NamespaceMarker { } }
namespace NetOffice.OfficeApi.Tools.Utils { static class NamespaceMarker { } }

namespace NetOffice.OfficeApi
{
    public interface IRibbonExtensibility { string GetCustomUI(string RibbonID); }
    public interface ICustomTaskPaneConsumer { void CTPFactoryAvailable(object CTPFactoryInst); }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
        void ActivateTab(string ControlID);
    }

    public delegate void CustomTaskPane_VisibleStateChangeEventHandler(_CustomTaskPane CustomTaskPaneInst);

    public class _CustomTaskPane : COMObject
    {
        public string Title { get; set; }
        public object ContentControl { get; set; }
        public object Window { get; set; }
        public int Width { get; set; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public bool Deleted { get; private set; }
        bool visible;
        public bool Visible
        {
            get => visible;
            set { if (visible == value) return; visible = value; (this as CustomTaskPane)?.RaiseVisibleStateChange(); }
        }
        public void Delete() => Deleted = true;
    }

    public class CustomTaskPane : _CustomTaskPane
    {
        public event CustomTaskPane_VisibleStateChangeEventHandler VisibleStateChangeEvent;
        internal void RaiseVisibleStateChange() => VisibleStateChangeEvent?.Invoke(this);
    }

    /// <summary>
    /// Office's task pane factory: the control named by its ProgId (or its full type name) is
    /// created from the loaded assemblies, as COM would.
    /// </summary>
    public class ICTPFactory : COMObject
    {
        readonly object window;
        public ICTPFactory(COMObject parentObject, object comProxy) : base(parentObject, comProxy)
        {
            // The window is taken only from a Document parent, so the null parent the host program
            // passes leaves the pane's Window null, where Office puts the pane in the active
            // window.
            window = (parentObject as WordApi.Document)?.ActiveWindow;
        }

        public _CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle)
        {
            // Looks the control up among loaded assemblies by full type name, GUID or ProgId
            // attribute, where Office asks COM's registration; an unknown name throws
            // ArgumentException here.
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(t => t.FullName == CTPAxID || t.GUID.ToString() == CTPAxID ||
                    t.GetCustomAttributes(typeof(System.Runtime.InteropServices.ProgIdAttribute), false)
                     .Cast<System.Runtime.InteropServices.ProgIdAttribute>().Any(p => p.Value == CTPAxID));
            if (type == null) throw new ArgumentException("No control is registered as " + CTPAxID);
            return new CustomTaskPane { Title = CTPTitle, ContentControl = Activator.CreateInstance(type), Window = window };
        }
    }

    public class DocumentProperty : COMObject
    {
        readonly List<DocumentProperty> owner;
        internal DocumentProperty(List<DocumentProperty> owner) { this.owner = owner; }
        public string Name { get; set; }
        public bool LinkToContent { get; set; }
        public MsoDocProperties Type { get; set; }
        public object Value { get; set; }
        public void Delete() => owner.Remove(this);
    }

    /// <summary>A document's custom properties: indexed from 1, or by name.</summary>
    public class DocumentProperties : COMList<DocumentProperty>
    {
        public DocumentProperties() : base(new List<DocumentProperty>()) { }
        /// <summary>
        /// A missing name throws ArgumentException here, where Office raises a COM error.
        /// </summary>
        public DocumentProperty this[string name] =>
            Items.FirstOrDefault(p => p.Name == name) ?? throw new ArgumentException("No property named " + name);

        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value, object LinkSource = null)
        {
            if (Items.Any(p => p.Name == Name)) throw new ArgumentException("A property named " + Name + " exists");
            var property = new DocumentProperty(Items) { Name = Name, LinkToContent = LinkToContent, Type = (MsoDocProperties)Type, Value = Value };
            Items.Add(property);
            return property;
        }
    }

    public class CommandBar : COMObject { }
    public class CommandBars : COMObject
    {
        /// <summary>
        /// Any name gives a new empty CommandBar, where Office fails on a name it does not know.
        /// </summary>
        public CommandBar this[string name] => new CommandBar();
    }
    public class Button : COMObject { }
}
