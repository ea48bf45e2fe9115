/*
 * Backs an admin dialog where a category's fields are defined: how many there are, their names,
 * their descriptions and the separator between them. The field-name and field-description lists
 * are kept at the length of NumFields, and a format preview string is rebuilt from the names and
 * the separator. Child field cards report edits back by index. Submit validates the form and
 * closes the dialog, returning the edited model as its result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MudBlazor;
using AlneRa.Blazor.CustomComponents;
using AlneRa.DataAccess;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public partial class CategoryCreatorDialog
    {
        [CascadingParameter]
        private IMudDialogInstance MudDialog { get; set; } = null!;

        [Parameter]
        public CategoryValidationModel ValidationModel { get; set; } = null!;

        [Parameter]
        public string OriginalName { get; set; } = string.Empty;

        private MudForm _form = null!;

        [Parameter]
        public bool IsUpdate { get; set; } = false;

        private string FormatPreview { get; set; } = string.Empty;

        [Inject]
        private IArchiveCategoryProvider CategoryProvider { get; set; } = null!;

        protected override void OnParametersSet()
        {
            // With no model passed in, a new one starts with one field; otherwise the field count
            // is taken from the names already present.
            if (ValidationModel == null)
            {
                ValidationModel = new CategoryValidationModel
                {
                    NumFields = 1,
                };
            }
            else
            {
                ValidationModel.NumFields = ValidationModel.FieldNames.Count;
            }
            UpdateFormatPreview();
        }

        private void OnNumFieldsChanged(int newCount)
        {
            // Counts below 1 are ignored, so at least one field always remains.
            if (newCount < 1) return;
            ValidationModel.NumFields = newCount;
            UpdateStateFromModel();
        }

        private void UpdateStateFromModel()
        {
            ValidationModel.FieldNames ??= [];
            ValidationModel.FieldDescriptions ??= [];
            
            // Lists are padded or trimmed at the end only. For example, names ["A","B"] with
            // NumFields 4 become ["A","B","Field 3","Field 4"], and shrinking back to 1 leaves
            // ["A"].
            while (ValidationModel.FieldNames.Count < ValidationModel.NumFields)
            {
                ValidationModel.FieldNames.Add($"Field {ValidationModel.FieldNames.Count + 1}");
            }
            while (ValidationModel.FieldNames.Count > ValidationModel.NumFields)
            {
                ValidationModel.FieldNames.RemoveAt(ValidationModel.FieldNames.Count - 1);
            }
            // Descriptions are padded with empty strings, so they stay index-aligned with the
            // names.
            while (ValidationModel.FieldDescriptions.Count < ValidationModel.NumFields)
            {
                ValidationModel.FieldDescriptions.Add("");
            }
            while (ValidationModel.FieldDescriptions.Count > ValidationModel.NumFields)
            {
                ValidationModel.FieldDescriptions.RemoveAt(ValidationModel.FieldDescriptions.Count - 1);
            }

            UpdateFormatPreview();
            // Triggers a re-render so the card list and preview show the new field count.
            StateHasChanged();
        }

        private void UpdateFormatPreview()
        {
            // Empty names show as "<...>". For example, names ["Date",""] with separator "_" give
            // "<Date>_<...>".
            var formatParts = ValidationModel.FieldNames.Select(name => string.IsNullOrEmpty(name) ? "<...>" : $"<{name}>");
            FormatPreview = string.Join(ValidationModel.FieldSeparator, formatParts);
        }

        private async Task Submit()
        {
            // Runs the form's validators before IsValid is checked.
            await _form.Validate();

            if (!_form.IsValid)
            {
                return;
            }
            // The dialog result carries the edited model itself.
            MudDialog.Close(DialogResult.Ok(ValidationModel));
        }

        private void Cancel() => MudDialog.Cancel();

        private void HandleNameUpdate((int index, string value) data)
        {
            // An update whose index is at or past the current count is dropped.
            if (data.index < ValidationModel.FieldNames.Count)
            {
                ValidationModel.FieldNames[data.index] = data.value;
                UpdateFormatPreview();
            }
        }

        private void HandleDescriptionUpdate((int index, string value) data)
        {
            if (data.index < ValidationModel.FieldDescriptions.Count)
            {
                // Descriptions do not appear in the preview, so it is not rebuilt here.
                ValidationModel.FieldDescriptions[data.index] = data.value;
            }
        }
    }
}
