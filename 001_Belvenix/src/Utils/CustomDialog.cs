/*
 * Shows a WPF window owned by the active Word window and lets the caller await its closing. The
 * owner stays disabled while the window is open and is re-enabled when it closes, and the result
 * comes from the window's Tag.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using NetOffice.WordApi;
using Belvenix.Models;
using Belvenix.Services;

namespace Belvenix.Utils
{
    class CustomDialog
    {

        public async Task<bool?> ShowCustomDialog(NetOffice.WordApi.Window ocActiveWin, System.Windows.Window dlg, PresentationSource source, System.Windows.Point screenPos, double mainWindowWidth, double mainWindowHeight)
        {
            try
            {
                System.Windows.Interop.WindowInteropHelper ModalDlgHwnd = new System.Windows.Interop.WindowInteropHelper(dlg);
                IntPtr hHwnd = ProjectUtils.GetActiveWindowHwnd(ocActiveWin);
                ModalDlgHwnd.Owner = hHwnd;
                // Converts the device-pixel point to WPF units with the DPI scale, so at 150% (M11
                // = 1.5) an X of 900 becomes 600. Width is set to mainWindowWidth, so the
                // centering term is 0 and the top-left corner lands on that point.
                if (ocActiveWin != null && source != null)
                {
                    double dpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                    double dpiScaleY = source.CompositionTarget.TransformToDevice.M22;
                    double physicalX = screenPos.X / dpiScaleX;
                    double physicalY = screenPos.Y / dpiScaleY;
                    dlg.Width = mainWindowWidth;
                    dlg.Height = mainWindowHeight;
                    dlg.Left = physicalX + (mainWindowWidth - dlg.Width) / 2;
                    dlg.Top = physicalY + (mainWindowHeight - dlg.Height) / 2;
                }
                // Show is modeless, so disabling the owner through user32 is what blocks input to
                // Word until the Closed handler re-enables it.
                EnableWindow(hHwnd, false);
                var tcs = new TaskCompletionSource<bool?>();
                dlg.Closed += (sender, args) =>
                {
                    EnableWindow(hHwnd, true);
                    // Tag must hold a bool to give true or false; any other Tag, or none, yields
                    // null.
                    tcs.TrySetResult(dlg.Tag as bool?);
                };
                dlg.Show();
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                // Any exception is logged and returned to the caller as false.
                ServiceAddInReporter.Instance.makeLog("CustomDialog:ShowCustomDialog", ex);
                return false;
            }
        }
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
    }
}
