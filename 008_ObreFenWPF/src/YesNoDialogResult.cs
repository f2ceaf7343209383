/*
 * Only two answers exist, and Yes is 0, so an unassigned result reads as Yes.
 */
namespace ObreFen.WPF
{
    public enum YesNoDialogResult
    {
        Yes,
        No
    }
}
