/*
 * The modal layer over the main window: a stack of dialog controls, each with its view model as
 * DataContext, which ModalBaseControl shows on top of each other. A dialog leaves the stack when
 * its view model closes or when HideControlsOfType removes its type. ShowDialog blocks until the
 * dialog leaves: on the UI thread it runs a nested dispatcher frame, elsewhere it waits.
 * Controls are created and the stack is changed on the UI thread, whatever thread calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObreFen.WPF
{
    public class ModalBaseViewModel : BaseViewModel
    {
        private readonly Dictionary<DialogControlModel, Action> _closedActions = new Dictionary<DialogControlModel, Action>(ReferenceEqualityComparer.Instance);

        public WpfObservableRangeCollection<DialogControlModel> Controls { get; } = new WpfObservableRangeCollection<DialogControlModel>(true);

        public bool HasAnyControls => Controls.Count > 0;

        private static Dispatcher UIDispatcher => Application.Current.Dispatcher;

        public void Show<TControl>(BaseModalViewModel viewModel) where TControl : UserControl, new()
        {
            Show<TControl>(viewModel, null);
        }

        private void Show<TControl>(BaseModalViewModel viewModel, Action closed) where TControl : UserControl, new()
        {
            UIDispatcher.Invoke(() =>
            {
                DialogControlModel model = null;
                model = new DialogControlModel(new TControl { DataContext = viewModel }, viewModel, result => Remove(model));
                _closedActions[model] = closed;
                viewModel.OnClose += model.OnCloseDelegate;
                Controls.Add(model);
                OnPropertyChanged(nameof(HasAnyControls));
            });
        }

        public TResult ShowDialog<TResult, TControl>(BaseModalViewModel viewModel, Func<TResult> getResult) where TControl : UserControl, new()
        {
            if (UIDispatcher.CheckAccess())
            {
                var frame = new DispatcherFrame();
                Show<TControl>(viewModel, () => frame.Continue = false);
                Dispatcher.PushFrame(frame);
            }
            else
            {
                using (var closed = new ManualResetEventSlim())
                {
                    Show<TControl>(viewModel, closed.Set);
                    closed.Wait();
                }
            }
            return getResult();
        }

        public void HideControlsOfType<TControl>()
        {
            UIDispatcher.Invoke(() =>
            {
                foreach (var model in Controls.Where(c => c.Control is TControl).ToList())
                {
                    Remove(model);
                }
            });
        }

        /// <summary>
        /// Hands a key press to the topmost dialog.
        /// </summary>
        public void KeyPressed(Key key)
        {
            Controls.LastOrDefault()?.ViewModel.KeyPressed(key);
        }

        private void Remove(DialogControlModel model)
        {
            UIDispatcher.Invoke(() =>
            {
                model.UnSubscribe();
                var index = Controls.ToList().FindIndex(c => ReferenceEquals(c, model));
                if (index >= 0)
                {
                    Controls.RemoveAt(index);
                }
                OnPropertyChanged(nameof(HasAnyControls));
                if (_closedActions.Remove(model, out var closed))
                {
                    closed?.Invoke();
                }
            });
        }
    }
}
