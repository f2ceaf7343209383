/*
 * Sets the maximum bullet count to 999 on every player role and the teams count to 4 on every
 * scenario.
 */
using System;
using System.Linq;
using static ObreFen.Common.ParametersIdentity;
using ObreFen.Data.Database.Enities;
using LiteDB;

namespace ObreFen.Data.Migrations {
    [MigrationVersion(5)]
    public class UserVersion_5 : MigrationBase {
        protected override void ApplyInner() {
            var roles = PlayerRoleData.GetList();
            foreach (var role in roles) {
                // ToDictionary throws if two parameters share a code. The indexer below throws if
                // the role lacks this parameter. Either one stops the migration partway.
                var hash = role.Parameters.ToDictionary(k => (Parameters) k.Code);
                hash[Parameters.MaximumBulletsCount].Value = BitConverter.GetBytes((ushort)999);
                PlayerRoleParameterData.Update(hash[Parameters.MaximumBulletsCount]);
            }
            var scenarios = ScenarioData.GetList();
            foreach (var scenario in scenarios) {
                var hash = scenario.Parameters.ToDictionary(k => (Parameters) k.Code);
                // The teams count is stored as a 4-byte int, while the bullet count above is a
                // 2-byte ushort.
                hash[Parameters.TeamsCount].Value = BitConverter.GetBytes(4);
                ScenarioParameterData.Update(hash[Parameters.TeamsCount]);
            }
        }
    }
}
