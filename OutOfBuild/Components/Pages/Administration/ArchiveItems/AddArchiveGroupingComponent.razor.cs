/*
 * Renders a MudBlazor admin form that builds one archive grouping (an
 * ArtifactGroupingValidationModel) from a chosen category, identifier, title, description, type
 * and uploaded files. Picking a category feeds the identifier box and re-runs validation; each
 * uploaded file becomes its own entry card, and card edits or deletions write back into
 * Model.ArtifactEntries. Every change re-runs data-annotation validation into IsValid, which
 * enables the Publish button. Publishing validates again, may navigate to ForwardLink, may reset
 * to a fresh model and clear the upload box, and then hands the pre-reset model to
 * GroupingPublished.
 */
using MudBlazor;
using AlneRa.Blazor.Components.Pages.Administration.Categories;
using AlneRa.Blazor.Components.CustomComponents;
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components.Web;

namespace AlneRa.Blazor.Components.Pages.Administration.ArchiveItems
{
    public class AddArchiveGroupingComponent : ComponentBase
    {
        private const string AddIcon = Icons.Material.Filled.Add;

        [Parameter]
        public bool ClearOnPublish { get; set; } = true;

        [Parameter]
        public string BackLink { get; set; } = null;

        [Parameter]
        public string ForwardLink { get; set; } = null;

        [Parameter]
        public EventCallback<ArtifactGroupingValidationModel> GroupingPublished { get; set; }

        [Parameter]
        public ArtifactGroupingValidationModel Model { get; set; } = new();

        [Parameter]
        public bool FormButtonsEnabled { get; set; } = true;

        private AlneRa.Blazor.Components.CustomComponents.UploadDropBox _uploadComponent = null;

        private IdentifierTextBox _identifierTextBox = null;

        private ElementReference _formDiv;

        private bool _isFormDivVisible = false;

        public List<string> DatesData { get; set; } = [];

        public List<ArchiveCategory> Categories { get; set; } = [];

        private List<FilePathListing> _filePathListings = [];

        private bool _categorySelected = false;

        public bool IsValid { get; set; } = false;

        public List<ValidationResult> ValidationResults { get; private set; } = [];

        private List<FilePathListing> ExistingFiles { get; set; } = [];

        [Inject]
        private ArtifactEntrySharedHelpers Helpers { get; set; } = null;

        [Inject]
        private IArchiveCategoryProvider CategoryProvider { get; set; } = null;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null;

        [Inject]
        private IDialogService DialogService { get; set; } = null;

        private string _formDivStyle => _isFormDivVisible ? "" : $"display: none;";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Category selection
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(2, "Elevation", 3);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudText>(4);
                paper.AddComponentParameter(5, "Typo", Typo.h5);
                paper.AddComponentParameter(6, "Color", Color.Primary);
                paper.AddAttribute(7, "ChildContent", new RenderFragment(text => text.AddContent(8, "Add an Archive Item")));
                paper.CloseComponent();

                paper.OpenComponent<MudDivider>(10);
                paper.AddComponentParameter(11, "DividerType", DividerType.Middle);
                paper.CloseComponent();

                foreach (var result in ValidationResults)
                {
                    paper.OpenComponent<MudAlert>(12);
                    paper.AddComponentParameter(13, "Severity", Severity.Error);
                    paper.AddAttribute(14, "ChildContent", new RenderFragment(alert => alert.AddContent(15, result.ErrorMessage)));
                    paper.CloseComponent();
                }

