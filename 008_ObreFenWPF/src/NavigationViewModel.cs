/*
 * Base of every screen's view model. NavigationController calls Navigated when the screen is
 * shown and NavigatedFrom when it is left; PreNavigateBack lets a screen confirm or veto a back
 * move (the default allows it), and CanNavigateBack (null: no opinion) gates the Back button.
 */
using System;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public abstract class NavigationViewModel : LocalizedBaseViewModel
    {
        protected NavigationController _navigationController;

        protected NavigationViewModel(NavigationController navigationController)
        {
            _navigationController = navigationController;
        }

        public bool? CanNavigateBack { get; protected set; }

        public abstract void Navigated(INavigationArguments navigationArguments);

        public abstract void NavigatedFrom();

        public virtual void PreNavigateBack(Action<bool> callback)
        {
            callback(true);
        }
    }
}
