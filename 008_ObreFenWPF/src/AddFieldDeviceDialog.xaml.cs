/*
 * Declares the callback type that hands back a field device view model.
 */

namespace ObreFen.WPF
{
	public delegate void AddFieldDeviceEventHandler(FieldDeviceViewModel dialogReturn);
}
