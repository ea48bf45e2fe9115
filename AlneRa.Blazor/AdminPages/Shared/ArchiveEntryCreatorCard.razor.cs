/*
 * Renders an editing card for one archive entry, built in code from MudBlazor components that are
 * bound to the Model parameter. Title, numbering, description, storage location and type edits
 * write into Model and then call OnInputsChanged. That method re-runs data-annotation validation
 * into ValidationResults and IsValid, then raises InputsChanged. The list fields use ChipContainer
 * components: their input boxes hold a pending value in a private field until Enter or the "+"
 * button adds it through a container reference captured during rendering. Model.Files is kept as a
 * main file at index 0 followed by extra files. OnParametersSetAsync splits the list into
 * MainFilePath and _existingFiles, and the upload and clear handlers rebuild it in that same
 * order.
 */
using AlneRa.Blazor.CustomComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using AlneRa.DataAccess;
using static AlneRa.Blazor.CustomComponents.UploadDropBox;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Web;

namespace AlneRa.Blazor.AdminPages.Shared;

/// <summary>
/// Besides its parameters, the component holds the pending input values and the child references
/// captured while rendering, which the key and click handlers need in order to add chips.
/// </summary>
public class ArchiveEntryCreatorCard : ComponentBase
{
    /// <summary>
    /// MudBlazor's delete icon (SVG path markup), passed as the button's start icon.
    /// </summary>
    private const string DeleteIcon = Icons.Material.Filled.Delete;

    /// <summary>
    /// OnParametersSetAsync overwrites this with Model.Files[0] whenever Files has items, so a
    /// value passed by the parent is replaced. The upload and clear handlers put it back at index
    /// 0. When it is null, those handlers start from an empty file list.
    /// </summary>
    [Parameter]
    public AlneRa.DataAccess.FilePathListing MainFilePath { get; set; }

    /// <summary>
    /// The parent's instance is changed in place by the field handlers, and ModelChanged hands the
    /// same reference back, so the parent sees each edit through the shared object.
    /// </summary>
    [Parameter]
    public required ArtifactEntryValidationModel Model { get; set; } = new ArtifactEntryValidationModel{StorageLocation="hello", Title="Hello"};

    /// <summary>
    /// Raised with the same Model reference after staged-text changes, after Enter adds a chip, and
    /// after the text contents change. The title and numbering fields raise InputsChanged instead.
    /// </summary>
    [Parameter]
    public EventCallback<ArtifactEntryValidationModel> ModelChanged { get; set; }

    /// <summary>
    /// Raised only at the end of OnInputsChanged, after IsValid and ValidationResults have been
    /// refreshed, so a listener reading them sees the current result.
    /// </summary>
    [Parameter]
    public EventCallback InputsChanged { get; set; }

    /// <summary>
    /// Sent back unchanged in OnEntryDeletedClicked, so the parent can tell which of its cards
    /// asked to be deleted.
    /// </summary>
    [Parameter]
    public required int ArtifactEntryIndex { get; set; }

    /// <summary>
    /// Carries the card's index and the main file's OriginalName, or an empty string when there is
    /// no main file.
    /// </summary>
    [Parameter]
    public EventCallback<(int ArtifactEntryIndex, string filename)> OnEntryDeletedClicked { get; set; }

    /// text to add a new tag to the Tags list
    private string _tagsInputValue { get; set; } = "";

    /// text to add a new listed name to the ListedNames list
    private string _listedNamesInputValue { get; set; } = "";

    /// text to add a new date to the AssociatedDates
    private DateTime? _associatedDateInputValue { get; set; }

    /// text to add a new defect to the Defects
    private string _defectsInputValue = "";

    /// text to add a new artifact to the associated artifacts
    private ArtifactEntry _associatedArtifactValue = null;

    private string _artifactTextContent = "";
    
    /// <summary>
    /// Starts false and changes only in OnInputsChanged, so a card with untouched fields reports
    /// invalid even when its model would pass validation.
    /// </summary>
    public bool IsValid { get; set; } = false;

