using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using MudBlazor;
using AlneRa.DataAccess;
using System.Linq.Expressions;

namespace AlneRa.Blazor.AdminPages.Shared;

public partial class UsersTable : ComponentBase
{
    /// <summary>
    /// Compares the rows of the UsersTable by their account id.
    /// </summary>
    public class UserRowElementComparer : IEqualityComparer<UserDto>
    {
        /// <summary>
        /// Two rows are equivalent if their Id's are equivalent, nothing else matters the all the data within a 
        /// row is derived from the account id.
        /// </summary>
        public bool Equals(UserDto? x, UserDto? y)
        {
            // The same reference, including two nulls, counts as equal. Exactly one null never
            // does.
            if (ReferenceEquals(x,y)) return true;
            if (x is null || y is null) return false;
            return x.Id == y.Id;
        }

        /// <summary>
        /// Use the Account Id as the hash code as it is the only thing that actually distinguishes this row from
        /// another one.
        /// </summary>
        public int GetHashCode(UserDto obj)
        {
            // Hashing only the id keeps this consistent with Equals. Callers must not pass a row
            // with a null Id.
            return obj.Id.GetHashCode();
        }
    }

    private UserRowElementComparer _comparer = new UserRowElementComparer();
    public MudDataGrid<UserDto>? DataGrid { get; set; } = null;
    /// <summary>
    /// Selection uses id equality because reloads produce new row objects, and reference equality
    /// would drop the selection after every refresh.
    /// </summary>
    private HashSet<UserDto> _selectedItems = new(new UserRowElementComparer());
    [Inject] private IDbContextFactory<ApplicationDbContext>? ContextFactory { get; set; } = null;
    [Inject] private RoleManager<IdentityRole>? RoleManager { get; set; } = null;
    [Inject] private UserManager<ApplicationUser>? UserManager { get; set; } = null;
    [Inject] private ApplicationDbContext? UserStoreContext { get; set; } = null;
    [Inject] private NavigationManager? NavigationManager { get; set; } = null;
    [Inject] private ISnackbar? Snackbar { get; set; } = null;
    [Inject] private IArtifactGroupingProvider? GroupingProvider { get; set; } = null;
    [Inject] private IDialogService? DialogService { get; set; } = null;

