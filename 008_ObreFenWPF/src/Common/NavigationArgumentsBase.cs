/*
 * Base argument object passed when navigating between screens. It carries the target view and
 * whether the move is a back navigation. Empty() returns an instance with neither set.
 */
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    public class NavigationArgumentsBase : INavigationArguments
    {
        public NavigationArgumentsBase()
        {
        }

        public NavigationArgumentsBase(NavigationModel view)
        {
            View = view;
        }

        public static INavigationArguments Empty()
        {
            return new NavigationArgumentsBase();
        }

        #region INavigationArguments

        public NavigationModel View { get; set; }
        public bool            IsBackNavigation { get; set; }

        #endregion
    }
}
