/*
 * What the add-in keeps for one Word document while its pane lives: the pane, the document and its
 * custom properties, the document's checking settings and active error types, the panels built for
 * it and its navigation. SingletonGlobal.DicsTaskPane holds one under each document's unique id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Navigation;
using Belvenix.Panels;
using Belvenix.Utils;
using NetOffice.OfficeApi;
using NetOffice.WordApi;

namespace Belvenix.Classes
{
    /// <summary>The document a pane works on.</summary>
    public class DocumentInfo
    {
        public DocumentInfo(Document document) { Document = document; }
        public Document Document { get; }
    }

    /// <summary>A document's own checking settings, stored in its custom properties.</summary>
    public class FileSettings
    {
        public bool SaveErrorList { get; set; }
        public List<string> Fonts { get; set; } = new List<string>();
        public List<string> Styles { get; set; } = new List<string>();
    }
}

namespace Belvenix.Classes.ClassInit
{
    public class ClassWordProperties
    {
        public NetOffice.OfficeApi.CustomTaskPane Ctp { get; set; }
        public DocumentInfo CurDocInfo { get; set; }
        public dynamic DocProperties { get; set; }
        public FileSettings Settings { get; set; } = new FileSettings();
        /// <summary>The error types checked, each with its group: 0 for text errors, 1 for numbers and approved words.</summary>
        public List<Tuple<ErrorType, int>> ErrTypes { get; set; } = new List<Tuple<ErrorType, int>>();
        /// <summary>The document's id on the checking service; -1 until one is read or given.</summary>
        public int ActiveDocID { get; set; } = -1;
        public bool IsRunning { get; set; }
        public bool IsErrorCacheReliable { get; set; }
        // The WPF-typed members keep their values in object fields, so that the rest of the class
        // loads where WPF is absent.
        object mainNavigation, mainPanel, primaryCorrection;
        public NavigationService MainNavigation { get => (NavigationService)mainNavigation; set => mainNavigation = value; }
        public MainPanel MainPanel { get => (MainPanel)mainPanel; set => mainPanel = value; }
        public PanelPrimaryCorrection PrimaryCorrection { get => (PanelPrimaryCorrection)primaryCorrection; set => primaryCorrection = value; }
    }
}
