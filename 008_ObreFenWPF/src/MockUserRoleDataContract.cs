/*
 * Provides mock user roles named Test Role #n, numbered by a static counter that both the name and
 * the id read before it advances.
 */
namespace ObreFen.WPF
{
    using System.Collections.Generic;

    using ObreFen.Common;
    using ObreFen.Common.Extensions;

    public class MockUserRoleDataContract : IUserRoleDataContract
    {
        public MockUserRoleDataContract(string roleName, int id)
        {
            RoleName = roleName;
            Id = id;
        }

        private static int _counter = 1;
        private static List<IUserRoleDataContract> _currentRoles;
        /// <summary>
        /// Built on first read with three roles. If no role was created earlier these are Test Role
        /// #1 to #3 with ids 1 to 3, and later CreateRandom calls continue from 4. The same list
        /// instance is returned each time, so changes to it are seen by all callers.
        /// </summary>
        public static List<IUserRoleDataContract> CurrentRoles
        {
            get
            {
                if (_currentRoles == null)
                {
                    _currentRoles = new List<IUserRoleDataContract>();
                    _currentRoles.Add(CreateRandom());
                    _currentRoles.Add(CreateRandom());
                    _currentRoles.Add(CreateRandom());
                }
                return _currentRoles;
            }
        }
        public string RoleName { get; }
        public int Id { get; }

        public static IUserRoleDataContract CreateRandom()
        {
            return new MockUserRoleDataContract($"Test Role #{_counter}", _counter++);
        }
    }
}
