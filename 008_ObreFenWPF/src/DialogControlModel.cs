/*
 * Pairs a dialog control with its view model and the handler subscribed to that view model's
 * OnClose, so the handler can later be detached.
 */
using System;
using System.Windows.Controls;

namespace ObreFen.WPF
{
	public class DialogControlModel : IEquatable<DialogControlModel>
	{
		public DialogControlModel(UserControl control, BaseModalViewModel viewModel, Action<bool> onCloseDelegate)
		{
			Control = control;
            ViewModel = viewModel;
            OnCloseDelegate = onCloseDelegate;
		}

        public UserControl Control { get; private set; }

        public BaseModalViewModel ViewModel { get; private set; }

        public Action<bool> OnCloseDelegate { get; private set; }

        public bool Equals(DialogControlModel other)
        {
            // Equality looks only at the view model's runtime type, so two dialogs of the same
            // kind count as equal whatever their controls.
            return ViewModel.GetType() == other.ViewModel.GetType();
        }

        public void UnSubscribe()
        {
            ViewModel.OnClose -= OnCloseDelegate;
        }
    }
}
