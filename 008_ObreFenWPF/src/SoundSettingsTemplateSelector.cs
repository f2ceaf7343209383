/*
 * Picks GroupDataTemplate for sound group edit view models and DefaultDataTemplate for every other
 * item, null included.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    class SoundSettingsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultDataTemplate { get; set; }
        public DataTemplate GroupDataTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is EnvironmentSoundGroupEditViewModel))
                return DefaultDataTemplate;
            else
                return GroupDataTemplate;
        }
    }
}
