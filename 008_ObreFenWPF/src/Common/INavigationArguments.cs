/*
 * What every screen receives when it is navigated to: its registry entry and whether the move
 * was a back navigation. NavigationController fills both before calling Navigated.
 */
namespace ObreFen.WPF.Common
{
    public interface INavigationArguments
    {
        NavigationModel View { get; set; }
        bool IsBackNavigation { get; set; }
    }
}
