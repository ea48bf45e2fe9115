/*
 * Code behind a component that saves a new archive category built from its model's grouping
 * identifier and title. It saves only when the model reports itself valid, then passes the model
 * to GroupingPublished. Categories is reloaded from a new context each time parameters are set.
 * After publishing, the model is replaced with a fresh one unless ClearOnPublish is false, and the
 * component re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using AlneRa.DataAccess;
using System.ComponentModel.DataAnnotations;

namespace AlneRa.Blazor.AdminPages.Shared;

public partial class AddArchiveGroupingComponent
{
    // Callbacks and Parameters
    [Parameter]
    public bool ClearOnPublish { get; set; } = true;

    [Parameter]
    public string BackLink { get; set; }

    [Parameter]
    public string ForwardLink { get; set; }

    [Parameter]
    public EventCallback<ArtifactGroupingValidationModel> GroupingPublished { get; set; }

    [Parameter]
    public ArtifactGroupingValidationModel Model { get; set; } = new();

    [Parameter]
    public bool FormButtonsEnabled { get; set; } = true;

    // Instance Properties
    public List<string> DatesData { get; set; } = [];

    public List<ArchiveCategory> Categories { get; set; } = [];

    public bool IsValid { get; set; } = default;

    public List<ValidationResult> ValidationResults { get; } = [];

    protected override async Task OnParametersSetAsync()
    {
        // Clearing first keeps a reload from appending the same categories again.
        this.Categories.Clear();
        using ArchiveContext context = new();
        this.Categories.AddRange(context.ArchiveCategories);

        await base.OnParametersSetAsync();
    }

    // Methods ========
    public async Task OnAddCategoryClicked()
    {
        // An invalid model saves nothing and raises no callback.
        if (!Model.IsValid)
        {
            return;
        }

        ArchiveCategory category = new ArchiveCategory()
        {
            Description = "",
            ArtifactGroupingIdentifier = this.Model.GroupingIdentifier,
            IsPublicallyVisible = false,
            Title = this.Model.CategoryTitle,
        };

        using ArchiveContext connection = new();
        connection.ArchiveCategories.Add(category);

        await connection.SaveChangesAsync();

        // The callback runs only after the save has finished, so listeners are told about a
        // category that is already stored.
        await this.GroupingPublished.InvokeAsync(this.Model);

        if (ClearOnPublish)
        {
            // The fresh model replaces the parameter value inside this component only;
            // StateHasChanged then renders the empty form.
            this.Model = new();
        }

        this.StateHasChanged();
    }
}
