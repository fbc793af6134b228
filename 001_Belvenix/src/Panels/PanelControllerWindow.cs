/*
 * The control Office puts in a document's task pane (created by its ProgId): it hosts the WPF
 * PanelController and hands the pane's id, first page and navigation to it.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Navigation;
using Belvenix.Utils;

namespace Belvenix.Panels
{
    [ComVisible(true), ProgId("Belvenix.PanelControllerWindow")]
    public class PanelControllerWindow : UserControl
    {
        readonly PanelController controller = new PanelController();

        public PanelControllerWindow()
        {
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = controller });
        }

        public string UniquePanelId { get; private set; }

        public void SetDocInfo(string uniquePanelId)
        {
            UniquePanelId = uniquePanelId;
            controller.SetDocInfo(uniquePanelId);
        }

        public void SetNavigationSource(PanelType navigationSource) => controller.SetNavigationSource(navigationSource);

        public NavigationService SetNavigationService() => controller.SetNavigationService();
    }
}
