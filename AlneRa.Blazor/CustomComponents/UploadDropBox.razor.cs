/*
 * Lets the user pick files in the browser, writes each one to the configured upload folder under a
 * GUID name, and records a path listing for it through the provider. Picked files collect in
 * Files. Upload stores each one not yet in _fileToDiskPath, adds it to that map, and passes the
 * new listings to FilesUploaded. ClearAsync asks for confirmation, then deletes the disk files and
 * listings for both this session's uploads and ExistingFiles, resets local state and raises
 * ClearClicked. UploadsComplete turns false when files are picked, and true after a clear or once
 * every picked file is stored.
 */
namespace AlneRa.Blazor.CustomComponents;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MudBlazor;
using AlneRa.Blazor.Config;
using AlneRa.DataAccess;

public partial class UploadDropBox
{
    /// <summary>
    /// Holds the drop area's CSS classes. SetDragClass appends a primary border and ClearDragClass
    /// restores the default.
    /// </summary>
    private string _dragClass = DefaultDragClass;

    public readonly List<IBrowserFile> Files = [];
    /// <summary>
    /// Keyed by the browser file instance, so Upload skips a file it has already stored and
    /// ClearAsync knows which disk copies and listings to remove.
    /// </summary>
    private readonly Dictionary<IBrowserFile, string> _fileToDiskPath = [];

    public bool UploadsComplete { get; set; } = true;

    [Parameter]
    public List<FilePathListing> ExistingFiles { get; set; } = [];

    [Parameter]
    public EventCallback<List<FilePathListing>> FilesUploaded { get; set; }

    [Parameter]
    public EventCallback ClearClicked { get; set; }

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private ILogger<UploadDropBox> _logger { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IFilePathListingProvider PathProvider { get; set; } = null!;

    [Inject]
    private IOptions<FileUploadOptions> _options { get; set; } = null!;

    protected override Task OnParametersSetAsync() { return base.OnParametersSetAsync(); }

    private async Task ClearAsync()
    {
        bool? confirmed = await DialogService.ShowMessageBox(
            new MessageBoxOptions
            {
                Message = "Are you sure you want to clear files? You will loose all changes.",
                Title = "Clear Files",
                CancelText = "Cancel",
                YesText = "Clear",
            });

        // A null result from a dismissed dialog counts as not confirmed.
        if (!(confirmed ?? false))
        {
            return;
        }

        foreach (KeyValuePair<IBrowserFile, string> pair in _fileToDiskPath)
        {
            // Each file has its own try block, so one failed deletion is logged and reported
            // without stopping the remaining ones.
            try
            {
                FileInfo targetFile = new(pair.Value);
                if (targetFile.Exists)
                {
                    targetFile.Delete();
                }

                await PathProvider.DeleteFilePathListingAsync(pair.Key.Name, pair.Value);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting file {FileName}", pair.Key.Name);
                Snackbar.Add($"Error cleaning up file: {pair.Key.Name}", Severity.Warning);
            }
        }

        // These files are deleted from disk and from the provider, but the ExistingFiles list
        // itself is not emptied here.
        foreach (FilePathListing listing in ExistingFiles)
        {
            try
            {
                FileInfo targetFile = new(listing.Path);
                if (targetFile.Exists)
                {
                    targetFile.Delete();
                }

                await PathProvider.DeleteFilePathListingAsync(listing.OriginalName, listing.Path);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting file {FileName}", listing.Path);
                Snackbar.Add($"Error cleaning up file: {listing.OriginalName}", Severity.Warning);
            }
        }

        // Resetting both the map and the pending list leaves nothing for a later Upload to skip or
        // store.
        _fileToDiskPath.Clear();
        
        Files.Clear();
        await (_fileUpload?.ClearAsync() ?? Task.CompletedTask); // also updates the UI
        ClearDragClass();
        
        UploadsComplete = true;
        await ClearClicked.InvokeAsync();
    }

    /// <summary>
    /// Does nothing while the upload component reference is not yet bound.
    /// </summary>
    private Task OpenFilePickerAsync() => _fileUpload?.OpenFilePickerAsync() ?? Task.CompletedTask;

    private async Task OnInputFileChanged(InputFileChangeEventArgs e)
    {
        ClearDragClass();

        // Files are appended rather than replaced, so repeated picks accumulate. Blazor throws if
        // more than MaxFileCount files arrive in one pick.
        Files.AddRange(e.GetMultipleFiles(_options.Value.MaxFileCount));
        UploadsComplete = false;

        await InvokeAsync(StateHasChanged);
    }

    private async Task Upload()
    {
        if (!Files.Any())
        {
            Snackbar.Add("No files to upload.", Severity.Warning);
            return;
        }

        // Changes the position on the shared snackbar configuration, so it also applies to later
        // messages.
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;

        List<FilePathListing> fileListings = [];
        foreach (IBrowserFile file in Files)
        {
            if (_fileToDiskPath.ContainsKey(file))
            {
                continue;
            }

            try
            {
                // Keeps only the extension of the original name, so two files both named
                // "report.pdf" get distinct names ending in ".pdf" on disk.
                string diskFileName = $"{Guid.NewGuid()}{Path.GetExtension(file.Name)}";
                string destinationPath = Path.Combine(_options.Value.UploadFolderPath, diskFileName);

                // Reading more than MaxUploadSizeBytes makes the copy fail. The catch block
                // reports that file and leaves it out of _fileToDiskPath.
                await using Stream browserUploadStream = file.OpenReadStream(_options.Value.MaxUploadSizeBytes, CancellationToken.None);
                await using FileStream outFileStream = new(destinationPath, FileMode.Create);
                await browserUploadStream.CopyToAsync(outFileStream);

                // The file is recorded only after the copy succeeds, so a failed file is attempted
                // again on the next Upload.
                _fileToDiskPath.Add(file, destinationPath);
                
                FilePathListing fileListing = new()
                {
                    Path = destinationPath, 
                    OriginalName = Path.GetFileName(file.Name),
                };
                
                fileListings.Add(fileListing);
                await PathProvider.CreateFilePathListingAsync(fileListing);
                
                Snackbar.Add($"Uploaded {file.Name}", Severity.Success);
                // Complete only once every picked file is stored, so a failed one keeps it false.
                UploadsComplete = Files.All(_fileToDiskPath.ContainsKey);
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error uploading file {file.Name}: {ex.Message}", Severity.Error);
            }
        }
        
        // Raised even when every file failed or was skipped. The list holds only the files stored
        // by this call and may be empty.
        await FilesUploaded.InvokeAsync(fileListings);
    }

    private const string DefaultDragClass = "relative rounded-lg border-2 border-dashed pa-4 mt-4 mud-width-full mud-height-full";
    private MudFileUpload<IReadOnlyList<IBrowserFile>>? _fileUpload;
    private void SetDragClass() => _dragClass = $"{DefaultDragClass} mud-border-primary";

    private void ClearDragClass() => _dragClass = DefaultDragClass;

    public int SelectedFileCount => Files.Count;

    /// <summary>
    /// Matches by name and removes at most the first match from each list. It leaves the disk
    /// files, provider listings and _fileToDiskPath untouched.
    /// </summary>
    public void RemoveFile(string filename)
    {
        FilePathListing? existingFile = ExistingFiles.Where(
            f => f.OriginalName == filename).FirstOrDefault();
        if (existingFile is not null)
        {
            ExistingFiles.Remove(existingFile);
        }

        IBrowserFile? pendingFile = Files.Where(
            f => f.Name == filename).FirstOrDefault();
        if (pendingFile is not null)
        {
            Files.Remove(pendingFile);
        }
    }
}
