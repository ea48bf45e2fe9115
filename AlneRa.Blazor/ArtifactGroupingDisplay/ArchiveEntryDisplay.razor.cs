/*
 * Code-behind for a Blazor component showing one artifact entry, where a download click reads the
 * listed file from the server's disk and passes it to a JavaScript function that delivers it under
 * its original name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.IO;
using System.Threading.Tasks;

namespace AlneRa.Blazor.ArtifactGroupingDisplay;

public partial class ArchiveEntryDisplay
{
    [Parameter]
    public required AlneRa.DataAccess.ArtifactEntry ArtifactEntry { get; set; }

    [Inject]
    ISnackbar Snackbar { get; set; } = null;

    [Inject]
    Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = null;

    private async Task OnFileDownloadClicked(AlneRa.DataAccess.FilePathListing file)
    {
        try
        {
            // Read the file as bytes
            var fileBytes = await File.ReadAllBytesAsync(file.Path);
            
            var mimeType = "";
            
            // The whole file sits in server memory and crosses JS interop as one base64 string.
            await JSRuntime.InvokeVoidAsync("downloadFileFromBytes", file.OriginalName, mimeType, Convert.ToBase64String(fileBytes));
        }
        catch (Exception ex)
        {
            // The user is told of the failure before the exception propagates to the caller.
            Snackbar.Add("Failed to download file " + file.OriginalName, Severity.Error);

            throw ex;
        }
    }
}
