/*
 * Sends a document's pane to a page. The main panel and the primary-correction page are kept per
 * document once built, so their state survives navigation; other pages are built anew each time.
 */
using System.Windows.Controls;
using Belvenix.Singleton;
using Belvenix.Panels;
using Belvenix.Utils;

namespace Belvenix
{
    public static class Router
    {
        public static void NavigateTo(PanelType panel, string uniquePanelId)
        {
            var pane = SingletonGlobal.DicsTaskPane[uniquePanelId];
            Page page;
            switch (panel)
            {
                case PanelType.MainPanel:
                case PanelType.PanelProfile:
                    page = pane.MainPanel ?? new MainPanel(uniquePanelId);
                    break;
                case PanelType.PrimaryCorrection:
                    page = pane.PrimaryCorrection ?? new PanelPrimaryCorrection(uniquePanelId);
                    break;
                case PanelType.AboutUs: page = new PanelAboutUs(uniquePanelId); break;
                case PanelType.Update: page = new PanelUpdate(uniquePanelId); break;
                case PanelType.FeedBack:
                case PanelType.SendMsg: page = new PanelSendMsg(uniquePanelId); break;
                case PanelType.Ignores: page = new PanelIgnore(uniquePanelId); break;
                case PanelType.Notification: page = new PanelNotification(uniquePanelId); break;
                case PanelType.Setting: page = new PanelSetting(uniquePanelId); break;
                case PanelType.None: return;
                default: page = new PanelLogin(uniquePanelId); break;
            }
            pane.MainNavigation?.Navigate(page);
        }
    }
}
