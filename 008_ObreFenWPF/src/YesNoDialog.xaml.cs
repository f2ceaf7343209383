/*
 * Declares the callback type that receives a single yes/no dialog result.
 */
using ObreFen.Common;

namespace ObreFen.WPF {
    public delegate void YesNoDialogResultEventHandler(YesNoDialogResult dialogReturn);
}
