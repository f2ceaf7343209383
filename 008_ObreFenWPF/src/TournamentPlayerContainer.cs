/*
 * Pairs a player with a Number, which stays 0 until set because the constructor assigns only
 * Player.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class TournamentPlayerContainer
    {
        public TournamentPlayerContainer(IPlayerDataContract player)
        {
            Player = player;
        }

        public IPlayerDataContract Player { get; set; }

        public int Number { get; set; }


    }
}
