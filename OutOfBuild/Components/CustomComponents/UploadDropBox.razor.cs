/*
 * Lets a user pick or drop files, then stores them on the server and records each one through the
 * file-listing provider. Picked files accumulate in Files. Upload writes each file not yet in
 * _fileToDiskPath to UploadFolderPath under a fresh GUID name, records the mapping and a listing,
 * and passes the parent only that call's new listings through FilesUploaded. ClearAsync deletes
 * the files and listings of both this session's uploads and ExistingFiles, resets the state and
 * raises ClearClicked. The chips and the warning text compare Files with _fileToDiskPath to show
 * which picks are still pending.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AlneRa.DataAccess;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MudBlazor;

namespace AlneRa.Blazor.Components.CustomComponents;

/// <summary>
/// Drag and drop box for file uploading.
/// </summary>
public class UploadDropBox : ComponentBase
{
    /// <summary>
    /// Base classes for the drop area. SetDragClass appends mud-border-primary to them and
    /// ClearDragClass restores them.
    /// </summary>
    private const string DefaultDragClass = "relative rounded-lg border-2 border-dashed pa-4 mt-4 mud-width-full mud-height-full";

    [Inject]
    private ILogger<UploadDropBox> _logger { get; set; } = null!;
    
    [Inject] 
    private ISnackbar Snackbar { get; set; } = null!;
    
    [Inject] 
    private IFilePathListingProvider PathProvider { get; set; } = null!;
    
    [Inject] 
    private IOptions<FileUploadOptions> _options { get; set; } = null!;

    /// <summary>
    /// Read when the activator paper renders, so a handler that changes it takes effect on the
    /// re-render that its EventCallback triggers.
    /// </summary>
    private string _dragClass = DefaultDragClass;
    /// <summary>
    /// Assigned by the reference capture during render, so it is null until the first render.
    /// Callers use ?. so a call before then does nothing.
    /// </summary>
    private MudFileUpload<IReadOnlyList<IBrowserFile>> _fileUpload = null!;
    /// <summary>
    /// Every file picked since the last clear, uploaded or not. New selections are appended, never
    /// replaced.
    /// </summary>
    public readonly List<IBrowserFile> Files = [];
    /// <summary>
    /// Maps each IBrowserFile instance already written to disk to its full destination path. Being
    /// in this map is what marks a file as uploaded: Upload skips it, and the chip colour and the
    /// warning text depend on it.
    /// </summary>
    private readonly Dictionary<IBrowserFile, string> _fileToDiskPath = [];
    
    /// <summary>
    /// If there are unsubmitted file uploads, then this should be false
    /// </summary>
    public bool UploadsComplete { get; set; } = true;
    
    /// <summary>
    /// Listings stored earlier. They are only shown and deleted here, never re-uploaded, and
    /// ClearAsync does not empty this list.
    /// </summary>
    [Parameter]
    public List<FilePathListing> ExistingFiles { get; set; } = [];

    /// <summary>
    /// Receives the listings built in one Upload call. Files skipped as already uploaded are not
    /// included, so the list may be empty.
    /// </summary>
    [Parameter]
    public EventCallback<List<FilePathListing>> FilesUploaded { get; set; }
    
    [Parameter]
    public EventCallback ClearClicked { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The input class stretches the native file input over the whole drop area with opacity 0
        // and a high z-index, so a drop or click anywhere on the paper lands on the input.
        builder.AddMarkupContent(0, "<style>\r\n    .file-upload-input {\r\n        position: absolute;\r\n        width: 100%;\r\n        height: 100%;\r\n        overflow: hidden;\r\n        z-index: 10;\r\n        opacity: 0;\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenComponent<MudStack>(1);
        builder.AddComponentParameter(2, "Style", "width: 100%");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudFileUpload<IReadOnlyList<IBrowserFile>>>(4);
            stackBuilder.AddComponentParameter(5, "OnFilesChanged", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
            stackBuilder.AddComponentParameter(6, "AppendMultipleFiles", true);
            // Limits one selection, matching the cap passed to GetMultipleFiles in
            // OnInputFileChanged.
            stackBuilder.AddComponentParameter(7, "MaximumFileCount", _options.Value.MaxFileCount);
            stackBuilder.AddComponentParameter(8, "Hidden", false);
            stackBuilder.AddComponentParameter(9, "InputClass", "file-upload-input");
            stackBuilder.AddComponentParameter(10, "tabindex", "-1");
            // Drop, leave and end all restore the default class; only enter highlights the border.
            stackBuilder.AddComponentParameter(11, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
            stackBuilder.AddComponentParameter(12, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, SetDragClass));
            stackBuilder.AddComponentParameter(13, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
            stackBuilder.AddComponentParameter(14, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
            stackBuilder.AddAttribute(15, "ActivatorContent", (RenderFragment)(activatorBuilder =>
            {
                activatorBuilder.OpenComponent<MudPaper>(16);
                activatorBuilder.AddComponentParameter(17, "Outlined", true);
                activatorBuilder.AddComponentParameter(18, "Class", _dragClass);
                activatorBuilder.AddComponentParameter(19, "Style", "height: 150px; display: flex; flex-direction: column; position: relative;");
                activatorBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenElement(21, "div");
                    paperBuilder.AddAttribute(22, "class", "d-flex align-center justify-center pa-4");
                    paperBuilder.AddAttribute(23, "style", "flex-shrink: 0;");
                    paperBuilder.OpenComponent<MudText>(24);
                    paperBuilder.AddComponentParameter(25, "Typo", Typo.h6);
                    paperBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(27, "\r\n                        Drag and drop files here or click\r\n                    ");
                    }));
                    paperBuilder.CloseComponent();
                    paperBuilder.CloseElement();
                }));
                activatorBuilder.CloseComponent();
            }));
            stackBuilder.AddComponentReferenceCapture(28, value => _fileUpload = (MudFileUpload<IReadOnlyList<IBrowserFile>>)value);
            stackBuilder.CloseComponent();

            if (Files.Any() || ExistingFiles.Any())
            {
                stackBuilder.OpenComponent<MudPaper>(29);
                stackBuilder.AddComponentParameter(30, "Style", "max-height: 150px; overflow-y: auto;");
                stackBuilder.AddComponentParameter(31, "Outlined", true);
                stackBuilder.AddComponentParameter(32, "Class", "pa-4");
                stackBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(chipBuilder =>
                {
                    foreach (var file in Files)
                    {
                        // Success for files already in _fileToDiskPath, Warning for picks not yet
                        // written to disk.
                        Color chipColor = _fileToDiskPath.ContainsKey(file) ? Color.Success : Color.Warning;
                        chipBuilder.OpenComponent<MudChip<string>>(34);
                        chipBuilder.AddComponentParameter(35, "Color", chipColor);
                        chipBuilder.AddComponentParameter(36, "Text", file.Name);
                        chipBuilder.AddComponentParameter(37, "tabindex", "-1");
                        chipBuilder.CloseComponent();
                    }

                    // Earlier listings are always shown as Success, since they are already stored.
                    foreach (var listing in ExistingFiles)
                    {
                        chipBuilder.OpenComponent<MudChip<string>>(38);
                        chipBuilder.AddComponentParameter(39, "Color", Color.Success);
                        chipBuilder.AddComponentParameter(40, "Text", listing.OriginalName);
                        chipBuilder.AddComponentParameter(41, "tabindex", "-1");
                        chipBuilder.CloseComponent();
                    }
                }));
                stackBuilder.CloseComponent();
            }

            stackBuilder.OpenComponent<MudToolBar>(42);
            stackBuilder.AddComponentParameter(43, "Gutters", false);
            stackBuilder.AddComponentParameter(44, "Class", "relative d-flex justify-end gap-4");
            stackBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(toolBarBuilder =>
            {
                toolBarBuilder.OpenComponent<MudButton>(46);
                toolBarBuilder.AddComponentParameter(47, "Color", Color.Primary);
                toolBarBuilder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFilePickerAsync));
                toolBarBuilder.AddComponentParameter(49, "Variant", Variant.Filled);
                toolBarBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(51, "\r\n            Open file picker\r\n        ");
                }));
                toolBarBuilder.CloseComponent();
                toolBarBuilder.AddMarkupContent(52, "\r\n        ");
                toolBarBuilder.OpenComponent<MudButton>(53);
                toolBarBuilder.AddComponentParameter(54, "Color", Color.Primary);
                // Upload and Clear are both disabled while Files is empty, so Clear cannot be
                // pressed when only ExistingFiles are shown.
                toolBarBuilder.AddComponentParameter(55, "Disabled", !Files.Any());
                toolBarBuilder.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Upload));
                toolBarBuilder.AddComponentParameter(57, "Variant", Variant.Filled);
                toolBarBuilder.AddAttribute(58, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(59, "\r\n            Upload\r\n        ");
                }));
                toolBarBuilder.CloseComponent();
                toolBarBuilder.AddMarkupContent(60, "\r\n        ");
                toolBarBuilder.OpenComponent<MudButton>(61);
                toolBarBuilder.AddComponentParameter(62, "Color", Color.Error);
                toolBarBuilder.AddComponentParameter(63, "Disabled", !Files.Any());
                toolBarBuilder.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                toolBarBuilder.AddComponentParameter(65, "Variant", Variant.Filled);
                toolBarBuilder.AddAttribute(66, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(67, "\r\n            Clear\r\n        ");
                }));
                toolBarBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();

            // The map's keys are always a subset of Files, so the counts differ exactly when some
            // pick is unwritten. For example, three picked and two stored gives 3 != 2 and shows
            // the notice; after a full upload or a clear the counts match.
            if (Files.Count != _fileToDiskPath.Count)
            {
                stackBuilder.OpenComponent<MudText>(68);
                stackBuilder.AddComponentParameter(69, "Color", Color.Error);
                stackBuilder.AddComponentParameter(70, "Align", Align.Right);
                stackBuilder.AddAttribute(71, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(72, "*Files must be uploaded");
                }));
                stackBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override Task OnParametersSetAsync()
    {
        // Requests a render whenever the parent supplies parameters, so the ExistingFiles chips
        // follow the latest list.
        StateHasChanged();
        return base.OnParametersSetAsync();
    }

    /// <summary>
    /// Clears all files being displayed (all files still uploaded will be removed).
    /// </summary>
    private async Task ClearAsync()
    {
        // Each deletion has its own try, so one failure is logged and shown as a toast while the
        // remaining files are still processed.
        foreach (var pair in _fileToDiskPath)
        {
            try
            {
                var targetFile = new FileInfo(pair.Value);
                if (targetFile.Exists)
                {
                    targetFile.Delete();
                }

                // Runs only after the disk delete succeeds. If deleting the file throws, the
                // listing for that file is left in place.
                await PathProvider.DeleteFilePathListingAsync(pair.Key.Name, pair.Value);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting file {FileName}", pair.Key.Name);
                Snackbar.Add($"Error cleaning up file: {pair.Key.Name}", Severity.Warning);
            }
        }

        foreach (var listing in ExistingFiles)
        {
            try
            {
                var targetFile = new FileInfo(listing.Path);
                if (targetFile.Exists)
                {
                    targetFile.Delete();
                }

                await PathProvider.DeleteFilePathListingAsync(listing.OriginalName, listing.Path);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting file {listing.Path}");
                Snackbar.Add($"Error cleaning up file: {listing.OriginalName}", Severity.Warning);
            }
        }

        // Tracking is reset even for files whose deletion failed, so they are no longer shown or
        // retried.
        _fileToDiskPath.Clear();
        Files.Clear();
        // Clears the upload control's own file list as well. This is skipped when the reference
        // was never captured.
        await (_fileUpload?.ClearAsync() ?? Task.CompletedTask);
        ClearDragClass();
        UploadsComplete = true;
        // Raised last, after local state is reset, so the parent sees an emptied component.
        await ClearClicked.InvokeAsync();
    }
    
    /// <summary>
    /// Opens the browser picker through the captured control. Before the first render there is no
    /// control, and the call completes at once.
    /// </summary>
    private Task OpenFilePickerAsync() => 
        _fileUpload?.OpenFilePickerAsync() ?? Task.CompletedTask;

    /// <summary>
    /// The total number of files which will be uploaded
    /// </summary>
    public int SelectedFileCount => Files.Count;

    /// <summary>
    /// Runs for each selection or drop. GetMultipleFiles throws when one change holds more than
    /// MaxFileCount files, but that cap applies per event, so Files can grow past it over several
    /// picks.
    /// </summary>
    private void OnInputFileChanged(InputFileChangeEventArgs e)
    {
        ClearDragClass();
        Files.AddRange(e.GetMultipleFiles(_options.Value.MaxFileCount));
        // Any new pick means at least one file is unwritten, so completion stays false until
        // Upload stores them all.
        UploadsComplete = false;
        StateHasChanged();
    }

    /// <summary>
    /// Uploads the selected files to the UploadFolderPath, assigning each a random name.
    /// </summary>
    private async Task Upload()
    {
        if (!Files.Any())
        {
            Snackbar.Add($"No files to upload.", Severity.Warning);
            return;
        }
        // The position is set on the service's configuration, not on these toasts, so it persists
        // after Upload returns.
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter; // All toasts come in from the top-center
        List<FilePathListing> fileListings = [];
        
        foreach (var file in Files)
        {
            if (_fileToDiskPath.ContainsKey(file)) // We have already uploaded this file.
            {
                continue;
            }
            try
            {
                // For example, a pick named report.pdf is stored as a new GUID followed by .pdf,
                // and a name with no extension gets the bare GUID, so the user's name never
                // becomes part of the disk path.
                string diskFileName = $"{Guid.NewGuid()}{Path.GetExtension(file.Name)}";
                string destinationPath = Path.Combine(_options.Value.UploadFolderPath, diskFileName);
                
                // Reading more than MaxUploadSizeBytes from the browser stream throws. The catch
                // handles it and the file stays out of _fileToDiskPath.
                await using var browserUploadStream = file.OpenReadStream(_options.Value.MaxUploadSizeBytes);
                await using var outFileStream = new FileStream(destinationPath, FileMode.Create);
                
                await browserUploadStream.CopyToAsync(outFileStream); // Copy the file to the disk
                // Added only after the copy finishes, so a failed copy leaves the file pending and
                // a later Upload tries it again.
                _fileToDiskPath.Add(file, destinationPath);
                
                // OriginalName keeps only the file-name part of the browser-supplied name.
                // ClearAsync passes it back when deleting the listing.
                var fileListing = new FilePathListing()
                {
                    Path = destinationPath,
                    OriginalName = Path.GetFileName(file.Name)
                };
                // The listing joins the result list before the database call, so it is reported to
                // the parent even if that call throws.
                fileListings.Add(fileListing);
                await PathProvider.CreateFilePathListingAsync(fileListing); // Add the file to the database
                
                Snackbar.Add($"Uploaded {file.Name}", Severity.Success);
                // Complete only once every picked file is stored, so a failed one keeps it false.
                UploadsComplete = Files.All(_fileToDiskPath.ContainsKey);
            }
            catch (Exception ex)
            {
                // A failure only shows a toast. The loop moves on to the next file, and
                // UploadsComplete keeps its last value.
                Snackbar.Add($"Error uploading file {file.Name}: {ex.Message}", Severity.Error);
            }
        }

        // Invoked even when nothing new was written in this pass.
        await FilesUploaded.InvokeAsync(fileListings);
    }
    
    private void SetDragClass() =>
        _dragClass = $"{DefaultDragClass} mud-border-primary";

    private void ClearDragClass() =>
        _dragClass = DefaultDragClass;
}
