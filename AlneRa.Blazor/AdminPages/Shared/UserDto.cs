/*
 * Carries a user's fields and turns them into a new ApplicationUser, using the username also as
 * email and joining the roles into one comma-separated string.
 */
using Microsoft.AspNetCore.Components.Forms;
using AlneRa.DataAccess;
using System.ComponentModel.DataAnnotations;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public class UserDto
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public IEnumerable<string> Roles { get; set; } = [];
        public string? Password { get; set; }

        /// <summary>
        /// Roles ["Admin", "Editor"] display as "Admin, Editor"; null Roles give an empty string.
        /// </summary>
        public string RolesDisplay => string.Join(", ", Roles ?? []);

        public static ApplicationUser ToApplicationUser(UserDto user)
        {
            return new()
            {
                Id = user.Id ?? Guid.NewGuid().ToString(),
                NormalizedUserName = user.Username.ToUpperInvariant(),
                UserName = user.Username,
                Email = user.Username,
                Roles = string.Join(',', user.Roles ?? []),
            };
        }
    }
}
