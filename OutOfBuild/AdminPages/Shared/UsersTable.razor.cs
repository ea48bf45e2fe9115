/*
 * Grid of users whose selection can be read out as ApplicationUser objects or replaced from them.
 * Each selection method uses null-conditional access, so it tolerates a grid reference that is not
 * yet set.
 */
using MudBlazor;
using AlneRa.DataAccess;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Extensions;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public partial class UsersTable
    {
        public MudDataGrid<UserDto>? DataGrid { get; set; }

        protected override async Task OnInitializedAsync()
        {

        }

        /// <summary>
        /// Treats two users as the same when their Ids match. Two nulls are equal, and a single
        /// null is not.
        /// </summary>
        public class UserRowElementComparer : IEqualityComparer<UserDto>
        {
            public bool Equals(UserDto x, UserDto y)
            {
                if (x is null)
                {
                    if (y is null)
                        return true;
                    else
                        return false;
                }
                else if (y is null)
                {
                    return false;
                }

                return x.Id == y.Id;
            }

            public int GetHashCode(UserDto obj)
            {
                // Hashes the string form of the Id, so users with equal Ids get equal hashes, as
                // Equals requires.
                return $"{obj.Id}".GetHashCode();
            }
        }

        public async Task<List<ApplicationUser>> SelectedItems()
        {
            // Returns null rather than an empty list while DataGrid is unset.
            return DataGrid?.SelectedItems.Select(UserDto.ToApplicationUser).ToList();
        }

        public async Task SetSelectedItemsAsync(IEnumerable<ApplicationUser> usersToSelect)
        {
            // Clearing first makes this a replacement rather than an addition. The new rows carry
            // only Id and Username.
            ClearSelected();
            DataGrid?.SelectedItems.UnionWith(usersToSelect.Select(user => new UserDto { Id = user.Id, Username = user.UserName }));
        }
        public void ClearSelected()
        {

            DataGrid?.SelectedItems.Clear();
        }
    }
}
