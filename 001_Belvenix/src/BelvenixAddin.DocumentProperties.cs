/*
 * Reads and writes per-document settings through the DocProperties collection of the task pane
 * registered under a panel id in SingletonGlobal.DicsTaskPane. It also builds the attribute set
 * for the ribbon button. ReadProperty scans that collection by name. On a miss it asks
 * GetMsoObject for a value and a property type, adds the property and returns that value.
 * ModifyProperty replaces a property by deleting it and adding it again, with a type chosen from
 * the runtime type of the new value. SetActivateBtnState picks one of two label sets from the
 * pane's IsRunning flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Extensibility;
using System.Windows;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi;
using Belvenix.Services;
using Belvenix.Classes;
using Belvenix.Singleton;
using Newtonsoft.Json;
using System.Web;
using System.Windows.Controls;
using System.Net.NetworkInformation;

namespace Belvenix
{
    #region Genius Code
    public partial class BelvenixAddin : IDTExtensibility2, NetOffice.OfficeApi.IRibbonExtensibility, NetOffice.OfficeApi.ICustomTaskPaneConsumer
    {
        #region Helper Methods

        /// <summary>
        /// When no pane is registered for the id, or the pane has no collection, nothing is written
        /// and the result falls back to explicitDefaultValue or the per-type default. For example,
        /// a bool setting with no explicit default reads as true.
        /// </summary>
        public static dynamic ReadProperty(string propertyName, Type propType, string uniquePanelId,
            FileSettings fileSettings = null, object explicitDefaultValue = null)
        {            
            try
            {                
                if (SingletonGlobal.DicsTaskPane.ContainsKey(uniquePanelId))
                {
                    dynamic DocProperties = SingletonGlobal.DicsTaskPane[uniquePanelId].DocProperties;
                                        
                    if (DocProperties != null)
                    {
                        var countOfCurrentPanelProps = DocProperties.Count;

                        // Document property collections are indexed from 1, so the loop runs from
                        // 1 through Count inclusive. The first property whose name matches wins.
                        for (var i = 1; i <= countOfCurrentPanelProps; i++)
                        {
                            dynamic item = DocProperties[i];

                            if (item.Name == propertyName)
                            {
                                return item.Value;
                            }
                        }

                        // Only a miss reaches this point. The new property is stored unlinked with
                        // the same value that is returned, so the next read finds it in the scan
                        // above.
                        var (msoVal, propVal) = GetMsoObject(propType, propertyName, fileSettings, explicitDefaultValue);

                        DocProperties.Add(propertyName, false, msoVal, propVal);
                        return propVal;
                    }
                }

                return explicitDefaultValue ?? GetDefaultValueByType(propType);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:ReadProperty", ex);
                throw new ArgumentException("Unsupported type.");
            }
        }
        /// <summary>
        /// A non-null explicit default comes first. Otherwise a public property of fileSettings
        /// with the same name is read by reflection. Otherwise the per-type default is used. In
        /// every case the stored type comes from propType.
        /// </summary>
        private static (MsoDocProperties msoVal, dynamic propVal) GetMsoObject(Type propType, string propertyName = null, FileSettings fileSettings = null, object explicitDefaultValue = null)
        {
            if (explicitDefaultValue != null)
            {
                return (GetMsoDocPropertyType(propType), explicitDefaultValue);
            }

            if (fileSettings != null && !string.IsNullOrEmpty(propertyName))
            {
                var info = fileSettings.GetType().GetProperty(propertyName);
                if (info != null)
                {
                    return (GetMsoDocPropertyType(propType), info.GetValue(fileSettings));
                }
            }

            return (GetMsoDocPropertyType(propType), GetDefaultValueByType(propType));
        }

        /// <summary>
        /// Only bool, string and int map to distinct types. Any other Type is stored as a string
        /// property.
        /// </summary>
        private static MsoDocProperties GetMsoDocPropertyType(Type propType)
        {
            return propType == typeof(bool) ? MsoDocProperties.msoPropertyTypeBoolean :
                               propType == typeof(string) ? MsoDocProperties.msoPropertyTypeString :
                               propType == typeof(int) ? MsoDocProperties.msoPropertyTypeNumber :
                               MsoDocProperties.msoPropertyTypeString;
        }

        /// <summary>
        /// A bool gives true, a string gives an empty string, an int gives -1, and any other type
        /// gives null.
        /// </summary>
        private static object GetDefaultValueByType(Type propType)
        {
            return propType == typeof(bool) ? true :
                               propType == typeof(string) ? "" :
                               propType == typeof(int) ? -1 :
                               null;
        }

        /// <summary>
        /// The value's runtime type, not the type the property had before, decides the new property
        /// type. Deleting and then adding is what lets that type change.
        /// </summary>
        public static void ModifyProperty(string propertyName, dynamic value, string uniquePanelId)
        {
            try
            {
                dynamic DocProperties = SingletonGlobal.DicsTaskPane[uniquePanelId].DocProperties;
                // A property not yet in the document is simply added below.
                for (var i = 1; i <= DocProperties.Count; i++)
                {
                    if (DocProperties[i].Name == propertyName)
                    {
                        DocProperties[i].Delete();
                        break;
                    }
                }

                if (value is bool)
                {
                    DocProperties.Add(propertyName, false, MsoDocProperties.msoPropertyTypeBoolean, value);
                }
                else if (value is string)
                {
                    DocProperties.Add(propertyName, false, MsoDocProperties.msoPropertyTypeString, value);
                }
                else if (value is int)
                {
                    DocProperties.Add(propertyName, false, MsoDocProperties.msoPropertyTypeNumber, value);
                }
                else
                {
                    // Any other value is stored as text, as GetMsoDocPropertyType does for other types.
                    DocProperties.Add(propertyName, false, MsoDocProperties.msoPropertyTypeString, Convert.ToString((object)value, System.Globalization.CultureInfo.InvariantCulture));
                }
                _wordApplication.ActiveDocument.Saved = false;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:ModifyProperty", ex);
            }
        }

        #endregion
        #region IDTExtensibility2 Members

        public void CTPFactoryAvailable(object CTPFactoryInst)
        {
            try
            {
                // Office hands its custom task pane factory to this method, and it is kept in
                // comProxyLocal for the rest of the class.
                this.comProxyLocal = CTPFactoryInst;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// Returns ribbon attribute values keyed by label, Screentip, Supertip and image. An empty
        /// id, an unregistered id or an error while reading the pane all count as not running.
        /// </summary>
        private Dictionary<string, string> SetActivateBtnState(string uniquePanelId)
        {
            Dictionary<string, string> dicAttr = new Dictionary<string, string>();
            bool flag;

            if (!string.IsNullOrEmpty(uniquePanelId))
            {
                try
                {
                    if (SingletonGlobal.DicsTaskPane.ContainsKey(uniquePanelId))
                        flag = SingletonGlobal.DicsTaskPane[uniquePanelId].IsRunning;
                    else
                        flag = false;
                }
                catch
                {
                    flag = false;
                }
            }
            else
                flag = false;

            // A running pane gets the stop wording and any other pane gets the run wording. Both
            // share one image, so only the text changes.
            if (flag)
            {
                dicAttr.Add("label", "توقف");
                dicAttr.Add("Screentip", "توقف پاک\u200Cنویس");
                dicAttr.Add("Supertip", "جهت توقف سند، بر روی این دکمه کلیک کنید.");
                dicAttr.Add("image", "Belvenix.png");
            }
            else
            {
                dicAttr.Add("label", "اجرا");
                dicAttr.Add("Screentip", "اجرای پاک\u200Cنویس");
                dicAttr.Add("Supertip", "جهت بررسی سند، بر روی این دکمه کلیک کنید.");
                dicAttr.Add("image", "Belvenix.png");
            }

            return dicAttr;
        }
    }
    #endregion
}
