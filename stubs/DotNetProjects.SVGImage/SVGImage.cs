// Stand-in for DotNetProjects.SVGImage: an empty WPF control; the add-in's screens only place it.
namespace SVGImage.SVG
{
    public class SVGImage : System.Windows.Controls.Control
    {
    }
}
