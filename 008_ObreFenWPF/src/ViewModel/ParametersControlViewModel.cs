/*
 * Pairs a parameter identity with the WPF element that edits it and the view model behind that
 * element. All three are set once in the constructor and have no setters.
 */
using System.Windows;
using ObreFen.Common;
using static ObreFen.Common.ParametersIdentity;
using ObreFen.WPF.Common;

namespace ObreFen.WPF.ViewModel
{
    public class ParametersControlViewModel : BaseViewModel
    {
        public ParametersControlViewModel(Parameters identity, FrameworkElement control, IParameterViewModelBase viewModel)
        {
            Control = control;
            Identity = identity;
            Model = viewModel;
        }

        public FrameworkElement Control { get; }

        public Parameters Identity { get; }

        public IParameterViewModelBase Model { get; }
    }
}
