/*
 * Holds one team as an id and a name; ToString gives text such as "2. Noob Power".
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
   public class MockTeamModel : ITeamDataContract
   {
        public MockTeamModel(int id, string name)
        {
            Id = id;
            TeamName = name;
        }

        public int Id { get; set; }
        public string TeamName { get; set; }

        public override string ToString()
        {
            return $"{Id}. {TeamName}";
        }
    }
}
