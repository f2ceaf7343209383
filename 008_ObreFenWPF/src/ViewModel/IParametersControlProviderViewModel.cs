/*
 * Implementers return all their control groups together as one array from a single call.
 */
namespace ObreFen.WPF.ViewModel
{
    public interface IParametersControlProviderViewModel
    {
        ParametersControlsGroupViewModel[] GetControlsRange();
    }
}
