/*
 * Offers a list of player roles to choose from, along with a player image, and preselects the
 * default role.
 */
using ObreFen.Common;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class PlayerRoleSelectViewModel : BaseModalViewModel
    {
        private IList<IPlayerRoleDataContract> _roles;
        private IPlayerRoleDataContract _selectedRole;
        private string _playerImagePath;

        public IList<IPlayerRoleDataContract> Roles
        {
            get => _roles;
            private set => this.SetField(ref _roles, value);
        }

        public IPlayerRoleDataContract SelectedRole
        {
            get => _selectedRole;
            set => this.SetField(ref _selectedRole, value);
        }

        public string PlayerImagePath
        {
            get => _playerImagePath;
            set => this.SetField(ref _playerImagePath, value);
        }

        public PlayerRoleSelectViewModel(IEnumerable<IPlayerRoleDataContract> roles, string playerImagePath)
        {
            // Materialized into a list; the private setter means only this constructor replaces
            // it.
            Roles = roles.ToList();
            // Picks the first role whose Code equals the enum name of PlayerRoleType.Default; with
            // no match, SelectedRole is null.
            SelectedRole = roles.FirstOrDefault(x => x.Code == PlayerRoleType.Default.ToString());
            PlayerImagePath = playerImagePath;
        }
    }
}
