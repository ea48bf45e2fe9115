/*
 * Renders a multi-part identifier editor with one text field per entry in IdentifierFields,
 * FieldSeparator shown between the fields, and the combined value shown above them. The fields
 * come either from the IdentifierFields parameter or from the field names of a category assigned
 * to VerifyFormatCategory, and both paths write to the same private list. Each edit updates that
 * field's model, revalidates every field, and raises ValueChanged with the joined value. IsValid
 * and an error alert reflect whether any field is still empty, and they are recomputed when
 * parameters are set and after each input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using AlneRa.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public class IdentifierTextBox : ComponentBase
    {
        [Inject]
        private IArchiveCategoryProvider CategoryProvider { get; set; } = null!;

        [Parameter]
        public required string FieldSeparator { get; set; } = "-";

        private List<IdentifierFieldValidationModel> _identifierFields = new List<IdentifierFieldValidationModel>();

        [Parameter]
        public required List<IdentifierFieldValidationModel> IdentifierFields
        {
            get => _identifierFields;
            // Null becomes an empty list, so rendering and validation can enumerate without null
            // checks; a non-null list is kept by reference, so edits change the parent's own model
            // objects.
            set => _identifierFields = value ?? new List<IdentifierFieldValidationModel>();
        }


        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }


        /// <summary>
        /// Starts false and is set only by ValidateFields.
        /// </summary>
        public bool IsValid { get; set; } = false;

        private bool _identifierError = false;

        private ArchiveCategory? _verifyFormatCategory;

        /// <summary>
        /// Setting a category clears the current fields and adds one empty field per entry in
        /// FieldNames; null is ignored and keeps the previous category and fields. Because the list
        /// is cleared in place, a list the parent passed in through IdentifierFields is emptied as
        /// well.
        /// </summary>
        public ArchiveCategory? VerifyFormatCategory
        {
            get
            {
                return _verifyFormatCategory;
            }
            set
            {
                if (value is not null)
                {
                    // Reset identifier fields
                    _identifierFields.Clear();

                    _verifyFormatCategory = value;
                    // Create the new set of requested fields
                    foreach (string fieldName in value.FieldNames)
                    {
                        _identifierFields.Add(new IdentifierFieldValidationModel { Name = fieldName, Value = "" });
                    }
                }
            }
        }

        public string Value
        {
            // Empty fields are dropped before joining, so fields "A", "", "C" with separator "-"
            // give "A-C", not "A--C"; if every field is empty the result is an empty string.
            get => string.Join(FieldSeparator, IdentifierFields.Select(f => f.Value).Where(v => !string.IsNullOrEmpty(v)));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(4, "Item Identifier: ");
                textBuilder.AddContent(5, Value);
            }));
            builder.CloseComponent();

            // Set by ValidateFields; shows the alert while at least one field is empty.
            if (_identifierError)
            {
                builder.OpenComponent<MudAlert>(6);
                builder.AddComponentParameter(7, "Severity", Severity.Error);
                builder.AddComponentParameter(8, "Class", "mt-4");
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(alertBuilder =>
                {
                    alertBuilder.AddContent(10, "All identifier fields must be filled in.");
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudDivider>(11);
            builder.AddComponentParameter(12, "DividerType", DividerType.Middle);
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\r\n");

            builder.OpenComponent<MudGrid>(14);
            builder.AddComponentParameter(15, "Class", "pt-0 pl-4 pr-4");
            builder.AddComponentParameter(16, "Justify", Justify.FlexStart);
            builder.AddComponentParameter(17, "AlignItems", "AlignItems.Center");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                // A separator item follows every field but the last, so three fields render as
                // field, separator, field, separator, field.
                for (int i = 0; i < IdentifierFields.Count; i++)
                {
                    // Declared inside the loop so each ValueChanged lambda captures its own field
                    // model.
                    IdentifierFieldValidationModel field = IdentifierFields[i];

                    gridBuilder.OpenComponent<MudItem>(19);
                    gridBuilder.AddComponentParameter(20, "Class", "pt-6");
                    gridBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudTextField<string>>(22);
                        itemBuilder.AddComponentParameter(23, "Label", field.Name);
                        // With Immediate on, the value updates while the user types, debounced by
                        // 100 ms, instead of only when the field loses focus.
                        itemBuilder.AddComponentParameter(24, "DebounceInterval", 100d);
                        itemBuilder.AddComponentParameter(25, "Immediate", true);
                        itemBuilder.AddComponentParameter(26, "Value", field.Value);
                        itemBuilder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, async (string newValue) =>
                        {
                            // The model is written first so that Value and validation in
                            // OnInputChanged see the new text.
                            field.Value = newValue;
                            await OnInputChanged();
                        }));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();

                    if (i < IdentifierFields.Count - 1)
                    {
                        gridBuilder.OpenComponent<MudItem>(28);
                        gridBuilder.AddComponentParameter(29, "Class", "pt-6");
                        gridBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(separatorBuilder =>
                        {
                            separatorBuilder.OpenComponent<MudText>(31);
                            separatorBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(separatorTextBuilder =>
                            {
                                separatorTextBuilder.AddContent(33, FieldSeparator);
                            }));
                            separatorBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs on the first render and whenever the parent passes parameters, so a newly supplied
        /// list with empty values shows the error at once.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Validate fields when the set of identifier fields are initially loaded
            ValidateFields();
            StateHasChanged();
        }

        /// <summary>
        /// Validation runs before the callback so IsValid is already current when the parent's
        /// ValueChanged handler reads it.
        /// </summary>
        private async Task OnInputChanged()
        {
            // Validate fields after input is received
            ValidateFields();
            await ValueChanged.InvokeAsync(Value);
        }

        private void ValidateFields()
        {
            // Check if any fields have not been filled in
            _identifierError = IdentifierFields.Any(f => string.IsNullOrEmpty(f.Value));

            IsValid = !_identifierError;
        }
    }
}
