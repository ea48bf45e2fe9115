/*
 * Tests the site's account flows end to end against the real Identity stores. The HTTP tests start
 * the site through SiteFactory with automatic redirects turned off. They fetch each statically
 * rendered page to read its antiforgery token, post the form, and judge the result by the
 * redirect's Location header. The bUnit tests render UsersTable under MudBlazor's popover and
 * dialog providers and drive its dialogs and row buttons. Each test creates users with GUID-based
 * emails and reads the stored state back through a UserManager from a fresh scope. Mails are
 * observed as log lines through a provider added to the site's logger factory.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.Components.Account.Shared;
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MudBlazor;

namespace AlneRa.Tests;

/// <summary>
/// Sign-in, the statically rendered account pages (HTTP through the started site) and the user
/// table (bUnit), all on the real Identity stores in PostgreSQL.
/// </summary>
public class AccountTests(SiteFactory site) : AppComponentTest(site)
{
    /// <summary>
    /// The upper bound for each WaitForAssertion retry while the table and the dialogs render
    /// asynchronously.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// AdminEmail is the account the table tests always keep. Password is the one CreateUserAsync
    /// gives every user it creates.
    /// </summary>
    private const string AdminEmail = "admin@alnera.local", AdminPassword = "Admin123!", Password = "Secret123!";

    // ---- sign-in, roles and the account pages (HTTP) ----

    [Fact]
    public async Task SignInLandsOnTheReturnUrlAndLogoutSignsOut()
    {
        var client = Client();

        // The ReturnUrl is "/admin" URL-encoded, and the sign-in must redirect exactly there.
        var signIn = await PostFormAsync(client, "/Account/Login?ReturnUrl=%2Fadmin", "login",
            [("Input.Email", AdminEmail), ("Input.Password", AdminPassword)]);
        Assert.Equal("/admin", Target(signIn));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/admin")).StatusCode);

        // AccessDenied is fetched only for its antiforgery token. The form is then posted to
        // /Account/Logout, and the relative "about" comes back rooted as "/about".
        var logout = await PostFormAsync(client, "/Account/AccessDenied", null, [("ReturnUrl", "about")], "/Account/Logout");
        Assert.Equal("/about", Target(logout));
        // After logout the admin page sends the client back to the login page, showing that the
        // cookie was cleared.
        Assert.StartsWith("/Account/Login", Target(await client.GetAsync("/admin")));
    }

    [Fact]
    public async Task WrongPasswordsStayOnTheLoginPageWithoutLockingTheAccount()
    {
        // Six tries are one more than Identity's default limit, so the final correct sign-in
        // proves that the account stayed unlocked.
        var email = await CreateUserAsync("wrongpw");
        var client = Client();

        // Identity's default lockout (5 failures) would apply, but the Login page does not count failures.
        for (var i = 0; i < 6; i++)
        {
            var response = await PostFormAsync(client, "/Account/Login", "login", [("Input.Email", email), ("Input.Password", "Wrong123!")]);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Invalid login attempt", await response.Content.ReadAsStringAsync());
        }
        Assert.StartsWith("/Account/Login", Target(await client.GetAsync("/admin")));

        var signIn = await PostFormAsync(client, "/Account/Login", "login", [("Input.Email", email), ("Input.Password", Password)]);
        Assert.Equal("/", Target(signIn));
    }

    [Fact]
    public async Task LockedOutAccountGoesToTheLockoutPage()
    {
        var email = await CreateUserAsync("locked");
        // The lockout end is set one hour ahead directly, so the correct password meets a locked
        // account.
        await WithUsersAsync(async users => await users.SetLockoutEndDateAsync((await users.FindByEmailAsync(email))!, DateTimeOffset.UtcNow.AddHours(1)));

        var response = await PostFormAsync(Client(), "/Account/Login", "login", [("Input.Email", email), ("Input.Password", Password)]);

        Assert.Equal("/Account/Lockout", Target(response));
    }

    /// <summary>
    /// Cases: an anonymous client is sent to login with the return URL; a Writer may open /admin
    /// but gets AccessDenied on the users table; an Admin reaches the users table.
    /// </summary>
    [Theory]
    [InlineData(null, "/admin", "/Account/Login?ReturnUrl=%2Fadmin")]
    [InlineData("Writer", "/admin/userstable", "/Account/AccessDenied?ReturnUrl=%2Fadmin%2Fuserstable")]
    [InlineData("Writer", "/admin", null)]
    [InlineData("Admin", "/admin/userstable", null)]
    public async Task AdminPagesNeedTheirRoles(string? role, string page, string? redirect)
    {
        var client = Client();
        if (role is not null)
        {
            var email = await CreateUserAsync("role", role);
            await PostFormAsync(client, "/Account/Login", "login", [("Input.Email", email), ("Input.Password", Password)]);
        }

        var response = await client.GetAsync(page);

        Assert.Equal(redirect, Target(response));
        // A redirect case has to be a 302, and a case without one has to be a 200.
        Assert.Equal(redirect is null ? HttpStatusCode.OK : HttpStatusCode.Redirect, response.StatusCode);
    }

    [Theory]
    [InlineData(false, "Account/Login")]
    [InlineData(true, "Account/AccessDenied")]
    public void InteractiveNavigationWithoutThePageRoleIsRedirected(bool signedIn, string expected)
    {
        // bUnit's fake authorization. SetAuthorized signs in a user with no roles, which stands
        // for a user who lacks the page's role.
        var auth = AddAuthorization();
        if (signedIn)
        {
            auth.SetAuthorized("writer@alnera.local");
        }

        // RedirectToLogin navigates as soon as it renders, so the NavigationManager's Uri is
        // checked right after.
        Render<RedirectToLogin>();

        Assert.EndsWith(expected, Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    [InlineData(null, false)]
    public async Task ForgotPasswordMailsOnlyKnownConfirmedUsers(bool? confirmed, bool mailed)
    {
        // A null value uses an email that belongs to nobody. Known and unknown emails both have to
        // land on the confirmation page, and only the confirmed user may receive a mail.
        var email = confirmed is null ? $"nobody-{Guid.NewGuid():N}@alnera.local" : await CreateUserAsync("forgot", confirmed: confirmed.Value);
        var log = new MailLog();
        // The log provider is added to the running site, so the mail lines it writes are captured.
        Site.Services.GetRequiredService<ILoggerFactory>().AddProvider(log);

        var response = await PostFormAsync(Client(), "/Account/ForgotPassword", "forgot-password", [("Input.Email", email)]);

        Assert.Equal("/Account/ForgotPasswordConfirmation", Target(response));
        // The mail line has to start with the reset address for this exact email.
        Assert.Equal(mailed, log.Messages.Any(m => m.StartsWith($"Mail to {email}: reset your password at http://localhost/Account/ResetPassword?code=")));
    }

    [Fact]
    public async Task MailedResetLinkSetsANewPassword()
    {
        var email = await CreateUserAsync("reset");
        var log = new MailLog();
        Site.Services.GetRequiredService<ILoggerFactory>().AddProvider(log);
        await PostFormAsync(Client(), "/Account/ForgotPassword", "forgot-password", [("Input.Email", email)]);
        // Captures the path and query after the host. Single requires exactly one reset mail to
        // this user.
        var link = log.Messages.Select(m => Regex.Match(m, $"^Mail to {Regex.Escape(email)}: reset your password at http://localhost(/.+)$")).Single(m => m.Success).Groups[1].Value;
        var client = Client();

        // The link carries the reset code, so the form is fetched from and posted to the link
        // itself.
        var reset = await PostFormAsync(client, link, "reset-password", [("Input.Email", email), ("Input.Password", "Renewed123!"), ("Input.ConfirmPassword", "Renewed123!")]);

        Assert.Equal("/Account/Login", Target(reset));
        // The success message appears on the next load of the login page after the redirect.
        Assert.Contains("Your password has been reset. Please log in.", await client.GetStringAsync("/Account/Login"));
        Assert.Equal("/", Target(await PostFormAsync(client, "/Account/Login", "login", [("Input.Email", email), ("Input.Password", "Renewed123!")])));
        // A new client without cookies tries the old password, which has to be refused.
        var oldPassword = await PostFormAsync(Client(), "/Account/Login", "login", [("Input.Email", email), ("Input.Password", Password)]);
        Assert.Contains("Invalid login attempt", await oldPassword.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Cases: for a known email the bad code shows Identity's "Invalid token." and does not
    /// redirect; for an unknown email the page redirects to Login just as a success does.
    /// </summary>
    [Theory]
    [InlineData(true, null, "Invalid token.")]
    [InlineData(false, "/Account/Login", null)]
    public async Task ResetPasswordShowsIdentityErrorsAndRevealsNoUnknownEmail(bool known, string? target, string? error)
    {
        var email = known ? await CreateUserAsync("badcode") : $"nobody-{Guid.NewGuid():N}@alnera.local";

        var response = await PostFormAsync(Client(), "/Account/ResetPassword?code=bad", "reset-password",
            [("Input.Email", email), ("Input.Password", "Renewed123!"), ("Input.ConfirmPassword", "Renewed123!")]);

        Assert.Equal(target, Target(response));
        // With no expected error the check is against "", which any page contains.
        Assert.Contains(error ?? "", await response.Content.ReadAsStringAsync());
        // Opening the reset page without a code leads to the invalid-link page.
        Assert.Equal("/Account/InvalidPasswordReset", Target(await Client().GetAsync("/Account/ResetPassword")));
    }

    [Fact]
    public async Task ConfirmEmailConfirmsWithAValidToken()
    {
        var email = await CreateUserAsync("confirm", confirmed: false);
        var (id, token) = await WithUsersAsync(async users =>
        {
            var user = (await users.FindByEmailAsync(email))!;
            return (user.Id, await users.GenerateEmailConfirmationTokenAsync(user));
        });

        // The token is escaped so that characters such as '+' and '/' survive the query string.
        var html = await Client().GetStringAsync($"/Account/ConfirmEmail?UserId={id}&EmailToken={Uri.EscapeDataString(token)}");

        Assert.Contains("Thank you for confirming your email.", html);
        Assert.True(await WithUsersAsync(async users => (await users.FindByIdAsync(id))!.EmailConfirmed));
    }

    [Fact]
    public async Task ConfirmEmailChangeChangesTheEmailAndTheUserName()
    {
        var email = await CreateUserAsync("change");
        var newEmail = $"changed-{Guid.NewGuid():N}@alnera.local";
        var (id, token) = await WithUsersAsync(async users =>
        {
            var user = (await users.FindByEmailAsync(email))!;
            return (user.Id, await users.GenerateChangeEmailTokenAsync(user, newEmail));
        });

        var html = await Client().GetStringAsync($"/Account/ConfirmEmailChange?UserId={id}&Email={newEmail}&EmailToken={Uri.EscapeDataString(token)}");

        Assert.Contains("Thank you for confirming your email change.", html);
        var user = await WithUsersAsync(users => users.FindByIdAsync(id));
        // Confirming the change sets both the email and the user name to the new address.
        Assert.Equal((newEmail, newEmail), (user!.Email, user.UserName));
    }

    /// <summary>
    /// A missing token, missing parameters and unknown ids all end on the InvalidUser page.
    /// </summary>
    [Theory]
    [InlineData("/Account/ConfirmEmail")]
    [InlineData("/Account/ConfirmEmail?UserId=unknown&EmailToken=token")]
    [InlineData("/Account/ConfirmEmailChange?UserId=unknown&Email=a@b.c")]
    [InlineData("/Account/ConfirmEmailChange?UserId=unknown&Email=a@b.c&EmailToken=token")]
    public async Task ConfirmPagesSendMissingOrUnknownUsersToInvalidUser(string url)
    {
        Assert.Equal("/Account/InvalidUser", Target(await Client().GetAsync(url)));
    }

    [Fact]
    public async Task ExternalLoginWithoutLoginInfoReturnsToLoginWithTheError()
    {
        var client = Client();

        // The confirmation form is posted without any external login cookie, so the page has no
        // login info to use.
        var response = await PostFormAsync(client, "/Account/ExternalLogin", "confirmation", [("Input.Email", "ext@alnera.local")]);

        // The error is carried to the login page and shown on the next GET.
        Assert.Equal("/Account/Login", Target(response));
        Assert.Contains("Error: External login info was null. Login failed.", await client.GetStringAsync("/Account/Login"));
    }

    [Theory]
    [InlineData("/Account/ExternalLogin", "Associate your")]
    [InlineData("/Account/Lockout", "This account has been locked out")]
    [InlineData("/Account/InvalidUser", "The selected user is not valid.")]
    [InlineData("/Account/InvalidPasswordReset", "This password reset link is no longer valid.")]
    [InlineData("/Account/AccessDenied", "You do not have the necessary privileges")]
    [InlineData("/Account/ForgotPasswordConfirmation", "Please check your email to reset your password.")]
    public async Task SimpleAccountPagesRender(string url, string text)
    {
        // Each page only has to contain its fixed text.
        Assert.Contains(text, await Client().GetStringAsync(url));
    }

    // ---- the user table (bUnit) ----

    [Fact]
    public async Task UsersTableListsUsersWithTheirRolesOnPages()
    {
        var created = new List<string>();
        // Eleven Writers plus the kept admin make twelve users: with ten rows per page the first
        // page reads "1-10 of 12" and the second holds two rows.
        for (var i = 0; i < 11; i++)
        {
            created.Add(await CreateUserAsync("page", "Writer"));
        }

        var (_, table) = await RenderTableAsync([.. created]);

        table.WaitForAssertion(() => Assert.Equal((true, 10), (table.Markup.Contains("1-10 of 12"), table.FindAll("tbody tr").Count)), Wait);
        // Every row has to show an email followed by a role.
        Assert.All(table.FindAll("tbody tr"), row => Assert.Matches("@alnera.local\\s*(Admin|Writer)", row.TextContent));
        await table.InvokeAsync(() => table.Find("button[aria-label='Next page']").Click());
        table.WaitForAssertion(() => Assert.Equal((true, 2), (table.Markup.Contains("11-12 of 12"), table.FindAll("tbody tr").Count)), Wait);
    }

    [Fact]
    public async Task NewUserIsCreatedInTheChosenRoles()
    {
        // The user is created through the dialog, so the test checks that the table stores it
        // confirmed and with exactly the ticked role.
        var email = $"new-{Guid.NewGuid():N}@alnera.local";
        var (dialogs, table) = await RenderTableAsync();

        await FillNewUserAsync(dialogs, table, email, "Writer");

        table.WaitForAssertion(() => Assert.Contains(email, table.Markup), Wait);
        var (confirmed, roles) = await WithUsersAsync(async users =>
        {
            var user = (await users.FindByEmailAsync(email))!;
            return (user.EmailConfirmed, await users.GetRolesAsync(user));
        });
        Assert.True(confirmed);
        Assert.Equal(new[] { "Writer" }, roles);
    }

    [Fact]
    public async Task NewUserWithAnExistingEmailGetsTheWarning()
    {
        // The duplicate comes from the table's own dialog; afterwards the store still holds a
        // single user with this email.
        var email = await CreateUserAsync("dup");
        var (dialogs, table) = await RenderTableAsync(email);

        await FillNewUserAsync(dialogs, table, email, "Admin");

        table.WaitForAssertion(() => Assert.Contains(Snackbars(), s => s.Message == "A user with this email already exists!" && s.Severity == Severity.Warning), Wait);
        Assert.Equal(1, await WithUsersAsync(users => Task.FromResult(users.Users.Count(u => u.Email == email))));
    }

    /// <summary>
    /// Cases: a blank password keeps Password; a typed one replaces it. Ticking box 2 (Admin) and
    /// clearing box 3 (Writer) changes the roles to Admin only.
    /// </summary>
    [Theory]
    [InlineData("", Password)]
    [InlineData("Changed123!", "Changed123!")]
    public async Task EditChangesUsernameRolesAndANonBlankPassword(string typedPassword, string validPassword)
    {
        var email = await CreateUserAsync("edit", "Writer");
        var renamed = $"renamed-{Guid.NewGuid():N}@alnera.local";
        var (dialogs, table) = await RenderTableAsync(email);
        var id = await WithUsersAsync(async users => (await users.FindByEmailAsync(email))!.Id);
        await ClickRowButtonAsync(table, email, 0);

        await ChangeAsync(dialogs, 0, renamed);
        await ChangeAsync(dialogs, 1, typedPassword);
        await ChangeAsync(dialogs, 2, true);
        await ChangeAsync(dialogs, 3, false);
        await ClickButtonAsync(dialogs, "OK");

        table.WaitForAssertion(() => Assert.Contains(Snackbars(), s => s.Message == "User updated!"), Wait);
        var (user, roles, passwordValid) = await WithUsersAsync(async users =>
        {
            var user = await users.FindByIdAsync(id);
            return (user, await users.GetRolesAsync(user!), await users.CheckPasswordAsync(user!, validPassword));
        });
        Assert.Equal((renamed, renamed), (user!.UserName, user.Email));
        Assert.Equal(new[] { "Admin" }, roles);
        Assert.True(passwordValid);
    }

    [Fact]
    public async Task EditWithARefusedPasswordKeepsTheOldPasswordAndTheStoredRow()
    {
        var email = await CreateUserAsync("weak", "Writer");
        var (dialogs, table) = await RenderTableAsync(email);
        await ClickRowButtonAsync(table, email, 0);

        // "abc" fails Identity's password rules. The Admin role ticked in the same save has to be
        // missing from the row afterwards as well.
        await ChangeAsync(dialogs, 1, "abc");
        await ChangeAsync(dialogs, 2, true);
        await ClickButtonAsync(dialogs, "OK");

        table.WaitForAssertion(() => Assert.Contains(Snackbars(), s => s.Message == "Failed to set user's new password."), Wait);
        Assert.True(await WithUsersAsync(async users => await users.CheckPasswordAsync((await users.FindByEmailAsync(email))!, Password)));
        table.WaitForAssertion(() => Assert.DoesNotContain("Admin", table.FindAll("tbody tr").Single(r => r.TextContent.Contains(email)).TextContent), Wait);
    }

    /// <summary>
    /// Cases: OK with a name another user has shows the failure snackbar; Cancel shows no snackbar.
    /// In both cases each email still appears in exactly one row.
    /// </summary>
    [Theory]
    [InlineData("OK")]
    [InlineData("Cancel")]
    public async Task ATakenUsernameOrCancelChangesNothingAndTheRowShowsTheStoredValues(string button)
    {
        var email = await CreateUserAsync("keep");
        var taken = await CreateUserAsync("taken");
        var (dialogs, table) = await RenderTableAsync(email, taken);
        await ClickRowButtonAsync(table, email, 0);

        await ChangeAsync(dialogs, 0, taken);
        await ClickButtonAsync(dialogs, button);

        table.WaitForAssertion(() => Assert.Equal(button == "OK", Snackbars().Any(s => s.Message == "Failed to update username.")), Wait);
        table.WaitForAssertion(() => Assert.Equal((1, 1), (table.FindAll("tbody tr").Count(r => r.TextContent.Contains(email)), table.FindAll("tbody tr").Count(r => r.TextContent.Contains(taken)))), Wait);
        Assert.Equal(1, await WithUsersAsync(users => Task.FromResult(users.Users.Count(u => u.Email == taken))));

        // The refused name is not stored by the next save either.
        await ClickRowButtonAsync(table, email, 0);
        // Only the password changes, so saving again has to keep the original user name and not
        // the refused one.
        await ChangeAsync(dialogs, 1, "Changed123!");
        await ClickButtonAsync(dialogs, "OK");
        table.WaitForAssertion(() => Assert.Contains(Snackbars(), s => s.Message == "User updated!"), Wait);
        Assert.Equal(email, (await WithUsersAsync(users => users.FindByEmailAsync(email)))?.UserName);
    }

    [Theory]
    [InlineData("Delete", true)]
    [InlineData("Cancel", false)]
    public async Task DeleteAsksThenDeletes(string answer, bool deleted)
    {
        var email = await CreateUserAsync("delete");
        var (dialogs, table) = await RenderTableAsync(email);

        await ClickRowButtonAsync(table, email, 1);
        // The delete button first asks for confirmation; the answer decides whether the user goes.
        dialogs.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete this user?", dialogs.Markup), Wait);
        await ClickButtonAsync(dialogs, answer);

        table.WaitForAssertion(() => Assert.Equal(!deleted, table.Markup.Contains(email)), Wait);
        Assert.Equal(deleted, await WithUsersAsync(async users => await users.FindByEmailAsync(email) is null));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task DeletingTheLastAdminIsRefusedButAnotherAdminCanGo(bool secondAdmin)
    {
        var writer = await CreateUserAsync("writer", "Writer");
        // Without a second admin, the writer is passed twice so that only the seeded admin holds
        // the Admin role.
        var other = secondAdmin ? await CreateUserAsync("admin", "Admin") : writer;
        var (dialogs, table) = await RenderTableAsync(writer, other);

        // The admin row's delete button: with a single admin a snackbar refuses it, with two
        // admins the confirmation dialog opens.
        await ClickRowButtonAsync(table, AdminEmail, 1);

        table.WaitForAssertion(() => Assert.Equal(!secondAdmin, Snackbars().Any(s => s.Message == "Cannot delete the only admin user!")), Wait);
        dialogs.WaitForAssertion(() => Assert.Equal(secondAdmin, dialogs.Markup.Contains("Are you sure")), Wait);
        // No answer is clicked, so the admin exists in both cases.
        Assert.NotNull(await WithUsersAsync(users => users.FindByEmailAsync(AdminEmail)));
    }

    [Fact]
    public async Task SelectedItemsReturnsTheSelectedUserAndSkipsItOnceDeleted()
    {
        var email = await CreateUserAsync("selected");
        var (_, table) = await RenderTableAsync(email);
        table.WaitForAssertion(() => Assert.Contains(email, table.Markup), Wait);
        // Clicking the row's first cell selects the user.
        await table.InvokeAsync(() => table.FindAll("tbody tr").First(r => r.TextContent.Contains(email)).QuerySelector("td")!.Click());

        Assert.Equal(new[] { email }, (await table.InvokeAsync(() => table.Instance.SelectedItems())).Select(u => u.Email));
        // Deleting the user outside the table makes SelectedItems drop it and report it with a
        // snackbar.
        await WithUsersAsync(async users => await users.DeleteAsync((await users.FindByEmailAsync(email))!));
        Assert.Empty(await table.InvokeAsync(() => table.Instance.SelectedItems()));
        Assert.Contains(Snackbars(), s => s.Message.EndsWith("no longer exists in the database."));
    }

    // ---- helpers ----

    private HttpClient Client() => Site.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>Reads the page's antiforgery token, then posts the form to the page (or to action).</summary>
    private static async Task<HttpResponseMessage> PostFormAsync(HttpClient client, string page, string? formName,
        (string Name, string Value)[] fields, string? action = null)
    {
        // The GET sets the antiforgery cookie on the client and yields the token in the form.
        // _handler names the Blazor form that should take the post; it is empty when posting to a
        // separate action.
        var html = await client.GetStringAsync(page);
        var token = Regex.Match(html, "name=\"__RequestVerificationToken\" value=\"([^\"]+)\"").Groups[1].Value;
        var form = fields.Append(("__RequestVerificationToken", token)).Append(("_handler", formName ?? ""))
            .Select(f => KeyValuePair.Create(f.Item1, f.Item2));
        return await client.PostAsync(action ?? page, new FormUrlEncodedContent(form));
    }

    /// <summary>The site-relative address a redirect points to.</summary>
    private static string? Target(HttpResponseMessage response) =>
        response.Headers.Location is { } location ? new Uri(new Uri("http://localhost/"), location).PathAndQuery : null;

    /// <summary>
    /// A new scope gives a UserManager with its own context, so reads see the stored state and not
    /// the entities tracked in earlier calls.
    /// </summary>
    private async Task<T> WithUsersAsync<T>(Func<UserManager<ApplicationUser>, Task<T>> action)
    {
        using var scope = Site.Services.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>());
    }

    private Task<string> CreateUserAsync(string prefix, string? role = null, bool confirmed = true) => WithUsersAsync(async users =>
    {
        // The GUID keeps emails unique across tests that share one database.
        var email = $"{prefix}-{Guid.NewGuid():N}@alnera.local";
        var user = new ApplicationUser { UserName = email, Email = email, EmailConfirmed = confirmed };
        // A refused password or a taken name fails the test here, instead of failing later in the
        // test.
        Assert.True((await users.CreateAsync(user, Password)).Succeeded);
        if (role is not null)
        {
            await users.AddToRoleAsync(user, role);
        }
        return email;
    });

    /// <summary>
    /// Renders the table over the admin and the given users only, so that they all show on the first page.
    /// </summary>
    private async Task<(IRenderedComponent<MudDialogProvider> Dialogs, IRenderedComponent<UsersTable> Table)> RenderTableAsync(params string[] keep)
    {
        await WithUsersAsync(async users =>
        {
            // ToList loads the users first, so the deletes do not run while the query is still
            // being read.
            foreach (var other in users.Users.Where(u => u.Email != AdminEmail && !keep.Contains(u.Email)).ToList())
            {
                await users.DeleteAsync(other);
            }
            return true;
        });
        // MudBlazor's popovers and dialogs render through these providers, so they are rendered
        // before the table.
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        return (dialogs, Render<UsersTable>());
    }

    private static async Task FillNewUserAsync(IRenderedComponent<MudDialogProvider> dialogs, IRenderedComponent<UsersTable> table, string email, string role)
    {
        await ClickButtonAsync(table, "New User");
        await ChangeAsync(dialogs, 0, email);
        await ChangeAsync(dialogs, 1, Password);
        // Box 2 ticks Admin and box 3 ticks Writer.
        await ChangeAsync(dialogs, role == "Admin" ? 2 : 3, true);
        await ClickButtonAsync(dialogs, "OK");
    }

    /// <summary>Changes the dialog's input: 0 username, 1 password, 2 and 3 the Admin and Writer boxes.</summary>
    private static async Task ChangeAsync(IRenderedComponent<MudDialogProvider> dialogs, int index, object value)
    {
        // Waits until the dialog shows its four inputs, so that index points at the intended
        // field.
        dialogs.WaitForAssertion(() => Assert.Equal(4, dialogs.FindAll(".mud-dialog input").Count), Wait);
        await dialogs.InvokeAsync(() => dialogs.FindAll(".mud-dialog input")[index].Change(value));
    }

    private static Task ClickButtonAsync<T>(IRenderedComponent<T> component, string text) where T : IComponent =>
        component.InvokeAsync(() => component.FindAll("button").First(b => b.TextContent.Trim().Equals(text, StringComparison.OrdinalIgnoreCase)).Click());

    /// <summary>Clicks the row's Edit (0) or Delete (1) button once the grid has loaded the row.</summary>
    private static async Task ClickRowButtonAsync(IRenderedComponent<UsersTable> table, string email, int index)
    {
        table.WaitForAssertion(() => Assert.Contains(email, table.Markup), Wait);
        // Waits for the row to load first, then clicks the indexed button within that row.
        await table.InvokeAsync(() => table.FindAll("tbody tr").First(r => r.TextContent.Contains(email)).QuerySelectorAll("button")[index].Click());
    }

    private IEnumerable<Snackbar> Snackbars() => Services.GetRequiredService<ISnackbar>().ShownSnackbars;

    /// <summary>Collects the site's log lines, where the mail stand-in writes its mails.</summary>
    private sealed class MailLog : ILoggerProvider, ILogger
    {
        /// <summary>
        /// A concurrent queue, because the site may log from other threads while the test reads the
        /// queue.
        /// </summary>
        public ConcurrentQueue<string> Messages { get; } = new();
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        /// <summary>
        /// Every level is enabled, so no mail line is filtered out.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            Messages.Enqueue(formatter(state, exception));
        public void Dispose() { }
    }
}
