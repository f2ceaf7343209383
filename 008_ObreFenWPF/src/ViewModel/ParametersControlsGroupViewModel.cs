/*
 * Collects setting controls under one label, kept in the order they were added. Callers add
 * controls one at a time and read them back as an array.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF.ViewModel
{
    public class ParametersControlsGroupViewModel
    {
        public ParametersControlsGroupViewModel(string label)
        {            
            Label = label;
        }

        public string Label { get;}

        public ParametersControlViewModel[] Controls
        {
            // ToArray builds a new copy on every read, so changing the returned array never
            // changes the group.
            get { return _controls.ToArray(); }
        }

        private List<ParametersControlViewModel> _controls = new List<ParametersControlViewModel>();

        public void AddControl(ParametersControlViewModel control)
        {
            _controls.Add(control);
        }
    }
}