    private string _searchString { get; set; } = "";

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        StateHasChanged();
    }

    private async Task CreateNewUser(MouseEventArgs args)
    {
        var options = new DialogOptions { CloseOnEscapeKey = true, BackdropClick = false };
        var dialog = await DialogService!.ShowAsync<UserManagementDialog>("Create a User", options);
        var dialogResult = await dialog.Result;
        if (dialogResult is not null && dialogResult.Canceled == false)
        {
            var userDto = (UserDto?)dialogResult.Data;
            if (userDto is null)
            {
                Snackbar!.Add("The new user dialog did not return a user model.", Severity.Error);
                return;
            }
            else if (userDto.Username is null)
            {
                Snackbar!.Add("The user model returned by the dialog did not have a username set.");
                return;
            }
            else if (userDto.Password is null)
            {
                Snackbar!.Add("The user model returned by the dialog did not have a password.", Severity.Error);
                return;
            }
            else
            {
                // The conversion must yield an email, because duplicate accounts are detected by
                // email.
                var appUser = UserDto.ToApplicationUser(userDto);
                if(appUser.Email is null)
                {
                    Snackbar!.Add("The application user converted from the DTO did not have an email");
                    return;
                }
                // The email must be unique, and this check runs before CreateAsync so a duplicate
                // gets a warning instead of an Identity error.
                var existing = await UserManager!.FindByEmailAsync(appUser.Email);
                if(existing is not null)
                {
                    Snackbar!.Add("A user with this email already exists!",Severity.Warning);
                    return;
                }
                // Accounts made by an administrator are marked as confirmed, so no confirmation
                // step is needed before sign-in.
                appUser.EmailConfirmed = true;

                var result = await UserManager!.CreateAsync(appUser, userDto.Password);

                if (result.Succeeded)
                {
                    // Roles are added only after the account exists. A role failure is reported,
                    // but the account is kept and "User created!" still shows.
                    var roleResult = await UserManager!.AddToRolesAsync(appUser, userDto.Roles);
                    if (!roleResult.Succeeded)
                    {
                        Snackbar!.Add("Failed to set roles on user!", Severity.Error);
                        foreach (var error in roleResult.Errors)
                        {
                            Snackbar!.Add(error.Description, Severity.Error);
                        }
                    }
                    Snackbar!.Add("User created!", Severity.Success);
                    // The grid is reloaded so the new account shows up on the page and the total
                    // count stays correct.
                    await DataGrid!.ReloadServerData();
                    StateHasChanged();
                    return;
                }
                Snackbar!.Add("Failed to create user with errors, check logs. " + string.Join(", ", result.Errors.Select(error => error.Description)));
            }
        }
    }

    private async Task<GridData<UserDto>> ServerReload(GridState<UserDto> state)
    {
        await using var context = await ContextFactory!.CreateDbContextAsync();
        int count = await context!.Users.CountAsync();

        // Only one page of users is read per call. Page 2 with PageSize 10 skips 20 rows and takes
        // up to 10, while count gives the pager the full total. The rows are ordered by id, so each
        // user stays on one page.
        var items = await context!.Users.OrderBy(user => user.Id).Skip(state.Page * state.PageSize).Take(state.PageSize).Select(user => new UserDto {
            Id = user.Id,
            Username = user.UserName,
            Roles = (from userRole in context.UserRoles
                     join role in context.Roles on userRole.RoleId equals role.Id
                     where userRole.UserId == user.Id
                     select role.Name!).ToList()
        }).ToListAsync();

        return new GridData<UserDto>
        {
            TotalItems = count,
            Items = items
        };
    }

    private async Task OnEditClicked(UserDto row)
    {
        await EditUserAsync(row);
        // The dialog edits the live row, so after a cancel or a refusal the grid is read again to
        // show what the database holds.
        await DataGrid!.ReloadServerData();
    }

    private async Task EditUserAsync(UserDto row)
    {
        // The old values are copied before the dialog opens because the dialog receives the live
        // row as its model and may change it in place. Roles get a new list so later edits cannot
        // alter this snapshot.
        var oldUserDto = new UserDto { Id = row.Id, Username = row.Username, Roles = new List<string>(row.Roles) };

        var options = new DialogOptions { CloseOnEscapeKey = true, BackdropClick = false };
        var parameters = new DialogParameters<UserManagementDialog>();
        parameters.Add(x => x.Model, row);
        parameters.Add(x => x.IsUpdate, true);

        var dialog = await DialogService!.ShowAsync<UserManagementDialog>("Update User", parameters, options);
        var dialogResult = await dialog.Result;

        if (dialogResult is not null && dialogResult.Canceled == false)
        {
            var newUserDto = (UserDto?)dialogResult.Data;
            if (newUserDto is null)
            {
                Snackbar!.Add("Application error, user dialog returned a missing value.", Severity.Error);
                return;
            }
            var appUser = await UserManager!.FindByIdAsync(row.Id!);
            if (appUser is null)
            {
                Snackbar!.Add("Could not find edited user in the database!", Severity.Error);
                return;
            }
            // The username also serves as the email address. The username is set first, as its
            // duplicate check refuses a name in use, then the email is set and confirmed, and a
            // failure at either step stops the whole update.
            if (oldUserDto.Username != newUserDto.Username)
            {
                var usernameResult = await UserManager!.SetUserNameAsync(appUser, newUserDto.Username);
                if (usernameResult is null || usernameResult.Errors.Any())
                {
                    // The refused name stays on the user that the store's context tracks, and its
                    // next save would store it: read the user back.
                    await UserStoreContext!.Entry(appUser).ReloadAsync();
                    Snackbar!.Add("Failed to update username.", Severity.Error);
                    return;
                }
                var emailResult = await UserManager!.SetEmailAsync(appUser, newUserDto.Username);
                if (emailResult is null || emailResult.Errors.Any())
                {
                    // The refused address stays on the tracked user too: read the user back.
                    await UserStoreContext!.Entry(appUser).ReloadAsync();
                    Snackbar!.Add("Failed to update user's email address.", Severity.Error);
                    return;
                }
                // A token is generated and used at once so the new address counts as confirmed
                // without sending any mail.
                var emailConfirmationToken = await UserManager!.GenerateEmailConfirmationTokenAsync(appUser);
                var confirmResult = await UserManager!.ConfirmEmailAsync(appUser, emailConfirmationToken);
                if(confirmResult is null || confirmResult.Errors.Any())
                {
                    Snackbar!.Add("Failed to confirm user's email address internally.", Severity.Error);
                    return;
                }
            }
            // A blank password leaves the current one unchanged. Otherwise the password is reset
            // with a fresh token, which checks the new password before the old one is replaced,
            // so a refused password leaves the old one in force.
            if (!string.IsNullOrWhiteSpace(newUserDto.Password))
            {
                var resetToken = await UserManager!.GeneratePasswordResetTokenAsync(appUser);
                var resetResult = await UserManager!.ResetPasswordAsync(appUser, resetToken, newUserDto.Password);
                if (!resetResult.Succeeded)
                {
                    Snackbar!.Add("Failed to set user's new password.", Severity.Error);
                    return;
                }
            }
            // Roles are compared as sets, so a change in order alone does not trigger an update.
            // When they differ, every current role is removed and the new list is added in full.
            if (!(new HashSet<string>(oldUserDto.Roles).SetEquals(newUserDto.Roles)))
            {
                // The current roles are read from the store rather than taken from the snapshot,
                // so the removal matches what the database actually holds.
                var currentRoles = await UserManager!.GetRolesAsync(appUser);
                var removeResult = await UserManager!.RemoveFromRolesAsync(appUser, currentRoles);
                if (!removeResult.Succeeded)
                {
                    Snackbar!.Add("Failed to update roles for user", Severity.Error);
                    return;
                }
                var addResult = await UserManager!.AddToRolesAsync(appUser, newUserDto.Roles);
                if (!addResult.Succeeded)
                {
                    Snackbar!.Add("Failed to add new roles to user.", Severity.Error);
                    return;
                }
            }
            Snackbar!.Add("User updated!", Severity.Success);
        }
    }

    private async Task OnDeleteClicked(UserDto row)
    {
        await using var context = await ContextFactory!.CreateDbContextAsync();
        // FirstAsync throws if no role named "Admin" exists, so deleting needs that role to be
        // present.
        var adminRole = await context!.Roles.FirstAsync(r => r.Name == "Admin");
        // Only the accounts in the Admin role count: the last of them cannot be deleted.
        var countAdminUsers = await context!.UserRoles.CountAsync(userRole => userRole.RoleId == adminRole.Id);
        if (countAdminUsers == 1 && row.Roles.Contains(adminRole.Name!))
        {
            Snackbar!.Add("Cannot delete the only admin user!", Severity.Error);
            return;
        }
        var confirmed = await DialogService!.ShowMessageBox(new MessageBoxOptions { Message = "Are you sure you want to delete this user?", Title = "Delete User?", CancelText="Cancel", YesText="Delete" });
        // The message box returns null when it is dismissed without a choice.
        if (confirmed is not null)
        {
            if (row.Id is null)
            {
                Snackbar!.Add("The user row ID was null, cannot delete", Severity.Error);
                return;
            }
            var appUser = await UserManager!.FindByIdAsync(row.Id);
            if (appUser is null)
            {
                Snackbar!.Add("User no longer in database, cannot find by ID.", Severity.Error);
                return;
            }

            var result = await UserManager!.DeleteAsync(appUser);
            if (result.Succeeded)
            {
                // Reloading refreshes the count and the current page after the row has been
                // removed.
                await DataGrid!.ReloadServerData();
                StateHasChanged();
                Snackbar!.Add("User deleted!", Severity.Success);
                return;
            }
            Snackbar!.Add("Call to DeleteAsync failed.", Severity.Error);
            foreach (var error in result.Errors)
            {
                Snackbar!.Add(error.Description, Severity.Error);
            }
        }
    }

    /// <summary>
    /// Get the current HashSet of selected users, this contains only the rows that were visible on the
    /// page when the last user selection was done. It synchronizes a last known selection, though it may vary from
    /// reality, the user is not supposed to be able to "select" records they do not see as that could be confusing.
    /// </summary>
    /// <returns>A non-reactive list of ApplicationUser</returns>
    public async Task<List<ApplicationUser>> SelectedItems()
    {
        var returnedUsers = new List<ApplicationUser>();
        foreach (var row in DataGrid!.SelectedItems)
        {
            // Each selected row gets its own short-lived context, which is disposed when the loop
            // iteration ends.
            await using var context = await ContextFactory!.CreateDbContextAsync();
            var user = await context!.Users.Where(user => user.Id == row.Id).FirstOrDefaultAsync();
            if (user is null)
            {
                Snackbar!.Add($"User with id {row.Id} no longer exists in the database.", Severity.Error);
                continue;
            }
            returnedUsers.Add(user!);
        }

        return returnedUsers;
    }

    /// <summary>
    /// Programmatically set the list of selected items.
    /// </summary>
    /// <param name="usersToSelect"> A list of users to set as selected elements</param>
    public async Task SetSelectedItemsAsync(IEnumerable<ApplicationUser> usersToSelect)
    {
        await using var context = await ContextFactory!.CreateDbContextAsync();
        // The projection is lazy. Role lookups run while the HashSet is being filled, and the
        // context has to stay open until then.
        var rowElementsToSelect = usersToSelect.Select(user =>
            {
                return new UserDto
                {
                    Id = user.Id,
                    Username = user.UserName!,
                    Roles = context!.UserRoles.Where(userRole => userRole.UserId == user.Id).Join(context.Roles, userRole => userRole.RoleId, role => role.Id, (userRole, role) => role.Name!).ToList()
                };
            });
        // The set uses the id comparer, so these new objects match the grid rows that share the
        // same ids.
        _selectedItems = new HashSet<UserDto>(rowElementsToSelect, _comparer);

        StateHasChanged();
    }

    public void ClearSelected()
    {
        // A new empty set is assigned, and it keeps the id comparer so later selections still
        // match by id.
        _selectedItems = new HashSet<UserDto>(_comparer);
    }
}
