/*
 * What every parameter value converter is, whatever its two types: editor parameters hold their
 * converter under this name and the parameter view models cast it to IParameterValueConverter<T, V>.
 */
namespace ObreFen.WPF
{
    public interface IParameterValueConverter
    {
    }
}
