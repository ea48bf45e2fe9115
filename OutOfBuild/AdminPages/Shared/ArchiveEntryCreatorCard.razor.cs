/*
 * Card for editing one archive entry's validation model, which it receives from its parent and
 * reports back to it. Edits from chip containers and the add-date button all run through
 * OnInputsChanged, which raises ModelChanged and then InputsChanged so the parent can rerun
 * validation. IsValid is refreshed only when the parent passes parameters again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using AlneRa.Blazor.CustomComponents;
using AlneRa.DataAccess;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public partial class ArchiveEntryCreatorCard : ComponentBase
    {
        public UploadDropBox _uploadDropBox;

        [Parameter]
        public FilePathListing MainFilePath { get; set; } = null;
        [Parameter]
        public EventCallback<ArtifactEntryValidationModel> ModelChanged { get; set; }
        [Parameter]
        public EventCallback InputsChanged { get; set; }
        [Parameter][NotNull]
        public required ArtifactEntryValidationModel Model { get; set; }
        [Parameter][NotNull]
        public required int ArtifactEntryIndex { get; set; }
        [Parameter]
        public EventCallback<(int,string)> OnEntryDeletedClicked { get; set; }

        public bool IsValid { get; set; }
        /// <summary>
        /// Builds a new list from the model's results on every read.
        /// </summary>
        public List<ValidationResult> ValidationResults => Model.ValidationResults.ToList();

        protected override Task OnParametersSetAsync()
        {
            // This is copied once per parameter set, so it lags behind edits until the parent
            // rerenders the card.
            IsValid = Model.IsValid;
            return Task.CompletedTask;
        }

        public async Task OnInputsChanged()
        {
            // Each callback is invoked only if a handler is bound, and ModelChanged is raised
            // first.
            if (ModelChanged.HasDelegate)
                await ModelChanged.InvokeAsync();

            if (InputsChanged.HasDelegate)
                await InputsChanged.InvokeAsync();
        }



        public async Task HandleChipContainerEnter<Type>(KeyboardEventArgs args, ChipContainer<Type> container, Type value, Action resetInputAction)
        {
            // Other keys do nothing, and so does Enter with a null value.
            if (args.Key == "Enter")
            {
                if (value != null)
                {
                    container.LocalValues.Add(value);
                    resetInputAction();
                    await container.ValuesChanged.InvokeAsync();
                    await OnInputsChanged();
                }
            }
        }
        public async Task HandleAssociatedDateChipContainerAdd(MouseEventArgs args)
        {
            // Adds an empty date entry for the user to fill in, then notifies the parent.
            Model.AssociatedDates.Add(new DateFieldsValidationModel());
            await OnInputsChanged();
        }
    }
}
