/*
 * Connects a target parameter to source parameters: each ValueChanged from any source calls the
 * handler with the changed contract, the target and all sources.
 */
using ObreFen.Common;


namespace ObreFen.WPF
{
    public class ParameterValueDependency
    {
        private readonly DependencyHandler _handler;

        private readonly IParameterViewModelBase _target;
        private IParameterViewModelBase[] _input;

        /// <summary>
        /// Set while the handler runs, so that value changes it causes on the sources do not call
        /// the handler again recursively.
        /// </summary>
        private bool _handlingInProgress;

        public ParameterValueDependency(IParameterViewModelBase target, DependencyHandler handler,
                                        params IParameterViewModelBase[] sources)
        {
            _handler = handler;
            _target = target;
            _input = sources;
            FillModel(sources);
        }

        private void FillModel(params IParameterViewModelBase[] input)
        {
            foreach (var param in input)
            {
                param.ValueChanged += OnSourceParameterValueChanged;
            }
        }

        private void OnSourceParameterValueChanged(IParameterContractBase obj)
        {
            if (_handlingInProgress)
            {
                return;
            }
            _handlingInProgress = true;
            _handler(obj, _target, _input);
            _handlingInProgress = false;
        }
    }
}
