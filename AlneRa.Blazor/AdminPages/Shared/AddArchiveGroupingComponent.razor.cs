using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using AlneRa.DataAccess;
using AlneRa.Blazor.CustomComponents;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace AlneRa.Blazor.AdminPages.Shared
{
    /// <summary>
    /// Provides a form for creating an artifact grouping with its entries.
    /// </summary>
    public class AddArchiveGroupingComponent : ComponentBase
    {
        /// <summary>
        /// The icon shown on the add category button.
        /// </summary>
        private const string AddIcon = Icons.Material.Filled.Add;

        /// <summary>
        /// The logger for the add artifact grouping component.
        /// </summary>
        [Inject] private ILogger<AddArchiveGroupingComponent> _logger { get; set; } = null;

        /// <summary>
        /// The helpers for adding artifact entries.
        /// </summary>
        [Inject] private ArtifactEntrySharedHelpers Helpers { get; set; } = null;

        /// <summary>
        /// The category provider for handling category CRUD operations.
        /// </summary>
        [Inject] private IArchiveCategoryProvider CategoryProvider { get; set; } = null;

        /// <summary>
        /// The navigation manager.
        /// </summary>
        [Inject] private NavigationManager NavigationManager { get; set; } = null;

        /// <summary>
        /// Provides controls for dialog boxes.
        /// </summary>
        [Inject] private IDialogService DialogService { get; set; } = null;

        /// <summary>
        /// Called with the grouping when it has been published.
        /// </summary>
        [Parameter]
        public EventCallback<ArtifactGroupingValidationModel> GroupingPublished { get; set; }

        /// <summary>
        /// The drop box the files are uploaded through.
        /// </summary>
        private UploadDropBox _uploadComponent = null;

        /// <summary>
        /// Provides functionality for the identifier text box to be part of the view.
        /// </summary>
        private IdentifierTextBox _identifierTextBox = null;

        /// <summary>
        /// A reference to the form HTML element.
        /// </summary>
        private ElementReference _formDiv = new ElementReference();

        /// <summary>
        /// Indicates whether the form div is visible or not.
        /// </summary>
        private bool _isFormDivVisible = false;

        /// <summary>
        /// The dates.
        /// </summary>
        public List<string> DatesData { get; set; } = new List<string>();

        /// <summary>
        /// The categories.
        /// </summary>
        public List<ArchiveCategory> Categories { get; set; } = new List<ArchiveCategory>();

        /// <summary>
        /// The file paths.
        /// </summary>
        private List<FilePathListing> _filePathListings = new List<FilePathListing>();

        /// <summary>
        /// Indicates whether the category has been selected or not.
        /// </summary>
        private bool _categorySelected = false;

        /// <summary>
        /// Indicates whether our model is valid or not.
        /// </summary>
        public bool IsValid { get; set; } = false;

        /// <summary>
        /// The validation results.
        /// </summary>
        public List<ValidationResult> ValidationResults { get; private set; } = new List<ValidationResult>();

        /// <summary>
        /// The existing files.
        /// </summary>
        private List<FilePathListing> ExistingFiles { get; set; } = new List<FilePathListing>();

        /// <summary>
        /// The style for the form div.
        /// </summary>
        private string _formDivStyle => _isFormDivVisible ? "" : "display: none;";

        /// <summary>
        /// Builds the markup of the component.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Title, validation messages and category selection
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(2, "Elevation", 3);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudText>(4);
                paper.AddComponentParameter(5, "Typo", Typo.h5);
                paper.AddComponentParameter(6, "Color", Color.Primary);
                paper.AddAttribute(7, "ChildContent", TextContent("Add an Archive Item"));
                paper.CloseComponent();

                paper.OpenComponent<MudDivider>(10);
                paper.AddComponentParameter(11, "DividerType", DividerType.Middle);
                paper.CloseComponent();

                // Every alert reuses the same sequence numbers and is matched by its position in
                // the loop. An empty list renders no alert.
                foreach (var result in ValidationResults)
                {
                    paper.OpenComponent<MudAlert>(12);
                    paper.AddComponentParameter(13, "Severity", Severity.Error);
                    paper.AddAttribute(14, "ChildContent", TextContent(result.ErrorMessage));
                    paper.CloseComponent();
                }

                paper.OpenComponent<MudGrid>(16);
                paper.AddComponentParameter(17, "Justify", Justify.Center);
                paper.AddComponentParameter(18, "Class", "pt-4");
                paper.AddAttribute(19, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(20);
                    grid.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudAutocomplete<ArchiveCategory>>(22);
                        // Tolerates null so an empty picker shows no text.
                        item.AddComponentParameter(23, "ToStringFunc", new Func<ArchiveCategory, string>(val => val?.Name));
                        item.AddComponentParameter(24, "Label", "Category");
                        item.AddComponentParameter(25, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ArchiveCategory>>>(SearchCategory));
                        // With coercion off, typed text that matches no result never becomes the
                        // value. Model.Category changes only when a search result is picked.
                        item.AddComponentParameter(26, "CoerceValue", false);
                        item.AddComponentParameter(27, "CoerceText", false);
                        item.AddComponentParameter(28, "Value", Model.Category);
                        item.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<ArchiveCategory>(this, async value =>
                        {
                            Model.Category = value;
                            await OnCategoryChanged();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(31);
                    grid.AddAttribute(32, "ChildContent", (RenderFragment)(item =>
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

            // The form shown once a category has been chosen
            builder.OpenElement(38, "div");
            // Keyed by the model, so a published form starts again with empty inputs and drop box.
            builder.SetKey(Model);
            // Hiding the form with display: none instead of leaving the markup out keeps
            // IdentifierTextBox and UploadDropBox rendered before a category is chosen. Their
            // captured references then exist when OnCategoryChanged and PublishClicked use them.
            builder.AddAttribute(39, "style", _formDivStyle);
            builder.AddElementReferenceCapture(40, value => _formDiv = value);

            builder.OpenComponent<MudPaper>(41);
            builder.AddComponentParameter(42, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(43, "Elevation", 3);
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(paper =>
            {
                AddSectionHeader(paper, 45, "Archive Item Identifier");

                paper.OpenComponent<IdentifierTextBox>(55);
                paper.AddComponentParameter(56, "IdentifierFields", Model.IdentifierFieldValues);
                paper.AddComponentParameter(57, "FieldSeparator", Model.Category?.FieldSeparator ?? "-");
                // Typing in an identifier field revalidates the model like the other inputs.
                paper.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, _ => OnChanged()));
                // The reference is assigned only after the first render. A call to
                // OnCategoryChanged before then skips the identifier format update and only
                // revalidates.
                paper.AddComponentReferenceCapture(59, value => _identifierTextBox = (IdentifierTextBox)value);
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(59);
            builder.AddComponentParameter(60, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(61, "Elevation", 3);
            builder.AddAttribute(62, "ChildContent", (RenderFragment)(paper =>
            {
                AddSectionHeader(paper, 63, "Grouping Title");

                paper.OpenComponent<MudTextField<string>>(73);
                // The For expression ties the field to the model property for its validation
                // message.
                paper.AddComponentParameter(74, "For", (Expression<Func<string>>)(() => Model.Title));
                paper.AddComponentParameter(75, "Placeholder", "Grouping Title");
                paper.AddComponentParameter(76, "Value", Model.Title);
                paper.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
                {
                    Model.Title = value;
                    await OnChanged();
                }));
                paper.CloseComponent();

                AddSectionHeader(paper, 79, "Grouping Description");

                paper.OpenComponent<MudTextField<string>>(89);
                paper.AddComponentParameter(90, "For", (Expression<Func<string>>)(() => Model.Description));
                paper.AddComponentParameter(91, "Lines", 5);
                paper.AddComponentParameter(92, "Placeholder", "Grouping Description");
                paper.AddComponentParameter(93, "Value", Model.Description);
                paper.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
                {
                    Model.Description = value;
                    await OnChanged();
                }));
                paper.CloseComponent();

                AddSectionHeader(paper, 96, "Grouping Type");

                paper.OpenComponent<MudAutocomplete<string>>(106);
                paper.AddComponentParameter(107, "For", (Expression<Func<string>>)(() => Model.Type));
                paper.AddComponentParameter(108, "Label", "Artifact Type");
                paper.AddComponentParameter(109, "Class", "pt-0 mt-0 pl-2 pr-2");
                paper.AddComponentParameter(110, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(Helpers.SearchItemTypes));
                // Coercion on lets free-typed text become the type even when it is not among the
                // search results.
                paper.AddComponentParameter(111, "CoerceValue", true);
                paper.AddComponentParameter(112, "Value", Model.Type);
                paper.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
                {
                    Model.Type = value;
                    await OnChanged();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(115);
            builder.AddComponentParameter(116, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(117, "Elevation", 3);
            builder.AddAttribute(118, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<UploadDropBox>(119);
                paper.AddComponentParameter(120, "FilesUploaded", EventCallback.Factory.Create<List<FilePathListing>>(this, OnFilesUploaded));
                paper.AddComponentParameter(121, "ClearClicked", EventCallback.Factory.Create(this, OnClearFilesClicked));
                paper.AddComponentParameter(122, "ExistingFiles", ExistingFiles);
                paper.AddComponentReferenceCapture(123, value => _uploadComponent = (UploadDropBox)value);
                paper.CloseComponent();
            }));
            builder.CloseComponent();

            // One card for each artifact entry
            if (Model != null)
            {
                for (int f = 0; f < Model.ArtifactEntries.Count; f++)
                {
                    var currentEntry = Model.ArtifactEntries[f];

                    builder.OpenComponent<ArchiveEntryCreatorCard>(124);
                    builder.AddComponentParameter(125, "Model", currentEntry);
                    // Each callback captures the entry of its own loop pass, so the update finds
                    // it by reference rather than by an index that may have shifted.
                    builder.AddComponentParameter(126, "ModelChanged", EventCallback.Factory.Create<ArtifactEntryValidationModel>(this, updatedEntry => HandleEntryUpdate(currentEntry, updatedEntry)));
                    builder.AddComponentParameter(127, "InputsChanged", EventCallback.Factory.Create(this, OnChanged));
                    // The index is taken at render time, and deletion applies it to the current
                    // list. It stays correct only because every change re-renders the cards.
                    builder.AddComponentParameter(128, "ArtifactEntryIndex", f);
                    builder.AddComponentParameter(129, "OnEntryDeletedClicked", EventCallback.Factory.Create<(int, string)>(this, OnDeleteEntryClicked));
                    // Keying by the entry instance lets each card keep its own state when an entry
                    // is removed from the middle. After HandleEntryUpdate swaps in a new instance,
                    // that card is treated as a new component.
                    builder.SetKey(currentEntry);
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();

            // Visibility and form buttons
            builder.OpenComponent<MudGrid>(131);
            builder.AddComponentParameter(132, "Justify", Justify.FlexEnd);
            builder.AddComponentParameter(133, "Class", "pt-6");
            builder.AddAttribute(134, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(135);
                grid.AddAttribute(136, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudCheckBox<bool>>(137);
                    item.AddComponentParameter(138, "Label", "Publicly Visible");
                    item.AddComponentParameter(139, "Value", Model.IsPublicallyVisible);
                    // Unlike the other inputs, this one does not revalidate the model.
                    item.AddComponentParameter(140, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.IsPublicallyVisible = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                // With the buttons turned off, neither Cancel nor Publish is rendered.
                if (FormButtonsEnabled)
                {
                    grid.OpenComponent<MudItem>(141);
                    grid.AddComponentParameter(142, "Class", "pr-0");
                    grid.AddAttribute(143, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudButton>(144);
                        item.AddComponentParameter(145, "Color", Color.Primary);
                        item.AddComponentParameter(146, "Variant", Variant.Filled);
                        item.AddComponentParameter(147, "Class", "ml-4");
                        item.AddComponentParameter(148, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
                        item.AddAttribute(149, "ChildContent", TextContent("Cancel"));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(151);
                    grid.AddComponentParameter(152, "Class", "pl-2");
                    grid.AddAttribute(153, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudButton>(154);
                        item.AddComponentParameter(155, "Color", Color.Primary);
                        item.AddComponentParameter(156, "Variant", Variant.Filled);
                        item.AddComponentParameter(157, "Class", "ml-4");
                        item.AddComponentParameter(158, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PublishClicked));
                        // IsValid starts false and changes only in OnChanged and PublishClicked,
                        // so Publish stays disabled until a validation passes.
                        item.AddComponentParameter(159, "Disabled", !IsValid);
                        item.AddAttribute(160, "ChildContent", TextContent("Publish"));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Creates a fragment that renders plain text.
        /// </summary>
        /// <param name="text">The text to render.</param>
        private static RenderFragment TextContent(string text) => content => content.AddContent(0, text);

        /// <summary>
        /// Adds a section heading followed by a divider.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        /// <param name="sequence">The sequence number of the region.</param>
        /// <param name="title">The heading text.</param>
        private static void AddSectionHeader(RenderTreeBuilder builder, int sequence, string title)
        {
            // A region gives the helper its own sequence space. It can therefore be placed at 45,
            // 63, 79 and 96 with inner numbers starting at 0.
            builder.OpenRegion(sequence);

            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "Class", "pt-4 pb-0");
            builder.AddAttribute(4, "ChildContent", TextContent(title));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(5);
            builder.AddComponentParameter(6, "DividerType", DividerType.Middle);
            builder.CloseComponent();

            builder.CloseRegion();
        }

        /// <summary>
        /// A function to call after this element has initialized.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter update, so a model passed in with a category already set has
            // its identifier format applied and is validated straight away.
            if (Model?.Category != null)
            {
                await OnCategoryChanged();
            }

            // Set the visibility of the form div
            if (Model != null && Model.Category != null)
            {
                // The form follows the category here. OnCategoryChanged only ever shows it, so
                // clearing the category in the picker does not hide it again.
                _isFormDivVisible = true;
            }
            else
            {
                _isFormDivVisible = false;
            }

            if (Model != null)
            {
                // Set the file paths based on the model
                var incomingFiles = Model.ArtifactEntries
                    .Where(e => e.Files.Any()).Select(e => e.Files[0]).ToList();
                    
                // Entries without files are skipped, and only the first file of each entry counts:
                // three entries, one of them without files, give two listings. The list is
                // replaced only when the count differs, so the drop box keeps the same instance
                // across re-renders.
                if(ExistingFiles.Count != incomingFiles.Count)
                {
                    ExistingFiles = incomingFiles;
                }
            }
        }

        /// <summary>
        /// Publishes the artifact grouping.
        /// </summary>
        /// <param name="args">The arguments to the on click event.</param>
        private async Task PublishClicked(MouseEventArgs args)
        {
            var validationContext = new ValidationContext(Model);
            var validationResult = new List<ValidationResult>();

            // Validated again here rather than relying on IsValid, which reflects only the last
            // input change.
            IsValid = Validator.TryValidateObject(Model, validationContext, validationResult, validateAllProperties: true);

            // Kept so the published callback receives the grouping that was validated, not the
            // blank model that replaces it when ClearOnPublish is set.
            var oldModel = Model;

            // Navigate anywhere the forward link tells us to
            if (ForwardLink != null)
            {
                if (IsValid == true)
                {
                    // Navigation is requested only when the model is valid. The reset and the
                    // callback below still run afterwards.
                    NavigationManager.NavigateTo(ForwardLink);
                }
            }

            if (IsValid == true && ClearOnPublish == true)
            {
                Model = new ArtifactGroupingValidationModel();
                // Invokes the callback handed to the drop box. That runs OnClearFilesClicked on
                // the new model, resets its entries and revalidates it.
                await _uploadComponent.ClearClicked.InvokeAsync();

                StateHasChanged();
            }

            // Set after the reset: a failed validation shows its reasons, and after a publish the
            // errors an empty model produces on revalidation are not shown straight away.
            ValidationResults = validationResult;

            // Raised only when the grouping passed validation (IsValid now describes the reset
            // model), after any navigation has been requested.
            if (validationResult.Count == 0)
            {
                await GroupingPublished.InvokeAsync(oldModel);
            }
        }

        /// <summary>
        /// Cancels the entire creation operation.
        /// </summary>
        /// <param name="args">The arguments to the on click event.</param>
        private void CancelClicked(MouseEventArgs args)
        {
            // Without a BackLink there is no page to go back to, and Cancel does nothing.
            if (BackLink != null)
            {
                NavigationManager.NavigateTo(BackLink);
            }
        }
        
        /// <summary>
        /// Handle updates an changes made to an artifact entry in the list.
        /// </summary>
        /// <param name="originalEntry">The entry that needs updating.</param>
        /// <param name="updatedEntry">The entry that replaces it with all the new data.</param>
        /// <returns>An awaitable task.</returns>
        private async Task HandleEntryUpdate(ArtifactEntryValidationModel originalEntry, ArtifactEntryValidationModel updatedEntry)
        {
            // Find the original entry in the list
            var index = Model.ArtifactEntries.IndexOf(originalEntry);
            // An entry no longer in the list, for example one deleted in the meantime, is not
            // added back. The model is still revalidated.
            if (index != -1)
            {
                Model.ArtifactEntries[index] = updatedEntry;
            }

            // Revalidate the model
            await OnChanged();
        }

        /// <summary>
        /// Handles when files are uploaded to the dropbox.
        /// </summary>
        /// <param name="filePathListings">A collection of files paths.</param>
        /// <returns>An awaitable task.</returns>
        private async Task OnFilesUploaded(List<FilePathListing> filePathListings)
        {
            // Holds only the latest batch, while entries are appended. Uploading two files and
            // then three leaves three listings here and five entries.
            _filePathListings = filePathListings;

            var newEntries = new List<ArtifactEntryValidationModel>();

            foreach(var file in filePathListings)
            {
                newEntries.Add(new ArtifactEntryValidationModel()
                {
                    Files = new List<FilePathListing>()
                    {
                        file
                    }
                });
            }

            Model.ArtifactEntries.AddRange(newEntries);

            await OnChanged();
        }

        /// <summary>
        /// Handles when the user clicks on the clear files button.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        private async Task OnClearFilesClicked()
        {
            // Clear all files
            _filePathListings = new List<FilePathListing>();
            // A fresh list rather than a cleared one, so no old entry instance matches a card key
            // and every card is dropped.
            Model.ArtifactEntries = new List<ArtifactEntryValidationModel>();

            StateHasChanged();

            await OnChanged();
        }

        /// <summary>
        /// Called when an input of the form changes; validates the model.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        private async Task OnChanged()
        {
            var validationResults = new List<ValidationResult>();
            var validationContext = new ValidationContext(Model);

            // validateAllProperties makes every validation attribute count, not only Required. The
            // results replace the alerts shown.
            IsValid = Validator.TryValidateObject(Model, validationContext, validationResults, validateAllProperties: true);
            ValidationResults = validationResults;

            StateHasChanged();
        }

        /// <summary>
        /// Handles when the user chooses a category.
        /// </summary>
        private async Task OnCategoryChanged()
        {
            // Update the identifier configuration
            if (Model.Category != null && _identifierTextBox != null)
            {
                // Update the format in the text input
                _identifierTextBox.VerifyFormatCategory = Model.Category;
                // Set only when the identifier box exists, so before the first render, visibility
                // comes from OnParametersSetAsync alone.
                _isFormDivVisible = true;

                if (_categorySelected == false)
                {
                    _categorySelected = true;
                }

                StateHasChanged();
            }

            await OnChanged();
        }
        /// <summary>
        /// Handles when the user clicks on the add category button. 
        /// A dialog box pops up asking for a name, category code, and description.
        /// </summary>
        public async Task OnAddCategoryClicked()
        {
            var options = new DialogOptions()
            {
                CloseOnEscapeKey = true,
                BackdropClick = false
            };
            var dialog = await DialogService.ShowAsync<CategoryCreatorDialog>("Create a Category", options);
            var result = await dialog.Result;

            // Add the category if it wasn't cancelled
            if (result != null && result.Canceled == false)
            {
                // The dialog must return a CategoryValidationModel as its data, or the cast
                // throws.
                var newCategory = CategoryValidationModel.ToArchiveCategory((CategoryValidationModel)result.Data!);

                // The new category is saved but not selected. The user still has to pick it
                // through the search.
                await CategoryProvider.CreateCategoryAsync(newCategory);

                StateHasChanged();
                await OnChanged();
            }
        }

        /// <summary>
        /// Searches categories.
        /// </summary>
        /// <param name="value">The value to look for in the category.</param>
        private async Task<IEnumerable<ArchiveCategory>> SearchCategory(string value, CancellationToken cancellationToken)
        {
            List<ArchiveCategory> categories;
            if(string.IsNullOrEmpty(value))
            {
                // An empty search lists the first 25 from the provider. A null from the provider
                // gives an empty list.
                categories = new List<ArchiveCategory>(await CategoryProvider.Top(25) ?? new List<ArchiveCategory>());
            }
            else
            {
                categories = new List<ArchiveCategory>(await CategoryProvider.Search(value) ?? new List<ArchiveCategory>());
            }

            return categories;
        }

        /// <summary>
        /// Handles when an artifact entry is delete.
        /// </summary>
        /// <param name="data">The data of the index and path.</param>
        private async void OnDeleteEntryClicked((int index, string path) data)
        {
            // Remove the artifact at the selected index
            Model.ArtifactEntries.RemoveAt(data.index);
            // Removing by path keeps the drop box listing in step with the entries.
            _uploadComponent.RemoveFile(data.path);
            await OnChanged();
        }

        /// <summary>
        /// Whether each artifact is published with a reset or not.
        /// </summary>
        [Parameter]
        public bool ClearOnPublish { get; set; } = true;

        /// <summary>
        /// Provides an optional absolute path for navigating back to a page.
        /// </summary>
        [Parameter]
        public string BackLink { get; set; } = null;

        /// <summary>
        /// Provides an optional absolute path to navigate to after publishing.
        /// </summary>
        [Parameter]
        public string ForwardLink { get; set; } = null;

        /// <summary>
        /// The artifact grouping data bindable to this component.
        /// </summary>
        [Parameter]
        public ArtifactGroupingValidationModel Model { get; set; } = new ArtifactGroupingValidationModel();

        /// <summary>
        /// Whether the buttons are enabled or not.
        /// </summary>
        [Parameter]
        public bool FormButtonsEnabled { get; set; } = true;
    }
}
