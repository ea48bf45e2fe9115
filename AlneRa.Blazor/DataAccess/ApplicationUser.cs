using Microsoft.AspNetCore.Identity;

namespace AlneRa.DataAccess;

public class ApplicationUser : IdentityUser
{
    /// <summary>
    /// The user's role names joined by commas, as UserDto writes them.
    /// </summary>
    public string Roles { get; set; } = string.Empty;
}
