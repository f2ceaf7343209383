/*
 * Adds nothing to the base; the overlay closes through the inherited commands.
 */
namespace ObreFen.WPF
{
	public class ModalOverlayViewModel : BaseModalViewModel
	{
		public ModalOverlayViewModel()
		{
		}
	}
}
