/*
 * WPF template selectors for parameter editing. One picks an input template for each parameter
 * view model from its editor type. The other picks a labeled or plain template for a parameter
 * group. Both return null when there is no item, and the item selector also returns null for an
 * unhandled editor type.
 */
using ObreFen.Common;
using ObreFen.WPF.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public class ParametersItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextInputTemplate { get; set; }

        public DataTemplate ComboInputTemplate { get; set; }

        public DataTemplate MultiComboInputTemplate { get; set; }

        public DataTemplate CompoundInputTemplate { get; set; }

        public DataTemplate LevelsInputTemplate { get; set; }

        public DataTemplate TeamMaskInputTemplate { get; set; }

        public override DataTemplate SelectTemplate(
            object item,
            DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            // The cast throws InvalidCastException for items that are not IParameterViewModelBase,
            // and compound parameters take priority over the editor type.
            IParameterViewModelBase parameterViewModel = (IParameterViewModelBase)item;
            if (parameterViewModel.IsCompound())
            {
                return CompoundInputTemplate;
            }

            switch (parameterViewModel.UIDescr.EditorParameters.EditorType)
            {
                case EditorType.TextBox:
                    return TextInputTemplate;
                case EditorType.ComboBox:
                    return ComboInputTemplate;
                case EditorType.FlagsComboBox:
                    // The team mask parameter gets its own flags editor, while other flags
                    // parameters get the generic multi-select template.
                    if (parameterViewModel.ParameterIdentification == ParameterIdentification.TeamMask) {
                        return TeamMaskInputTemplate;
                    }
                    return MultiComboInputTemplate;
                case EditorType.LevelsControl:
                    return LevelsInputTemplate;
            }
            return null;
        }
    }

    public class ParametersGroupTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LabeledTemplate { get; set; }

        public DataTemplate CommonTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            // Items must be ParametersGroupViewModel, since the cast throws otherwise.
            if (((ParametersGroupViewModel)item).HasLabel)
            {
                return this.LabeledTemplate;
            }

            return this.CommonTemplate;
        }
    }
}