    /// <summary>
    /// The same list instance is cleared and refilled on each validation. Only the component can
    /// replace it; the parent only reads it.
    /// </summary>
    public List<System.ComponentModel.DataAnnotations.ValidationResult> ValidationResults { get; private set; } = new List<System.ComponentModel.DataAnnotations.ValidationResult>();

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can match frames between renders.
    /// The helper calls take one number each and open a region, so the 0 to 4 numbers inside them
    /// do not clash with this method's numbers. The gaps between sections leave room for those
    /// helpers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4 ma-2 rounded");
        builder.AddComponentParameter(2, "Elevation", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(4);
            paper.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(6);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
                {
                    // The header shows the first file's original name only when the entry has
                    // files; with none, this grid item renders empty.
                    if (Model.Files.Count > 0)
                    {
                        item.OpenComponent<MudText>(8);
                        item.AddComponentParameter(9, "Typo", Typo.h6);
                        item.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, Model.Files[0].OriginalName)));
                        item.CloseComponent();
                    }
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(13);
                grid.AddAttribute(14, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(15);
                    item.AddComponentParameter(16, "Variant", Variant.Filled);
                    item.AddComponentParameter(17, "StartIcon", DeleteIcon);
                    item.AddComponentParameter(18, "Color", Color.Error);
                    // The click is routed through OnDeleteEntryClicked, which only reports the
                    // request; the card does not remove anything itself.
                    item.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteEntryClicked));
                    item.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, "Delete")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();

            // One alert is drawn per result from the last OnInputsChanged call; fields that do not
            // call it, such as Quantity, leave these alerts stale. The region keeps a change in their
            // number from re-creating the fields after them (the typed text would lose its focus).
            paper.OpenRegion(21);
            foreach (var error in ValidationResults)
            {
                paper.OpenComponent<MudAlert>(22);
                paper.AddComponentParameter(23, "Severity", Severity.Error);
                paper.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, error.ErrorMessage)));
                paper.CloseComponent();
            }
            paper.CloseRegion();

            AddSectionTitle(paper, 26, "Archive Item Title");
            AddDivider(paper, 33);
            paper.OpenComponent<MudTextField<string>>(36);
            // The For expression ties the field to the Title property so MudBlazor can read that
            // property's validation attributes.
            paper.AddComponentParameter(37, "For", (Expression<Func<string>>)(() => Model.Title));
            paper.AddComponentParameter(38, "Required", true);
            paper.AddComponentParameter(39, "Placeholder", "Archive Item Title");
            paper.AddComponentParameter(40, "Class", "pl-4 pr-4");
            paper.AddComponentParameter(41, "Value", Model.Title);
            paper.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
            {
                // The model is updated before validation runs, so the validator sees the text just
                // typed.
                Model.Title = value;
                await OnInputsChanged();
            }));
            paper.CloseComponent();

            AddSectionTitle(paper, 44, "Archive Item Numbering");
            AddHint(paper, 51, "Enter a unique ID for this entry");
            AddDivider(paper, 58);
            paper.OpenComponent<MudTextField<string>>(61);
            paper.AddComponentParameter(62, "For", (Expression<Func<string>>)(() => Model.ArtifactNumber));
            paper.AddComponentParameter(63, "Placeholder", "Numbering");
            paper.AddComponentParameter(64, "Value", Model.ArtifactNumber);
            paper.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
            {
                Model.ArtifactNumber = value;
                await OnInputsChanged();
            }));
            paper.CloseComponent();

            AddSectionTitle(paper, 67, "Item Description");
            AddDivider(paper, 74);
            paper.OpenComponent<MudTextField<string>>(77);
            paper.AddComponentParameter(78, "For", (Expression<Func<string>>)(() => Model.Description));
            paper.AddComponentParameter(79, "Lines", 8);
            paper.AddComponentParameter(80, "Placeholder", "Description");
            paper.AddComponentParameter(81, "Class", "pl-4 pr-4");
            paper.AddComponentParameter(82, "Value", Model.Description);
            paper.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
            {
                Model.Description = value;
                await OnInputsChanged();
            }));
            paper.CloseComponent();

            AddSectionTitle(paper, 85, "Item Quantity");
            AddDivider(paper, 92);
            paper.OpenComponent<MudNumericField<int>>(95);
            paper.AddComponentParameter(96, "Min", 0);
            paper.AddComponentParameter(97, "Value", Model.Quantity);
            // Quantity changes go straight into the model with no validation and no callback, and
            // the minimum of 0 is enforced only by the field.
            paper.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Model.Quantity = value));
            paper.CloseComponent();

            AddSectionTitle(paper, 100, "Storage Location");
            AddDivider(paper, 107);
            paper.OpenComponent<MudAutocomplete<string>>(110);
            paper.AddComponentParameter(111, "For", (Expression<Func<string>>)(() => Model.StorageLocation));
            paper.AddComponentParameter(112, "Label", "Storage Location");
            paper.AddComponentParameter(113, "Class", "pt-0 mt-0 pl-2 pr-2");
            // Suggestions come from the injected Helpers. With CoerceValue on, typed text is kept
            // as the value even when it matches no suggestion.
            paper.AddComponentParameter(114, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(Helpers.SearchStorageLocation));
            paper.AddComponentParameter(115, "CoerceValue", true);
            paper.AddComponentParameter(116, "Value", Model.StorageLocation);
            paper.AddComponentParameter(117, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
            {
                Model.StorageLocation = value;
                await OnInputsChanged();
            }));
            paper.CloseComponent();

            AddSectionTitle(paper, 119, "Artifact Type");
            AddDivider(paper, 126);
            paper.OpenComponent<MudAutocomplete<string>>(129);
            paper.AddComponentParameter(130, "For", (Expression<Func<string>>)(() => Model.Type));
            paper.AddComponentParameter(131, "Label", "Artifact Type");
            paper.AddComponentParameter(132, "Class", "pt-0 mt-0 pl-2 pr-2");
            paper.AddComponentParameter(133, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(Helpers.SearchItemTypes));
            paper.AddComponentParameter(134, "CoerceValue", true);
            // Clearable lets the user empty the type; the cleared value passes through the same
            // handler and is validated like any other edit.
            paper.AddComponentParameter(135, "Clearable", true);
            paper.AddComponentParameter(136, "Value", Model.Type);
            paper.AddComponentParameter(137, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
            {
                Model.Type = value;
                await OnInputsChanged();
            }));
            paper.CloseComponent();

            AddSectionTitle(paper, 139, "Tags");
            AddDivider(paper, 146);
            paper.OpenComponent<ChipContainer<string>>(149);
            paper.AddComponentParameter(150, "Items", Model.Tags);
            // The container's new list replaces Model.Tags, rather than the old list being edited
            // here.
            paper.AddComponentParameter(151, "ItemsChanged", EventCallback.Factory.Create<List<string>>(this, value => Model.Tags = value));
            paper.AddAttribute(152, "InputContent", (RenderFragment<ChipContainer<string>>)(context => input =>
            {
                input.OpenComponent<MudAutocomplete<string>>(153);
                // Each keystroke in the tag box revalidates the whole model, not just the tags.
                input.AddComponentParameter(154, "OnInternalInputChanged", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputsChanged));
                input.AddComponentParameter(155, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(Helpers.SearchTags));
                input.AddComponentParameter(156, "Value", _tagsInputValue);
                // Typed or picked text is only staged in _tagsInputValue; it becomes a tag when
                // Enter is handled.
                input.AddComponentParameter(157, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTagsInputTextChanged));
                // The lambda reads _tagsInputValue when the key event fires, so the chip gets the
                // text staged at that moment, and then the box is emptied through its captured
                // reference.
                input.AddComponentParameter(158, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, ev => HandleChipContainerEnter(ev, _tagsChipContainer, _tagsInputValue, () => _tagsBox.SelectOptionAsync(string.Empty))));
                input.AddComponentParameter(159, "CoerceValue", true);
                input.AddComponentParameter(160, "Placeholder", "Add Tags...");
                input.AddComponentParameter(161, "ShowProgressIndicator", true);
                // Enter is taken on key up, after the change event the browser sends with it, and the
                // reset empties the box itself, as a focused box does not take a new bound value.
                input.AddComponentReferenceCapture(163, value => _tagsBox = (MudAutocomplete<string>)value);
                input.CloseComponent();
            }));
            // The reference is assigned after this render completes, so the Enter handler can only
            // use the container once the card has rendered at least once.
            paper.AddComponentReferenceCapture(162, value => _tagsChipContainer = (ChipContainer<string>)value);
            paper.CloseComponent();

            AddSectionTitle(paper, 164, "Listed Names");
            AddHint(paper, 171, "Enter any names of the people associated with this entry.");
            AddDivider(paper, 178);
            paper.OpenComponent<ChipContainer<string>>(181);
            paper.AddComponentParameter(182, "Items", Model.ListedNames);
            paper.AddComponentParameter(183, "ItemsChanged", EventCallback.Factory.Create<List<string>>(this, value => Model.ListedNames = value));
            paper.AddAttribute(184, "InputContent", (RenderFragment<ChipContainer<string>>)(context => input =>
            {
                input.OpenComponent<MudAutocomplete<string>>(185);
                input.AddComponentParameter(186, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(Helpers.SearchListedNames));
                input.AddComponentParameter(187, "OnInternalInputChanged", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputsChanged));
                input.AddComponentParameter(188, "Value", _listedNamesInputValue);
                input.AddComponentParameter(189, "ValueChanged", EventCallback.Factory.Create<string>(this, OnListedNamesTextChanged));
                input.AddComponentParameter(190, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, ev => HandleChipContainerEnter(ev, _listedNamesChipContainer, _listedNamesInputValue, () => _listedNamesBox.SelectOptionAsync(string.Empty))));
                input.AddComponentParameter(191, "CoerceValue", true);
                input.AddComponentParameter(192, "Placeholder", "Add Listed Names...");
                input.AddComponentParameter(193, "ShowProgressIndicator", true);
                input.AddComponentReferenceCapture(195, value => _listedNamesBox = (MudAutocomplete<string>)value);
                input.CloseComponent();
            }));
            paper.AddComponentReferenceCapture(194, value => _listedNamesChipContainer = (ChipContainer<string>)value);
            paper.CloseComponent();

            AddSectionTitle(paper, 196, "Associated Dates");
            AddDivider(paper, 203);
            paper.OpenComponent<ChipContainer<DateTime>>(206);
            // Date chips show the short date in the current culture, while the list itself keeps
            // full DateTime values.
            paper.AddComponentParameter(207, "DisplayFunc", new Func<DateTime, string>(date => date.ToShortDateString()));
            paper.AddComponentParameter(208, "Items", Model.AssociatedDates);
            paper.AddComponentParameter(209, "ItemsChanged", EventCallback.Factory.Create<List<DateTime>>(this, value => Model.AssociatedDates = value));
            paper.AddAttribute(210, "InputContent", (RenderFragment<ChipContainer<DateTime>>)(context => input =>
            {
                input.OpenComponent<MudDatePicker>(211);
                // The picker refuses dates before 1 January of year 1000.
                input.AddComponentParameter(212, "MinDate", new DateTime(1000, 1, 1));
                input.AddComponentParameter(213, "Date", _associatedDateInputValue);
                // A picked date is only staged; it becomes a chip when the "+" button below is
                // clicked.
                input.AddComponentParameter(214, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _associatedDateInputValue = value));
                input.CloseComponent();
            }));
            paper.AddAttribute(215, "SubmitButton", (RenderFragment)(button =>
            {
                button.OpenComponent<MudButton>(216);
                button.AddComponentParameter(217, "Color", Color.Primary);
                button.AddComponentParameter(218, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAssociatedDateChipContainerAdd));
                button.AddAttribute(219, "ChildContent", (RenderFragment)(text => text.AddContent(220, "+")));
                button.CloseComponent();
            }));
            paper.AddComponentReferenceCapture(221, value => _associatedDatesChipContainer = (ChipContainer<DateTime>)value);
            paper.CloseComponent();

            AddSectionTitle(paper, 223, "Defects");
            AddDivider(paper, 230);
            paper.OpenComponent<ChipContainer<string>>(233);
            paper.AddComponentParameter(234, "Items", Model.Defects);
            paper.AddComponentParameter(235, "ItemsChanged", EventCallback.Factory.Create<List<string>>(this, value => Model.Defects = value));
            paper.AddAttribute(236, "InputContent", (RenderFragment<ChipContainer<string>>)(context => input =>
            {
                input.OpenComponent<MudAutocomplete<string>>(237);
                input.AddComponentParameter(238, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(Helpers.SearchDefects));
                input.AddComponentParameter(239, "OnInternalInputChanged", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputsChanged));
                input.AddComponentParameter(240, "Value", _defectsInputValue);
                input.AddComponentParameter(241, "ValueChanged", EventCallback.Factory.Create<string>(this, OnDefectsValueChanged));
                input.AddComponentParameter(242, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, ev => HandleChipContainerEnter(ev, _defectsChipContainer, _defectsInputValue, () => _defectsBox.SelectOptionAsync(string.Empty))));
                input.AddComponentParameter(243, "CoerceValue", true);
                input.AddComponentParameter(244, "Placeholder", "Add Defects...");
                input.AddComponentParameter(245, "ShowProgressIndicator", true);
                input.AddComponentReferenceCapture(247, value => _defectsBox = (MudAutocomplete<string>)value);
                input.CloseComponent();
            }));
            paper.AddComponentReferenceCapture(246, value => _defectsChipContainer = (ChipContainer<string>)value);
            paper.CloseComponent();

            AddSectionTitle(paper, 248, "Related Artifacts");
            AddHint(paper, 255, "Tag this entry with the identifier of any other entry to link them.");
            AddDivider(paper, 262);
            paper.OpenComponent<ChipContainer<ArtifactEntry>>(265);
            // Related-artifact chips are labelled by ArtifactIdentifier, while the list keeps the
            // whole ArtifactEntry objects.
            paper.AddComponentParameter(266, "DisplayFunc", new Func<ArtifactEntry, string>(artifact => artifact.ArtifactIdentifier));
            paper.AddComponentParameter(267, "Items", Model.RelatedArtifacts);
            paper.AddComponentParameter(268, "ItemsChanged", EventCallback.Factory.Create<List<ArtifactEntry>>(this, value => Model.RelatedArtifacts = value));
            paper.AddAttribute(269, "InputContent", (RenderFragment<ChipContainer<ArtifactEntry>>)(context => input =>
            {
                input.OpenComponent<MudAutocomplete<ArtifactEntry>>(270);
                input.AddComponentParameter(271, "OnInternalInputChanged", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputsChanged));
                input.AddComponentParameter(272, "Value", _associatedArtifactValue);
                input.AddComponentParameter(273, "ValueChanged", EventCallback.Factory.Create<ArtifactEntry>(this, OnAssociatedArtifactChanged));
                // For this box, Enter is taken on key down, and the reset only sets the staged
                // field back to null rather than calling the box.
                input.AddComponentParameter(274, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ev => HandleChipContainerEnter(ev, _associatedArtifactsChipContainer, _associatedArtifactValue, () => _associatedArtifactValue = null)));
                // With CoerceValue off, typed text that matches no search result does not become a
                // value, so only an entry picked from the results can be staged.
                input.AddComponentParameter(275, "CoerceValue", false);
                input.AddComponentParameter(276, "Placeholder", "Link artifact groupings...");
                input.AddComponentParameter(277, "ShowProgressIndicator", true);
                // Stored entries are offered, and shown once picked, by their ArtifactIdentifier.
                input.AddComponentParameter(278, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ArtifactEntry>>>(Helpers.SearchRelatedArtifacts));
                // The null check lets the box show an empty text once the staged value has been
                // cleared.
                input.AddComponentParameter(279, "ToStringFunc", new Func<ArtifactEntry, string>(artifact => artifact?.ArtifactIdentifier));
                input.CloseComponent();
            }));
            paper.AddComponentReferenceCapture(278, value => _associatedArtifactsChipContainer = (ChipContainer<ArtifactEntry>)value);
            paper.CloseComponent();

            AddSectionTitle(paper, 280, "Artifact Text Contents");
            AddHint(paper, 287, "Input the text transcription of the words on the artifact if applicable to aid the search engine.");
            AddDivider(paper, 294);
            paper.OpenComponent<MudTextField<string>>(297);
            paper.AddComponentParameter(298, "Value", Model.FileTextContent);
            // Text contents go straight into Model.FileTextContent and raise ModelChanged without
            // running validation.
            paper.AddComponentParameter(299, "ValueChanged", EventCallback.Factory.Create<string>(this, OnArtifactTextContentChanged));
            paper.AddComponentParameter(300, "Lines", 5);
            paper.AddComponentParameter(301, "For", (Expression<Func<string>>)(() => Model.FileTextContent));
            paper.CloseComponent();

            AddSectionTitle(paper, 303, "Additional files", padded: false);
            paper.OpenComponent<UploadDropBox>(309);
            // Uploaded listings are appended after the main file and the existing extra files.
            paper.AddComponentParameter(310, "FilesUploaded", EventCallback.Factory.Create<List<FilePathListing>>(this, OnFilesUploaded));
            // OnParametersSetAsync picks out the existing extra files.
            paper.AddComponentParameter(311, "ExistingFiles", _existingFiles);
            paper.AddComponentParameter(312, "ClearClicked", EventCallback.Factory.Create(this, OnFilesCleared));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The region gives the title's frames their own sequence numbers, so a caller reserves only
    /// one number per call. With padded set to false, the spacing class is left off; the
    /// "Additional files" title uses this.
    /// </summary>
    private static void AddSectionTitle(RenderTreeBuilder builder, int sequence, string text, bool padded = true)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        if (padded)
        {
            builder.AddComponentParameter(3, "Class", "pt-4 pb-0");
        }
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws a small secondary-colored caption under a section title, in its own region like the
    /// title helper.
    /// </summary>
    private static void AddHint(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.caption);
        builder.AddComponentParameter(2, "Color", Color.Secondary);
        builder.AddComponentParameter(3, "Class", "pb-2");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws a middle-inset divider, in its own region.
    /// </summary>
    private static void AddDivider(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDivider>(0);
        builder.AddComponentParameter(1, "DividerType", DividerType.Middle);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs on each parameter update. For example, Files [a, b, c] sets MainFilePath to a and
    /// _existingFiles to a new list [b, c]; Files [a] gives an empty extras list. When Files is
    /// null, both keep their previous values.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        if (Model != null && Model.Files != null)
        {
            if (Model.Files.Count > 1)
            {
                // GetRange copies the range into a new list, so the drop box gets its own list
                // rather than Model.Files.
                _existingFiles = Model.Files.GetRange(1, Model.Files.Count - 1);
            }
            else
            {
                _existingFiles = new List<FilePathListing>();
            }
        }

        if (Model.Files != null && Model.Files.Any())
        {
            MainFilePath = Model.Files[0];
        }

        return base.OnParametersSetAsync();
    }

    /// <summary>
    /// With validateAllProperties set to true, every validation attribute on the model's properties
    /// is checked, not only Required. The alerts are redrawn with the new results on the render
    /// that follows the event.
    /// </summary>
    public async Task OnInputsChanged()
    {
        ValidationResults.Clear();
        var validationContext = new ValidationContext(Model);
        IsValid = Validator.TryValidateObject(Model, validationContext, ValidationResults, validateAllProperties: true);
        await InputsChanged.InvokeAsync();
    }

    /// <summary>
    /// Holds the extra files after the main one and is passed to the drop box as its ExistingFiles.
    /// </summary>
    private List<FilePathListing> _existingFiles = new List<FilePathListing>();

    /// <summary>
    /// Rebuilds Files as the main file, then the previous extras, then the new uploads. For
    /// example, [m, x] plus an upload of [y, z] gives [m, x, y, z]. With no main file, earlier
    /// entries are dropped and Files becomes just [y, z]; the next parameter update then takes y as
    /// the main file.
    /// </summary>
    private async Task OnFilesUploaded(List<FilePathListing> filePathListings)
    {
        if (MainFilePath != null)
        {
            var oldFiles = Model.Files.Count > 1 ? Model.Files.GetRange(1, Model.Files.Count - 1) : new List<FilePathListing>();


            Model.Files = new List<FilePathListing> { MainFilePath };
            Model.Files.AddRange(oldFiles);
        }
        else
        {
            Model.Files = new List<FilePathListing>();
        }

        Model.Files.AddRange(filePathListings);
        // No callback is raised; the parent sees the new list only through the shared Model
        // reference.
        this.StateHasChanged();
    }

    private async Task OnFilesCleared()
    {

        // Clearing keeps only the main file at index 0; all extra files are removed, and the drop
        // box lists none of them.
        _existingFiles = new List<FilePathListing>();
        // With no main file, the list ends up empty. As with uploads, no callback is raised here.
        if (MainFilePath != null)
        {
            Model.Files = new List<FilePathListing>() { MainFilePath };
        }
        else
        {
            Model.Files = new List<FilePathListing>();
        }

    }

    /// <summary>
    /// The three text handlers below only stage the typed text and notify the parent; Model itself
    /// is not changed until Enter adds the chip.
    /// </summary>
    private Task OnDefectsValueChanged(string text)
    {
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

    /// <summary>
    /// A null artifact, sent when the box is cleared, leaves the previously staged entry in place.
    /// Both branches still raise ModelChanged.
    /// </summary>
    private Task OnAssociatedArtifactChanged(ArtifactEntry artifact)
    {
        if (artifact != null)
        {
            _associatedArtifactValue = artifact;
            return ModelChanged.InvokeAsync(Model);
        }
        else
        {
            return ModelChanged.InvokeAsync(Model);
        }
    }

    private Task OnArtifactTextContentChanged(string value)
    {
        Model.FileTextContent = value;
        return ModelChanged.InvokeAsync(Model);
    }


    [Inject]
    private IListedNameProvider ListedNameProvider { get; set; } = null;

    [Inject]
    private IArtifactTypeProvider TypesProvider { get; set; } = null;

    [Inject]
    private IArchiveEntryTagProvider TagsProvider { get; set; } = null;

    [Inject]
    private IArtifactStorageLocationProvider StorageLocationProvider { get; set; } = null;
    
    [Inject]
    private IArtifactDefectProvider DefectsProvider { get; set; } = null;

    /// <summary>
    /// Supplies every SearchFunc delegate used by the autocomplete boxes on this card.
    /// </summary>
    [Inject]
    private ArtifactEntrySharedHelpers Helpers { get; set; } = null;

    /// <summary>
    /// Keys other than Enter are ignored. The value is passed in as read when the event fired, and
    /// it is added before the reset runs, so clearing the box cannot empty the value being added.
    /// </summary>
    public async Task HandleChipContainerEnter<Type>(KeyboardEventArgs args, ChipContainer<Type> container, Type value, Action resetInputAction)
    {
        if (args.Key == "Enter")
        {
            await container.AddItem(value);

            // Optional: Reset the input after adding
            resetInputAction?.Invoke();
            
            // The re-render is needed for the related-artifact box, whose reset only clears a
            // field, so the box shows the emptied value.
            this.StateHasChanged();

            await ModelChanged.InvokeAsync(Model);
        }
    }

    /// <summary>
    /// The references below are filled by the render's reference captures and stay null until the
    /// first render.
    /// </summary>
    ChipContainer<string> _tagsChipContainer = null;
    ChipContainer<DateTime> _associatedDatesChipContainer = null;
    ChipContainer<string> _listedNamesChipContainer = null;
    ChipContainer<string> _defectsChipContainer = null;
    ChipContainer<ArtifactEntry> _associatedArtifactsChipContainer = null;
    MudAutocomplete<string> _tagsBox = null;
    MudAutocomplete<string> _listedNamesBox = null;
    MudAutocomplete<string> _defectsBox = null;

    /// <summary>
    /// Does nothing when no date is staged. SpecifyKind only marks the value as UTC without
    /// shifting its clock time, so a picked midnight stays midnight. The staged date is cleared
    /// after the add, and no ModelChanged is raised here.
    /// </summary>
    public async Task HandleAssociatedDateChipContainerAdd(MouseEventArgs args)
    {
        if (_associatedDateInputValue.HasValue)
        {
            var utcDate = DateTime.SpecifyKind(_associatedDateInputValue.Value, DateTimeKind.Utc);

            await _associatedDatesChipContainer.AddItem(utcDate);

            _associatedDateInputValue = null;
        }
    }


    private async Task OnDeleteEntryClicked(MouseEventArgs args)
    {
        // Falls back to an empty string when the entry has no main file.
        var filename = MainFilePath?.OriginalName ?? string.Empty;
        await OnEntryDeletedClicked.InvokeAsync((ArtifactEntryIndex, filename));
    }
}
