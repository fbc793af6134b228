/*
 * Holds the shared static state of the Word add-in's COM class: global flags, login and error-log
 * settings, text length limits, display scaling values and a per-action counter table for the
 * ribbon. It also reads text from resources embedded in the assembly. It routes the two help
 * buttons either to the help view of a task pane looked up by its id or to a web page. A nested
 * helper converts images and icons to and from the COM IPictureDisp type used by Office. All
 * fields are static, so every instance and caller shares one copy.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NetOffice.OfficeApi;
using Belvenix.Utils;
using Belvenix.Singleton;
using Forms = System.Windows.Forms;

namespace Belvenix
{
    /// <summary>
    /// COM Addin Implementation of Belvenix
    /// </summary>
    public partial class BelvenixAddin : Extensibility.IDTExtensibility2, NetOffice.OfficeApi.IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region Fields

        public static bool FlagBelvenixOff = false;
        public static bool FlagIsOnSendLog = false;
        public static bool FlagForceUpdate = false;
        public static bool LoginWithUserPass = false;
        public static bool LogLocal = false;
        public static string LogErrorAddress = "";
        public static string LoginUser = "";
        public static string LoginPass = "";

        private static readonly string _addinOfficeRegistryKey = @"Software\Microsoft\Office\Word\AddIns\";
        private static readonly string _prodId = "BelvenixPlus.Addin";
        private static readonly string _addinFriendlyName = "Belvenix Plus";
        private static readonly string _addinDescription = "A smart spell checker add-in for Microsoft Office Word with NetOffice.";
        #endregion
        #region Registration

        public static int MaxLength = 9000;
        public static int InvolverMaxLength = 19999;
        /// <summary>
        /// Read once, when the type is first initialized, from the primary screen only; later
        /// resolution changes or other monitors are not reflected here.
        /// </summary>
        public static int screenWidth = Forms.Screen.PrimaryScreen.Bounds.Width;
        /// <summary>
        /// Both factors start at 1.0, meaning no scaling until other code sets them.
        /// </summary>
        public static double scaleRes = 1.0;
        public static double dpiFactor = 1.0;
        private static double rootFontSizeInit = 10.0d;
        #endregion
        #region Ribbon
        private static bool _flagRibbon = true;
        private static bool _flagNotification = false;
        public static List<string> AddinSpeeds = new List<string>();

        /// <summary>
        /// Each listed name starts at zero, so code that increments an entry through the indexer
        /// finds the key present; a name left out of this table would throw KeyNotFoundException
        /// when read.
        /// </summary>
        public static Dictionary<enumRibbonCountNames, int> RibbonCount = new Dictionary<enumRibbonCountNames, int> {
            { enumRibbonCountNames.runHome, 0},
            { enumRibbonCountNames.runBelvenix, 0},
            { enumRibbonCountNames.stopHome, 0},
            { enumRibbonCountNames.stopBelvenix, 0},
            { enumRibbonCountNames.pish, 0},
            { enumRibbonCountNames.emla, 0},
            { enumRibbonCountNames.nevise, 0},
            { enumRibbonCountNames.negaresh, 0},
            { enumRibbonCountNames.virayesh, 0},
            { enumRibbonCountNames.number, 0},
            { enumRibbonCountNames.farhang,0},
            { enumRibbonCountNames.ignore, 0},
            { enumRibbonCountNames.sendmsg, 0},
            { enumRibbonCountNames.feedback, 0},
            { enumRibbonCountNames.info, 0},
            { enumRibbonCountNames.help, 0},
            { enumRibbonCountNames.helpWeb, 0},
            { enumRibbonCountNames.update, 0},
            { enumRibbonCountNames.setting, 0},
            { enumRibbonCountNames.notification, 0},
            { enumRibbonCountNames.logout, 0},
            { enumRibbonCountNames.add2Ignore, 0 },
            { enumRibbonCountNames.correctAll, 0 },
            { enumRibbonCountNames.eslahAvalieClick, 0 },
            { enumRibbonCountNames.btnClickON, 0 },
            { enumRibbonCountNames.btnClickOFF, 0 },
            { enumRibbonCountNames.paneClickON, 0 },
            { enumRibbonCountNames.paneClickOFF, 0 },
        };

        /// <summary>
        /// Builds the resource name as the assembly's simple name, a dot, then fileName; for an
        /// assembly named A and file b.txt it looks up "A.b.txt". An unknown name makes the stream
        /// null, which is reported as an IOException.
        /// </summary>
        private static string ReadString(string fileName)
        {
            System.Reflection.Assembly assem = typeof(BelvenixAddin).Assembly;
            System.IO.Stream stream = assem.GetManifestResourceStream($"{assem.GetName().Name}.{fileName}");
            if (stream == null)
                throw new System.IO.IOException("Error accessing resource Stream.");
            System.IO.StreamReader textStreamReader = new System.IO.StreamReader(stream);
            if (textStreamReader == null)
                throw new System.IO.IOException("Error accessing resource File.");
            string text = textStreamReader.ReadToEnd();
            stream.Close();
            textStreamReader.Close();
            return text;
        }

        /// <summary>
        /// Hands the pane's main panel whatever content its navigation is currently showing, so the
        /// help shown is tied to that pane's view.
        /// </summary>
        void HelpBtn_Click(string uniquePanelId)
        {                        
            object o = SingletonGlobal.DicsTaskPane[uniquePanelId].MainNavigation.Content;
            SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel.ShowRibbonHelp(o);
        }

        /// <summary>
        /// No separator is inserted, so the base address setting has to end with "/" for the help
        /// path to join correctly.
        /// </summary>
        void HelpWebBtn_Click() => SingletonGlobal.OpenUrl(Properties.Settings.Default.BaseAdderess + "helpPlus/");

        public delegate void RibbonBtnChanged(Utils.ErrorType Type, bool bEnable);
        #endregion

        #region ICustomTaskPaneConsumer
        public static int taskpaneWidth = 380;
        /// <summary>
        /// Derives from AxHost only to reach its protected static picture conversion helpers; the
        /// private constructor keeps it from ever being created as a control.
        /// </summary>
        internal class PictureConverter : AxHost
        {
            private PictureConverter() : base(string.Empty)
            {
            }
            public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
            {
                return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
            }

            public static stdole.IPictureDisp IconToPictureDisp(System.Drawing.Icon icon)
            {
                // The icon is first turned into a bitmap so the image path can do the conversion.
                return ImageToPictureDisp(icon.ToBitmap());
            }

            public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp picture)
            {
                return GetPictureFromIPicture(picture);
            }

        }
        #endregion
    }
}
