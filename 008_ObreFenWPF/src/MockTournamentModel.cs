/*
 * Holds one tournament as an id and a name for the mock data, shown as text by ToString.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
   public class MockTournamentModel : ITournamentDataContract
   {
        public MockTournamentModel(int id, string name)
        {
            Id = id;
            TournamentName = name;
        }

        public int Id { get; set; }
        public string TournamentName { get; set; }

        public override string ToString()
        {
            // Shows as "id. name", e.g. "1. Open Renvilix Cup 2010".
            return $"{Id}. {TournamentName}";
        }
    }
}
