/*
 * Renders a card titled Categories that lists each loaded archive category by name, with an
 * optional delete button on each item, followed by any child content. On initialization it fetches
 * categories from the injected provider into a private list, and the render tree enumerates that
 * list. RefreshData reloads the list and asks for a re-render, for a parent that holds a reference
 * to this component. Clicks on an item and clicks on its delete button go to the parent through
 * the two callbacks, and each passes the clicked category.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages.Shared;

[Route("/categorieslist")]
public class CategoriesListComponent : ComponentBase
{
    // Component variables 
    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;
    [Parameter]
    public EventCallback<ArchiveCategory> ListItemClickedCallback { get; set; }
    
    [Parameter]
    public bool ShowDeleteButton { get; set; } = false;
    [Parameter]
    public EventCallback<ArchiveCategory> OnDeleteClickedCallback { get; set; }
    
    // Private variables
    private List<ArchiveCategory> _categories = new();
    [Inject]
    private ILogger<CategoriesListComponent> Logger { get; set; } = null!;
    [Inject]
    private IArchiveCategoryProvider CategoryProvider { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed per position in the code, not per item, so every loop iteration
    /// reuses 15 to 18 and the renderer's diff can match items between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4 ma-2 rounded");
        builder.AddComponentParameter(2, "Elevation", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paperBuilder =>
        {
            paperBuilder.OpenComponent<MudText>(4);
            paperBuilder.AddComponentParameter(5, "Typo", Typo.h6);
            paperBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(7, "Categories");
            }));
            paperBuilder.CloseComponent();
            paperBuilder.AddMarkupContent(8, "\r\n    ");

            paperBuilder.OpenComponent<MudDivider>(9);
            paperBuilder.AddComponentParameter(10, "Class", "mb-2");
            paperBuilder.CloseComponent();
            paperBuilder.AddMarkupContent(11, "\r\n    ");

            paperBuilder.OpenComponent<MudList<string>>(12);
            paperBuilder.AddComponentParameter(13, "Clickable", "true");
            paperBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // Empty until OnInitializedAsync has finished loading, so the first render may
                // show an empty list.
                foreach (ArchiveCategory category in _categories)
                {
                    listBuilder.OpenComponent<MudListItem<string>>(15);
                    // The lambda captures this iteration's category, so each item reports its own
                    // category rather than the last one in the loop.
                    listBuilder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCategoryItemClicked(category)));
                    listBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.AddContent(18, category.Name);
                        // The delete button sits inside the list item; MudIconButton stops its
                        // click there, so the item's OnClick does not also run.
                        if (ShowDeleteButton)
                        {
                            itemBuilder.OpenElement(19, "MudListItemMeta");
                            itemBuilder.AddAttribute(20, "ActionPosition", "ActionPosition.End");
                            itemBuilder.OpenComponent<MudIconButton>(21);
                            itemBuilder.AddComponentParameter(22, "Icon", Icons.Material.Filled.Delete);
                            itemBuilder.AddComponentParameter(23, "Color", Color.Error);
                            itemBuilder.AddComponentParameter(24, "Size", Size.Small);
                            itemBuilder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => HandleDeleteClick(category)));
                            itemBuilder.CloseComponent();
                            itemBuilder.CloseElement();
                        }
                    }));
                    listBuilder.CloseComponent();
                }
            }));
            paperBuilder.CloseComponent();
            paperBuilder.AddMarkupContent(26, "\r\n    ");
            // The parent's child content appears below the list, inside the same card.
            paperBuilder.AddContent(27, ChildContent);
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadCategories();
    }

    private async Task LoadCategories()
    {
        List<ArchiveCategory>? categories = await CategoryProvider.GetAllArchiveCategories();
        // A null result is logged and treated as no data; an empty but non-null list is assigned
        // without logging.
        if (categories == null)
        {
            Logger.LogError("There were no categories in the database when attempting to load the list of categories.");
            _categories.Clear();
            return;
        }

        // ToList copies the result, so later changes to the provider's list do not change what is
        // rendered.
        _categories = categories.ToList();
    }

    /// <summary>
    /// A direct method call from a parent is not a component event, so StateHasChanged is needed to
    /// render the reloaded list.
    /// </summary>
    public async Task RefreshData()
    {
        await LoadCategories();
        StateHasChanged();
    }

    /// <summary>
    /// If the parent set no callback, InvokeAsync completes without doing anything, so clicks are
    /// then ignored.
    /// </summary>
    private async Task OnCategoryItemClicked(ArchiveCategory category)
    {
        await ListItemClickedCallback.InvokeAsync(category);
    }
    private async Task HandleDeleteClick(ArchiveCategory category)
    {
        await OnDeleteClickedCallback.InvokeAsync(category);
    }
}
