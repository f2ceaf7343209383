/*
 * Yes is 0, so an unassigned result reads as Yes; Undefined is a dialog closed without an answer.
 */
namespace ObreFen.Common
{
    public enum YesNoDialogResult
    {
        Yes,
        No,
        Undefined
    }
}
