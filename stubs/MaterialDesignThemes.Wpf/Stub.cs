// Stand-in for MaterialDesignThemes/MaterialDesignColors: only the types the add-in names.
namespace MaterialDesignThemes.Wpf
{
    public class Card : System.Windows.Controls.ContentControl { }
    public class PackIcon : System.Windows.Controls.Control { }
}
namespace MaterialDesignColors
{
    public class ColorPair { }
}
