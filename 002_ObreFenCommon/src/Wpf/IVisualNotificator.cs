/*
 * What the app shows the user while it works: the dimming overlay, OK messages (waited for or
 * not) and yes/no questions. The WPF app's ModalController implements it; SilentVisualNotificator
 * shows nothing.
 */
namespace ObreFen.Common
{
    public interface IVisualNotificator
    {
        void ShowModalOverlay();
        void HideModalOverlay();
        void ShowOkMessage(string title, string message, bool copyable = false);
        void HideOkMessage();
        IResult ShowOkMessageSync(string title, string message, bool copyable = false);
        YesNoDialogResult ShowYesNoMessage(YesNoDialogModel message);
    }
}
