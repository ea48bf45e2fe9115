/*
 * Code-behind for a Blazor card that edits one archive entry's validation model and reports
 * changes to its parent. Most handlers update the model or an input buffer and then raise
 * ModelChanged with the same Model instance. OnInputsChanged runs data-annotation validation and
 * then raises InputsChanged. The file list is rebuilt around MainFilePath, dates and typed values
 * are added to chip containers, and deletion passes the entry's index upward. The chip container
 * fields start as null! and must be assigned before the chip handlers run.
 */
using System.ComponentModel.DataAnnotations;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using AlneRa.Blazor.Components.CustomComponents;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.Components.Pages.Administration.ArchiveItems;

public partial class ArchiveEntryCreatorCard : ComponentBase
{
    [Parameter]
    required public FilePathListing MainFilePath { get; set; }

    [Parameter]

    public EventCallback<ArtifactEntryValidationModel> ModelChanged { get; set; }

    [Parameter]

    public EventCallback InputsChanged { get; set; }

    [Parameter]

    public required int ArtifactEntryIndex { get; set; }

    [Parameter]

    public EventCallback<int> OnEntryDeletedClicked { get; set; }


    private string _tagsInputValue { get; set; } = "";
    private DateTime? _associatedDateInputValue { get; set; }

    /// <summary>
    /// Set only by OnInputsChanged, so it stays false until the first validation.
    /// </summary>
    public bool IsValid { get; set; }

    public List<ValidationResult> ValidationResults { get; private set; } = [];


    [Parameter]
    required public ArtifactEntryValidationModel Model { get; set; } = new() { StorageLocation = "hello", Title = "Hello" };

    [Inject]
    private IListedNameProvider ListedNameProvider { get; set; } = null!;


    [Inject]
    private IArtifactTypeProvider TypesProvider { get; set; } = null!;

    [Inject]
    private IArchiveEntryTagProvider TagsProvider { get; set; } = null!;

    [Inject]
    private IArtifactStorageLocationProvider StorageLocationProvider { get; set; } = null!;

    [Inject]
    private IArtifactDefectProvider DefectsProvider { get; set; } = null!;

    [Inject]
    private ArtifactEntrySharedHelpers Helpers { get; set; } = null!;

    public async Task OnInputsChanged()
    {
        // TryValidateObject appends to the list it is given, so the list is cleared first to keep
        // only this run's results.
        ValidationResults.Clear();
        var validationContext = new ValidationContext(Model);


        // Passing true checks every validation attribute, not only Required, and IsValid mirrors
        // whether ValidationResults ended up empty.
        IsValid = Validator.TryValidateObject(Model, validationContext, ValidationResults, true);

        await InputsChanged.InvokeAsync();
        return;
    }


    private async Task OnFilesUploaded(List<FilePathListing> filePathListings)
    {
        // Uploads replace earlier ones instead of piling up: with a main file and two uploads,
        // Files holds three items, main file first.
        if (MainFilePath is not null)
        {
            Model.Files = [MainFilePath];
        }
        else
        {
            Model.Files = [];
        }

        Model.Files.AddRange(filePathListings);
    }

    private async Task OnFilesCleared()
    {
        // Clearing keeps the main file if there is one, so it survives a reset of the uploaded
        // files.
        if (MainFilePath is not null)
        {
            Model.Files = [MainFilePath];
        }
        else
        {
            Model.Files = [];
        }
    }



    private Task OnDefectsValueChanged(string text)
    {
        // Only the text buffer changes here; the parent is still notified with the unchanged
        // Model.
        _defectsInputValue = text;

        return ModelChanged.InvokeAsync(Model);
    }

    private Task OnTagsInputTextChanged(string text)
    {
        _tagsInputValue = text;

        return ModelChanged.InvokeAsync(Model);
    }

    private Task OnListedNamesTextChanged(string text)
    {
        _listedNamesInputValue = text;
        return ModelChanged.InvokeAsync(Model);
    }


    private string _listedNamesInputValue { get; set; } = "";

    private string _defectsInputValue = "";

    private ArtifactEntry _associatedArtifactValue = null!;

    private Task OnAssociatedArtifactChanged(ArtifactEntry artifact)
    {
        // A null artifact leaves the previous value in place, yet ModelChanged is raised in both
        // branches.
        if (artifact != null)
        {
            _associatedArtifactValue = artifact;
            return ModelChanged.InvokeAsync(Model);
        }

        return ModelChanged.InvokeAsync(Model);
    }

    private string _artifactTextContent = "";

    private Task OnArtifactTextContentChanged(string value)
    {
        Model.FileTextContent = value;
        return ModelChanged.InvokeAsync(Model);
    }


    #region ChipContainer Specific functionality


    private ChipContainer<string> _tagsChipContainer = null!;

    private ChipContainer<DateTime> _associatedDatesChipContainer = null!;

    private ChipContainer<string> _listedNamesChipContainer = null!;

    private ChipContainer<string> _defectsChipContainer = null!;

    private ChipContainer<ArtifactEntry> _associatedArtifactsChipContainer = null!;

    public async Task HandleChipContainerEnter<Type>(KeyboardEventArgs args, ChipContainer<Type> container, Type value, Action resetInputAction)
    {
        // Other keys are ignored, so typing only updates the input until Enter is pressed.
        if (args.Key == "Enter")
        {
            await container.AddItem(value);


            // resetInputAction may be null, in which case the input keeps its text.
            resetInputAction?.Invoke();

            // Re-render before notifying the parent so the cleared input and the new chip show up.
            StateHasChanged();

            await ModelChanged.InvokeAsync(Model);
        }
    }

    public async Task HandleAssociatedDateChipContainerAdd(MouseEventArgs args)
    {
        if (_associatedDateInputValue != null)
        {
            // SpecifyKind relabels without converting: a picked 10:00 stays 10:00 and is marked as
            // UTC. Unlike the Enter handler, this path does not raise ModelChanged.
            DateTime utcDate = DateTime.SpecifyKind(_associatedDateInputValue.Value, DateTimeKind.Utc);


            await _associatedDatesChipContainer.AddItem(utcDate);
            _associatedDateInputValue = null;
        }
    }
    #endregion

    private async Task OnDeleteEntryClicked(MouseEventArgs args)
    {
        // Sends this card's index so the parent knows which entry to remove.
        await OnEntryDeletedClicked.InvokeAsync(ArtifactEntryIndex);
    }
}
