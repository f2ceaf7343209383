/*
 * Splits player roles into pages of at most six for a paged view and tracks the selected page and
 * role. Adding a role fills the last page or opens a new one. Deleting a role pulls one role back
 * from each later page, so only the last page can be partial, and drops that page once it is
 * empty. GetRoles flattens the pages back into one array in page order.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF.ViewModel
{
    public class PlayerRolesFlipViewModel : BaseViewModel
    {
        private const int PAGE_SIZE = 6;

        private WpfObservableRangeCollection<WpfObservableRangeCollection<PlayerRoleViewModel>> _rolesPages;
        private PlayerRoleViewModel _selectedRole;
        private WpfObservableRangeCollection<PlayerRoleViewModel> _selectedPage;
        public PlayerRolesFlipViewModel() { }

        public PlayerRolesFlipViewModel(IList<PlayerRoleViewModel> roles)
        {
            var rolesList = roles.ToList();
            // Ceiling division: 13 roles give 13 / 6 = 2 full pages plus 1 for the remainder, so 3
            // pages of 6, 6 and 1. 12 roles give exactly 2.
            var pagesCount = rolesList.Count() / PAGE_SIZE + (rolesList.Count() % PAGE_SIZE == 0 ? 0 : 1);
            this._rolesPages = new WpfObservableRangeCollection<WpfObservableRangeCollection<PlayerRoleViewModel>>();

            for (int i = 0; i < pagesCount; i++)
            {
                var page = new WpfObservableRangeCollection<PlayerRoleViewModel>(rolesList.Skip(i * PAGE_SIZE).Take(PAGE_SIZE));
                this._rolesPages.Add(page);
            }

            this.SelectedPage = this._rolesPages.FirstOrDefault();
            this.SelectedRole = rolesList.FirstOrDefault();
        }

        public WpfObservableRangeCollection<WpfObservableRangeCollection<PlayerRoleViewModel>> RolesPages
        {
            get => this._rolesPages;
            private set => this.SetField(ref this._rolesPages, value);
        }

        public PlayerRoleViewModel SelectedRole
        {
            get => this._selectedRole;
            set => this.SetField(ref this._selectedRole, value);
        }

        public WpfObservableRangeCollection<PlayerRoleViewModel> SelectedPage
        {
            get => this._selectedPage;
            set => this.SetField(ref this._selectedPage, value);
        }

        public void AddRole(PlayerRoleViewModel role)
        {
            var lastPage = this._rolesPages.LastOrDefault();

            // With no pages, lastPage is null and the lifted comparison is false, so a new page is
            // created.
            if (lastPage?.Count < PAGE_SIZE)
                this._rolesPages.Last().Add(role);
            else
            {
                var page = new WpfObservableRangeCollection<PlayerRoleViewModel> { role };
                this._rolesPages.Add(page);
            }


            this.SelectedPage = this._rolesPages.Last();
            this.SelectedRole = role;

            this.OnPropertyChanged(nameof(this.RolesPages));
        }

        public void DeleteRole(PlayerRoleViewModel role)
        {
            // Finds the page by role Id, then removes the role itself from that page.
            var roleContainerPage = this._rolesPages.FirstOrDefault(x => x.Any(y => y.Id == role.Id));

            var pageIndex = this._rolesPages.IndexOf(roleContainerPage);

            roleContainerPage.Remove(role);

            // Each later page hands its first role to the page before it, which keeps every page
            // full except the last. Example with pages of 6, 6 and 1 and a role removed from page
            // 0: page 0 takes page 1's first role, page 1 takes page 2's only role, and page 2 is
            // left empty.
            for (int i = (pageIndex + 1); i < this._rolesPages.Count; i++)
            {
                var page = this._rolesPages[i];
                var pageFirstRole = page.First();

                roleContainerPage.Add(pageFirstRole);
                page.Remove(pageFirstRole);

                roleContainerPage = page;
            }

            // Only the page the shift reached last can have become empty.
            if (!roleContainerPage.Any())
            {
                this.RolesPages.Remove(roleContainerPage);
            }

            // Selection resets to the first role of the first page, or to null when no pages
            // remain.
            this.SelectedPage = this._rolesPages.FirstOrDefault();
            this.SelectedRole = this.SelectedPage?.FirstOrDefault();

            this.OnPropertyChanged(nameof(this.RolesPages));
        }

        public IPlayerRoleDataContract[] GetRoles()
        {
            return this._rolesPages.SelectMany(x => x.Select(role => (IPlayerRoleDataContract)role)).ToArray();
        }

        public override void Dispose()
        {
            base.Dispose();

            foreach (var page in this._rolesPages)
            {
                foreach (var item in page)
                {
                    item.Dispose();
                }
            }
            this._rolesPages.Clear();
        }
    }
}
