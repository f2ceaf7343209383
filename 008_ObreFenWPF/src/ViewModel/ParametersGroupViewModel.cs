/*
 * Groups parameter view models under an optional label and a device type. Parameters are appended
 * in order through AddParameter. HasLabel is false when the label is null, empty or only
 * whitespace.
 */
using ObreFen.Common;
using System.Collections.Generic;

namespace ObreFen.WPF.ViewModel
{
    public class ParametersGroupViewModel
    {
        public ParametersGroupViewModel(string label, DeviceType deviceType)
        {
            this.Label = label;
            this.DeviceType = deviceType;
            this.Parameters = new List<IParameterViewModelBase>();
        }

        public bool HasLabel { get => !string.IsNullOrWhiteSpace(this.Label); }

        public string Label { get; }

        public DeviceType DeviceType { get; }

        public IList<IParameterViewModelBase> Parameters { get; }

        public void AddParameter(IParameterViewModelBase parameter)
        {
            this.Parameters.Add(parameter);
        }
    }
}
