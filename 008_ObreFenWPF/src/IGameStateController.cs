/*
 * The game state the lobby controls: stopping the running game, finishing it when the app closes,
 * finishing the session, and checking that every device has left server control.
 */
using System.Threading.Tasks;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public interface IGameStateController : IGameStateProvider
    {
        void StopGame();
        Task FinishGameExternal();
        void FinishGameSession();
        bool CheckAllDevicesStoppedAndReleased();
    }
}
