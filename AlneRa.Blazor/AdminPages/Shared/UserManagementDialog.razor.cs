/*
 * Dialog component that receives a user DTO to edit and a flag that separates updating from
 * creating.
 */
using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public partial class UserManagementDialog : ComponentBase
    {
        [Parameter] public UserDto Model { get; set; }
        [Parameter] public bool IsUpdate { get; set; } = false;
    }
}
