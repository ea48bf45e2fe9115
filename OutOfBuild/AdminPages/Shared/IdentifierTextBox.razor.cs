/*
 * Text box that builds an identifier by joining several field values with a separator and reports
 * whether every field is filled in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using AlneRa.DataAccess;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public partial class IdentifierTextBox : ComponentBase
    {
        [Parameter][NotNull]
        public required string FieldSeparator { get; set; }
        [Parameter][NotNull]
        public required List<IdentifierFieldValidationModel> IdentifierFields { get; set; }
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        public ArchiveCategory VerifyFormatCategory { get; set; }
        public bool IsValid { get; set; }
        /// <summary>
        /// Skips null or empty fields, so fields "AB", "", "7" with separator "-" give "AB-7". An
        /// empty field list gives an empty string.
        /// </summary>
        public string? Value =>
            string.Join(FieldSeparator, IdentifierFields
                                  .Select(f => f.Value)
                                  .Where(s => !string.IsNullOrEmpty(s))
                                  );

        /// <summary>
        /// This is recomputed on each parameter set, not on each edit inside the component.
        /// </summary>
        protected override void OnParametersSet()
        {
            // True only when every field is filled in; an empty field list counts as valid.
            IsValid = IdentifierFields.All(f => !string.IsNullOrEmpty(f.Value));
        }
    }
}
