/*
 * Fallback viewer for extensions with no registered viewer, taking the parameters every viewer
 * receives.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using AlneRa.DataAccess;

namespace AlneRa.FileViewer.FileViewers;

public partial class UnsupportedFileViewer : ComponentBase, IFileViewer
{
    [Parameter] public required FilePathListing File { get; set; }
    [Parameter]  public EventCallback<int> OnHeightMeasured { get; set; }
}
