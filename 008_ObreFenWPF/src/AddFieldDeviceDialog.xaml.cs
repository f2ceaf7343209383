/*
 * Declares the callback type that hands back a field device view model.
 */
using ObreFen.WPF.ViewModelLayer;

namespace ObreFen.WPF
{
	public delegate void AddFieldDeviceEventHandler(FieldDeviceViewModel dialogReturn);
}
