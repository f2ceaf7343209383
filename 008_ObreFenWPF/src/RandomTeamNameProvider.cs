/*
 * Hands out team names for the lobby's teams, each name once until the list is used up, in a
 * random order.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class RandomTeamNameProvider
    {
        private readonly Queue<string> _names = new Queue<string>();

        public static RandomTeamNameProvider Instance { get; } = new RandomTeamNameProvider();

        public string GetTeamName()
        {
            lock (_names)
            {
                if (_names.Count == 0)
                {
                    foreach (var name in RandomProvider.Teams.OrderBy(x => RandomProvider.GetInt()))
                    {
                        _names.Enqueue(name);
                    }
                }
                return _names.Dequeue();
            }
        }
    }
}
