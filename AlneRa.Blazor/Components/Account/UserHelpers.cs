namespace AlneRa.Blazor.Components.Account;

public static class UserHelpers
{
    /// <summary>
    /// The site's user names are the users' email addresses, so the trimmed email is the user name.
    /// </summary>
    public static string FormatUsername(string email) => email.Trim();
}
