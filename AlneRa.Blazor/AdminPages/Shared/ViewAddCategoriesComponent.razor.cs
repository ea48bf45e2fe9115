/*
 * Serves an admin page at /categories that shows a category list and adds an "Add Category" button
 * to the list's content. Clicking a list item opens the creator dialog filled in for editing, the
 * button opens it empty, and delete asks for confirmation first. Edits and additions are saved
 * through a new database context for each operation, while deletion goes through the category
 * provider. After each change, the page refreshes the list through the component reference it
 * captured during rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AlneRa.DataAccess;
using MudBlazor;
using Npgsql;

namespace AlneRa.Blazor.AdminPages.Shared;

[Route("/categories")]
public class ViewAddCategoriesComponent : ComponentBase
{
    [Inject]
    private ILogger<ViewAddCategoriesComponent> Logger { get; set; } = null!;
    
    [Inject]
    private IDbContextFactory<ApplicationDbContext> DbContextFactory { get; set; } = null!;
    
    [Inject]
    private IArchiveCategoryProvider CategoryProvider { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree, so it stays null until the first
    /// render has run.
    /// </summary>
    private CategoriesListComponent _categoriesListComponent = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diffing can match the same frames on
        // every render.
        builder.OpenComponent<CategoriesListComponent>(0);
        builder.AddComponentParameter(1, "ListItemClickedCallback", EventCallback.Factory.Create<ArchiveCategory>(this, ShowFilledDialog));
        builder.AddComponentParameter(2, "ShowDeleteButton", true);
        builder.AddComponentParameter(3, "OnDeleteClickedCallback", EventCallback.Factory.Create<ArchiveCategory>(this, DeleteCategory));
        // The button is passed as the list's ChildContent, so the list component decides where it
        // appears.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudButton>(5);
            content.AddComponentParameter(6, "Variant", Variant.Filled);
            content.AddComponentParameter(7, "Color", Color.Primary);
            content.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            content.AddAttribute(9, "ChildContent", (RenderFragment)(buttonContent =>
            {
                buttonContent.AddContent(10, "Add Category");
            }));
            content.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(11, reference =>
        {
            _categoriesListComponent = (CategoriesListComponent)reference;
        });
        builder.CloseComponent();
    }

    private async Task DeleteCategory(ArchiveCategory category)
    {
        bool? result = await DialogService.ShowMessageBox(
            "Confirm",
            "Delete " + category.Name + "?",
            yesText: "Delete", cancelText: "Cancel");
        
        // A dismissed message box gives null, which GetValueOrDefault turns into false and treats
        // as a refusal.
        if (!result.GetValueOrDefault())
            return;
        
        try
        {
            await CategoryProvider.DeleteCategoryAsync(category);
        }
        catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.ForeignKeyViolation)
        {
            // The database refuses to delete a category that groupings still use.
            await DialogService.ShowMessageBox("Not deleted", category.Name + " is used by archive groupings.");
            return;
        }
        // Reached only after a successful delete. The foreign-key case returns early, and any
        // other exception propagates without a refresh.
        await _categoriesListComponent.RefreshData();
        StateHasChanged();
    }

    private async Task ShowFilledDialog(ArchiveCategory category)
    {
        CategoryValidationModel validationModel = CategoryValidationModel.FromArchiveCategory(category);
        
        var parameters = new DialogParameters
        {
            { "ValidationModel", validationModel },
            { "IsUpdate", true },
            {"OriginalName", category.Name}
        };
        
        var options = new DialogOptions() { CloseOnEscapeKey = true, BackdropClick = false };
        
        // The dialog works on the validation model, and the category itself is changed only after
        // the dialog returns data.
        IDialogReference dialog = await DialogService.ShowAsync<CategoryCreatorDialog>("Create a Category", parameters, options);
        
        DialogResult? result = await dialog.Result;
        
        // A cancelled or null result ends the method without saving anything.
        if (!(result is null || result.Canceled) && _categoriesListComponent is not null)
        {
            // A result that is not cancelled but has no data counts as an error here, so it is
            // logged and thrown.
            if (result.Data is null)
            {
                Logger.LogError("The new category received by the result had a null data result member.");
                throw new NullReferenceException("The new category received by the result had a null data result member.");
            }
            
            CategoryValidationModel model = (CategoryValidationModel)result.Data;
            
            // Copies the dialog's values onto the category instance from the list. Update then
            // attaches it to the new context as modified, so SaveChanges writes the row by its
            // key.
            CategoryValidationModel.UpdateArchiveCategory(model, category);
            
            await using var context = await DbContextFactory.CreateDbContextAsync();
            context.ArchiveCategories.Update(category);
            await context.SaveChangesAsync();
            StateHasChanged();
            await _categoriesListComponent.RefreshData();
        }
    }

    private async Task OnAddClick()
    {
        var options = new DialogOptions() { CloseOnEscapeKey = true, BackdropClick = false };
        // Unlike the edit path, no parameters are passed to the dialog.
        IDialogReference dialog = await DialogService.ShowAsync<CategoryCreatorDialog>("Create a Category", options);
        
        DialogResult? result = await dialog.Result;
        
        // A missing Data value is skipped silently here, unlike the edit path, which throws.
        if (!(result is null || result.Canceled) && _categoriesListComponent is not null && result.Data is not null)
        {
            await using var context = await DbContextFactory.CreateDbContextAsync();

            // Add marks the converted category as new, so SaveChanges inserts it as a row.
            context.ArchiveCategories.Add(CategoryValidationModel.ToArchiveCategory((CategoryValidationModel)result.Data));
            await context.SaveChangesAsync();
            StateHasChanged();
            await _categoriesListComponent.RefreshData();
        }
    }
}