                paper.OpenComponent<MudGrid>(16);
                paper.AddComponentParameter(17, "Justify", Justify.Center);
                paper.AddComponentParameter(18, "Class", "pt-4");
                paper.AddAttribute(19, "ChildContent", new RenderFragment(grid =>
                {
                    grid.OpenComponent<MudItem>(20);
                    grid.AddAttribute(21, "ChildContent", new RenderFragment(item =>
                    {
                        item.OpenComponent<MudAutocomplete<ArchiveCategory>>(22);
                        // Null-safe so an empty selection shows blank text.
                        item.AddComponentParameter(23, "ToStringFunc", new Func<ArchiveCategory, string>(category => category?.Name));
                        item.AddComponentParameter(24, "Label", "Category");
                        item.AddComponentParameter(25, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ArchiveCategory>>>(SearchCategory));
                        // With both coercions off, typed text does not become the category; only a
                        // category picked from SearchCategory's results is stored.
                        item.AddComponentParameter(26, "CoerceValue", false);
                        item.AddComponentParameter(27, "CoerceText", false);
                        item.AddComponentParameter(28, "Value", Model.Category);
                        item.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<ArchiveCategory>(this, async (ArchiveCategory value) =>
                        {
                            Model.Category = value;
                            await OnCategoryChanged();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(31);
                    grid.AddAttribute(32, "ChildContent", new RenderFragment(item =>
                    {
                        item.OpenComponent<MudFab>(33);
                        item.AddComponentParameter(34, "Color", Color.Primary);
                        item.AddComponentParameter(35, "StartIcon", AddIcon);
                        item.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddCategoryClicked));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            // Grouping form
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "style", _formDivStyle);
            // Captured for _formDiv; nothing else here reads it.
            builder.AddElementReferenceCapture(40, value => _formDiv = value);

            builder.OpenComponent<MudPaper>(41);
            builder.AddComponentParameter(42, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(43, "Elevation", 3);
            builder.AddAttribute(44, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudText>(45);
                paper.AddComponentParameter(46, "Typo", Typo.h6);
                paper.AddComponentParameter(47, "Color", Color.Primary);
                paper.AddComponentParameter(48, "Class", "pt-4 pb-0");
                paper.AddAttribute(49, "ChildContent", new RenderFragment(text => text.AddContent(50, "Archive Item Identifier")));
                paper.CloseComponent();

                paper.OpenComponent<MudDivider>(52);
                paper.AddComponentParameter(53, "DividerType", DividerType.Middle);
                paper.CloseComponent();

                paper.OpenComponent<IdentifierTextBox>(55);
                paper.AddComponentParameter(56, "IdentifierFields", Model.IdentifierFieldValues);
                // The cast is needed because reference capture yields an object.
                paper.AddComponentReferenceCapture(57, value => _identifierTextBox = (IdentifierTextBox)value);
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(59);
            builder.AddComponentParameter(60, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(61, "Elevation", 3);
            builder.AddAttribute(62, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudText>(63);
                paper.AddComponentParameter(64, "Typo", Typo.h6);
                paper.AddComponentParameter(65, "Color", Color.Primary);
                paper.AddComponentParameter(66, "Class", "pt-4 pb-0");
                paper.AddAttribute(67, "ChildContent", new RenderFragment(text => text.AddContent(68, "Grouping Title")));
                paper.CloseComponent();

                paper.OpenComponent<MudDivider>(70);
                paper.AddComponentParameter(71, "DividerType", DividerType.Middle);
                paper.CloseComponent();

                paper.OpenComponent<MudTextField<string>>(73);
                paper.AddComponentParameter(74, "For", (Expression<Func<string>>)(() => Model.Title));
                paper.AddComponentParameter(75, "Placeholder", "Grouping Title");
                paper.AddComponentParameter(76, "Value", Model.Title);
                paper.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.Title = value));
                paper.CloseComponent();

                paper.OpenComponent<MudText>(79);
                paper.AddComponentParameter(80, "Typo", Typo.h6);
                paper.AddComponentParameter(81, "Color", Color.Primary);
                paper.AddComponentParameter(82, "Class", "pt-4 pb-0");
                paper.AddAttribute(83, "ChildContent", new RenderFragment(text => text.AddContent(84, "Grouping Description")));
                paper.CloseComponent();

                paper.OpenComponent<MudDivider>(86);
                paper.AddComponentParameter(87, "DividerType", DividerType.Middle);
                paper.CloseComponent();

                paper.OpenComponent<MudTextField<string>>(89);
                paper.AddComponentParameter(90, "For", (Expression<Func<string>>)(() => Model.Description));
                paper.AddComponentParameter(91, "Lines", 5);
                paper.AddComponentParameter(92, "Placeholder", "Grouping Description");
                paper.AddComponentParameter(93, "Value", Model.Description);
                paper.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.Description = value));
                paper.CloseComponent();

                paper.OpenComponent<MudText>(96);
                paper.AddComponentParameter(97, "Typo", Typo.h6);
                paper.AddComponentParameter(98, "Color", Color.Primary);
                paper.AddComponentParameter(99, "Class", "pt-4 pb-0");
                paper.AddAttribute(100, "ChildContent", new RenderFragment(text => text.AddContent(101, "Grouping Type")));
                paper.CloseComponent();

                paper.OpenComponent<MudDivider>(103);
                paper.AddComponentParameter(104, "DividerType", DividerType.Middle);
                paper.CloseComponent();

                paper.OpenComponent<MudAutocomplete<string>>(106);
                paper.AddComponentParameter(107, "For", (Expression<Func<string>>)(() => Model.Type));
                paper.AddComponentParameter(108, "Label", "Artifact Type");
                paper.AddComponentParameter(109, "Class", "pt-0 mt-0 pl-2 pr-2");
                paper.AddComponentParameter(110, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(Helpers.SearchItemTypes));
                // Lets typed text become Model.Type without choosing a suggestion.
                paper.AddComponentParameter(111, "CoerceValue", true);
                paper.AddComponentParameter(112, "Value", Model.Type);
                paper.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.Type = value));
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(115);
            builder.AddComponentParameter(116, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(117, "Elevation", 3);
            builder.AddAttribute(118, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<AlneRa.Blazor.Components.CustomComponents.UploadDropBox>(119);
                // Each upload batch is appended as new entries by OnFilesUploaded.
                paper.AddComponentParameter(120, "FilesUploaded", EventCallback.Factory.Create<List<FilePathListing>>(this, OnFilesUploaded));
                // PublishClicked invokes this same callback through the upload box to reset
                // entries after publishing.
                paper.AddComponentParameter(121, "ClearClicked", EventCallback.Factory.Create(this, OnClearFilesClicked));
                paper.AddComponentParameter(122, "ExistingFiles", ExistingFiles);
                paper.AddComponentReferenceCapture(123, value => _uploadComponent = (AlneRa.Blazor.Components.CustomComponents.UploadDropBox)value);
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            if (Model != null)
            {
                // Model is reassigned in PublishClicked, so the loop always reads the current
                // instance's entries.
                for (int entryIndex = 0; entryIndex < Model.ArtifactEntries.Count; entryIndex++)
                {
                    // Declared inside the loop, so each callback below captures its own entry
                    // instead of the last one.
                    var currentEntry = Model.ArtifactEntries[entryIndex];

                    builder.OpenComponent<ArchiveEntryCreatorCard>(124);
                    builder.AddComponentParameter(125, "Model", currentEntry);
                    // Passes the entry that was rendered so HandleEntryUpdate can find its slot
                    // even if the card supplies a different object.
                    builder.AddComponentParameter(126, "ModelChanged", EventCallback.Factory.Create<ArtifactEntryValidationModel>(this, (ArtifactEntryValidationModel updatedEntry) => HandleEntryUpdate(currentEntry, updatedEntry)));
                    builder.AddComponentParameter(127, "InputsChanged", EventCallback.Factory.Create(this, OnChanged));
                    // The position is what the card sends back on delete; it matches the entry's
                    // index only for this render.
                    builder.AddComponentParameter(128, "ArtifactEntryIndex", entryIndex);
                    builder.AddComponentParameter(129, "OnEntryDeletedClicked", EventCallback.Factory.Create<int>(this, OnDeleteEntryClicked));
                    // Keying by the entry keeps each card's component instance tied to its entry,
                    // so removing entry 1 of 3 does not shift state from entry 2 into the card
                    // that used to hold entry 1.
                    builder.SetKey(currentEntry);
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();

            // Form buttons
            builder.OpenComponent<MudGrid>(131);
            builder.AddComponentParameter(132, "Justify", Justify.FlexEnd);
            builder.AddComponentParameter(133, "Class", "pt-6");
            builder.AddAttribute(134, "ChildContent", new RenderFragment(grid =>
            {
                grid.OpenComponent<MudItem>(135);
                grid.AddAttribute(136, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudCheckBox<bool>>(137);
                    item.AddComponentParameter(138, "Label", "Publicly Visible");
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                if (FormButtonsEnabled)
                {
                    grid.OpenComponent<MudItem>(139);
                    grid.AddComponentParameter(140, "Class", "pr-0");
                    grid.AddAttribute(141, "ChildContent", new RenderFragment(item =>
                    {
                        item.OpenComponent<MudButton>(142);
                        item.AddComponentParameter(143, "Color", Color.Primary);
                        item.AddComponentParameter(144, "Variant", Variant.Filled);
                        item.AddComponentParameter(145, "Class", "ml-4");
                        item.AddComponentParameter(146, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
                        item.AddAttribute(147, "ChildContent", new RenderFragment(button => button.AddContent(148, "Cancel")));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(149);
                    grid.AddComponentParameter(150, "Class", "pl-2");
                    grid.AddAttribute(151, "ChildContent", new RenderFragment(item =>
                    {
                        item.OpenComponent<MudButton>(152);
                        item.AddComponentParameter(153, "Color", Color.Primary);
                        item.AddComponentParameter(154, "Variant", Variant.Filled);
                        item.AddComponentParameter(155, "Class", "ml-4");
                        item.AddComponentParameter(156, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PublishClicked));
                        // IsValid starts false and is set by OnChanged and PublishClicked, so
                        // Publish stays disabled until a change validates.
                        item.AddComponentParameter(157, "Disabled", !IsValid);
                        item.AddAttribute(158, "ChildContent", new RenderFragment(button => button.AddContent(159, "Publish")));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        protected override async Task OnParametersSetAsync()
        {
            if (Model?.Category is not null)
            {
                await OnCategoryChanged();
            }

            _isFormDivVisible = true;

            if(Model != null)
            {
                ExistingFiles = Model.ArtifactEntries
                    .Where(e => e.Files.Any())
                    .Select(e => e.Files[0])
                    .ToList();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Validates, navigates if valid and ForwardLink is set, clears if valid and ClearOnPublish
        /// is set, and then raises GroupingPublished if valid.
        /// </summary>
        private async Task PublishClicked(MouseEventArgs args)
        {
            // Full check at publish time: unlike OnChanged, the errors here are kept in
            // ValidationResults for display.
            ValidationContext context = new ValidationContext(Model);
            List<ValidationResult> results = [];
            // This overload leaves validateAllProperties false, so only [Required] is checked on
            // properties; the errors are shown as the form's alerts.
            IsValid = Validator.TryValidateObject(Model, context, results);
            ValidationResults = results;

            // Kept so the event below receives the submitted data even if Model is replaced.
            var oldModel = Model;

            // Navigation is requested before the reset and before GroupingPublished is raised.
            if (ForwardLink is not null)
            {
                if (IsValid)
                {
                    NavigationManager.NavigateTo(ForwardLink);
                }
            }

            // Example: with a valid model and ClearOnPublish true, Model becomes a fresh instance,
            // the ClearClicked callback (OnClearFilesClicked) empties its entries and revalidates
            // it, and the parent still gets oldModel.
            if(IsValid && ClearOnPublish)
            {
                Model = new ArtifactGroupingValidationModel();
                await _uploadComponent.ClearClicked.InvokeAsync();
                StateHasChanged();
            }

            // The clear revalidates the new, empty model, so the results of this check decide.
            if (results.Count == 0)
            {
                await GroupingPublished.InvokeAsync(oldModel);
            }
        }

        /// <summary>
        /// With no BackLink set, pressing Cancel does nothing.
        /// </summary>
        private void CancelClicked(MouseEventArgs args)
        {
            if (BackLink is not null)
            {
                NavigationManager.NavigateTo(BackLink);
            }
        }

        private async Task HandleEntryUpdate(ArtifactEntryValidationModel originalEntry, ArtifactEntryValidationModel updatedEntry)
        {
            // Find and replace the correct entry by reference
            int index = Model.ArtifactEntries.IndexOf(originalEntry);
            if (index != -1)
            {
                Model.ArtifactEntries[index] = updatedEntry;
            }

            await OnChanged();
        }

        private async Task OnFilesUploaded(List<FilePathListing> filePathListings)
        {
            _filePathListings = filePathListings;

            List<ArtifactEntryValidationModel> newEntries = [];

            // One entry per file in upload order, appended after the existing entries; uploading 3
            // files to a model with 2 entries gives 5 entries, the last 3 holding one file each.
            foreach(var file in filePathListings)
            {
                newEntries.Add(new ArtifactEntryValidationModel()
                {
                    Files = new List<FilePathListing>() { file }
                });
            }

            Model.ArtifactEntries.AddRange(newEntries);

            await OnChanged();
        }

        private async Task OnClearFilesClicked()
        {
            _filePathListings = new List<FilePathListing>();

            Model.ArtifactEntries = new List<ArtifactEntryValidationModel>();
            StateHasChanged();
            await OnChanged();
        }

        private async Task OnChanged()
        {
            ValidationContext context = new ValidationContext(Model);
            List<ValidationResult> results = [];
            IsValid = Validator.TryValidateObject(Model, context, results);

            if (IsValid)
            {
                StateHasChanged();
            }
        }

        private async Task OnCategoryChanged()
        {
            // Update the identifier text box
            if (Model.Category is not null && _identifierTextBox is not null)
            {
                // Gives the identifier box the category it checks the identifier format against.
                _identifierTextBox.VerifyFormatCategory = Model.Category;
                _isFormDivVisible = true;

                if (_categorySelected == false)
                {
                    _categorySelected = true;
                }

                StateHasChanged();
            }

            await OnChanged();
        }

        public async Task OnAddCategoryClicked()
        {
            // Backdrop clicks do not close the dialog; Escape does.
            var options = new DialogOptions { CloseOnEscapeKey = true, BackdropClick = false };
            var dialog = await DialogService.ShowAsync<AlneRa.Blazor.Components.Pages.Administration.Categories.CategoryCreatorDialog>("Create a Category", options);

            var result = await dialog.Result;

            // A null or cancelled result creates nothing. Otherwise Data is cast to
            // CategoryValidationModel, so the dialog must return that type.
            if (result is not null && !result.Canceled)
            {
                await CategoryProvider.CreateCategoryAsync(CategoryValidationModel.ToArchiveCategory((CategoryValidationModel)result.Data));
                StateHasChanged();
                await OnChanged();
            }
        }

        private async Task<IEnumerable<ArchiveCategory>> SearchCategory(string value, CancellationToken cancellationToken)
        {
            List<ArchiveCategory> categories;
            if (string.IsNullOrEmpty(value))
            {
                // Empty text lists the first 25 categories from Top; other text goes to Search. A
                // null from either becomes an empty list.
                categories = new List<ArchiveCategory>(await CategoryProvider.Top(25) ?? new List<ArchiveCategory>());
            }
            else
            {
                categories = new List<ArchiveCategory>(await CategoryProvider.Search(value) ?? new List<ArchiveCategory>());
            }
            return categories;
        }

        private async void OnDeleteEntryClicked(int index)
        {
            Model.ArtifactEntries.RemoveAt(index);
            _uploadComponent.Files.RemoveAt(index);
            StateHasChanged();
        }
    }
}
