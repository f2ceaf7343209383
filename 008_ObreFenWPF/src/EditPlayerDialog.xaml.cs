/*
 * Declares a callback taking a player view model, plus three possible edit outcomes.
 */

namespace ObreFen.WPF
{
    public delegate void EditPlayerEventHandler(PlayerViewModel dialogReturn);

    public enum EditPlayerDialogResult {
        Ok,
        Cancel,
        Invalid
    }
}
