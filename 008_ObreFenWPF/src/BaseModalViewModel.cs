/*
 * Base for dialog view models: five commands funnel into Close, which records the result, lets the
 * subclass react, then notifies the host through OnClose.
 */
using System;
using System.Windows.Input;

namespace ObreFen.WPF
{
	public class BaseModalViewModel : BaseViewModel
	{
		public event Action<bool> OnClose;

		public RelayCommand OkCommand { get; set; }
		public RelayCommand CancelCommand { get; set; }
		public RelayCommand YesCommand { get; set; }
		public RelayCommand NoCommand { get; set; }
		public RelayCommand CloseCommand { get; set; }

		public bool DialogResult { get; protected set; }

		public BaseModalViewModel()
		{
			OkCommand = new RelayCommand(o => Close(o, true));
			CancelCommand = new RelayCommand(o => Close(o, false));
			YesCommand = new RelayCommand(o => Close(o, true));
			NoCommand = new RelayCommand(o => Close(o, false));
			CloseCommand = new RelayCommand(o => Close(o, false));
		}

		/// <summary>
		/// DialogResult is set before BeforeClose, so a subclass can read it and, because the
		/// setter is protected, change the value OnClose receives.
		/// </summary>
		protected virtual void Close(object commandParameter, bool dialogResult)
		{
			DialogResult = dialogResult;
			BeforeClose(commandParameter);
			OnClose?.Invoke(DialogResult);
		}

		protected virtual void BeforeClose(object commandParameter) { }

		public virtual void KeyPressed(Key pressed) { }
	}
}
