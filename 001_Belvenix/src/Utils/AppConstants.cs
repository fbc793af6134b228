/*
 * Shared enumerations and string keys for the add-in: help dialogs, panel kinds, error categories
 * with display text, pane states, highlight styles, log message kinds and ribbon counter names,
 * plus names for stored data and document keys.
 */
using System;

namespace Belvenix.Utils
{
    public enum ShowHelpDlg { PrimaryCorrection, Ignore, Setting, ErrorDetection, Ribbon, None }
    public enum PanelType { None, MainPanel, Login, AboutUs, Update, FeedBack, SendMsg, Ignores, Notification, PrimaryCorrection, Setting, PanelProfile, PanelWhyAccount }
    /// <summary>
    /// Each member's Description attribute carries its display label; integer values follow
    /// declaration order from 0, so reordering changes them.
    /// </summary>
    public enum ErrorType { [System.ComponentModel.Description("املایی")] Emlayi, [System.ComponentModel.Description("نویسه‌ای")] Nevise, [System.ComponentModel.Description("نشانه‌گذاری")] Neshane, [System.ComponentModel.Description("ویرایشی")] Edit, [System.ComponentModel.Description("اعداد")] NUM, [System.ComponentModel.Description("مصوب")] MSVB }
    public enum PaneState { Clean, Connecting, ProcessingStart, ProcessingEnd, ReplaceAllStart, ReplaceAllEnd, ShowErrors, ShowDismissed, HideDismissed }
    public enum CorrectionType { Underline, Highlight }
    
    /// <summary>
    /// The Description strings, not the member names, give each log kind's text name.
    /// </summary>
    public enum LogMessageType { [System.ComponentModel.Description("usersSuggestionSelection")] UsersSuggestion, [System.ComponentModel.Description("version")] Version, [System.ComponentModel.Description("sysinfo")] SysInfo, [System.ComponentModel.Description("debuginfo")] DebugInfo, [System.ComponentModel.Description("addinSpeed")] AddinSpeed, [System.ComponentModel.Description("CountNames")] CountNames}

    /// <summary>
    /// Normal is pinned to 0, so Msvb is 1 and Warning is 2.
    /// </summary>
    public enum NHilightType { Normal = 0, Msvb, Warning};

    /// <summary>
    /// Member order fixes each counter's integer value.
    /// </summary>
    public enum enumRibbonCountNames { runHome, runBelvenix, stopHome, stopBelvenix, pish, emla, nevise, negaresh, virayesh, number, farhang, ignore, sendmsg, feedback, info, help, helpWeb, update, notification, setting,logout,add2Ignore,correctAll,reProcess,eslahAvalieClick,btnClickON,btnClickOFF,paneClickON,paneClickOFF}

    public static class AppConstants
    {
        /// <summary>
        /// NS_ values name saved data: containers for dismissed items and errors, the element
        /// inside them and the saved-date entry.
        /// </summary>
        public const string NS_Dismissed = "BelvenixPlus_Dismissed";
        public const string NS_Errors = "BelvenixPlus_Errors";
        public const string NS_Element = "Data";
        public const string NS_SavedDate = "SavedDate";

        /// <summary>
        /// CP_ values are key names; renaming any string would stop it from matching values saved
        /// under the old key.
        /// </summary>
        public const string CP_DismissCheckBox = "chekBoxShowDismiss";
        public const string CP_DocumentID = "BelvenixDocID";
        public const string CP_ListStyle = "ListStyle";
        public const string CP_ListFont = "ListFont";
        public const string CP_SaveErrors = "SaveErrorList";

    }
}

namespace Belvenix.Utils
{
    public static class AddinStrings
    {
        public const string STR_MSG_BOX_CAPTION = "پاک‌نویس";
    }
}
