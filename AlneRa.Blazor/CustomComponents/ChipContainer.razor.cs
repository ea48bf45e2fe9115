/*
 * Renders a wrapping row of MudBlazor chips, one per entry in the bound list, followed by a slot
 * for caller-supplied input and a submit button. The input slot is given this component, so its
 * markup can call AddItem. Adding and chip-close removal both change the caller's list in place
 * and then raise ItemsChanged; removal also raises ItemRemoved.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AlneRa.Blazor.CustomComponents;

public class ChipContainer<T> : ComponentBase
{
    [Parameter] public bool DeleteEnabled { get; set; } = true;
    [Parameter] public required List<T> Items { get; set; } = [];

    [Parameter] public EventCallback<List<T>> ItemsChanged { get; set; }

    [Parameter] public EventCallback<T> ItemRemoved { get; set; }

    /// <summary>
    /// Default chip text: null items show as an empty string.
    /// </summary>
    [Parameter] public Func<T, string> DisplayFunc { get; set; } = item => item?.ToString() ?? string.Empty;

    [Parameter] public RenderFragment<ChipContainer<T>> InputContent { get; set; } = null!;
    [Parameter] public RenderFragment SubmitButton { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-wrap ga-2 align-center");

        foreach (var item in Items)
        {
            // The branches differ only in the OnClose handler; each uses its own sequence numbers
            // so the two chip shapes stay distinct when diffing.
            if (DeleteEnabled)
            {
                builder.OpenComponent<MudChip<T>>(2);
                builder.AddComponentParameter(3, "Color", Color.Primary);
                // The lambda captures this iteration's item, so closing a chip removes exactly
                // that value.
                builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create<MudChip<T>>(this, () => RemoveItem(item)));
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, DisplayFunc(item))));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudChip<T>>(7);
                builder.AddComponentParameter(8, "Color", Color.Primary);
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, DisplayFunc(item))));
                builder.CloseComponent();
            }
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "style", "min-width: 150px;");
        if (InputContent is not null)
        {
            builder.AddContent(13, InputContent(this));
        }
        builder.CloseElement();

        builder.AddContent(14, SubmitButton);
        builder.CloseElement();
    }

    /// <summary>
    /// Null or blank-string items are ignored, as are duplicates by Equals: adding "a" twice raises
    /// ItemsChanged once.
    /// </summary>
    public async Task AddItem(T item)
    {
        if (item is null || (item is string str && string.IsNullOrWhiteSpace(str)))
            return;
        if (!Items.Contains(item))
        {
            Items.Add(item);
            await ItemsChanged.InvokeAsync(Items);
        }
    }

    private async Task RemoveItem(T item)
    {
        // Removes the first equal entry; both events fire even if nothing matched.
        Items.Remove(item);
        await ItemsChanged.InvokeAsync(Items);
        await ItemRemoved.InvokeAsync(item);
    }
}
