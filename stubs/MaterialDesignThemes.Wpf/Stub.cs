// Stand-in for MaterialDesignThemes/MaterialDesignColors: only the members the add-in calls.
namespace MaterialDesignThemes.Wpf
{
}
