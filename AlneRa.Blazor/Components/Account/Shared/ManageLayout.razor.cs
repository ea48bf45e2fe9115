using Microsoft.AspNetCore.Components;
using AlneRa.Blazor.Components.Layout;

namespace AlneRa.Blazor.Components.Account.Shared;

/// <summary>
/// Nested inside MainLayout, so pages using this layout get both.
/// </summary>
[Layout(typeof(MainLayout))]
public class ManageLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<h1>Manage your account</h1>\n\n");
        __builder.OpenElement(1, "div");
        __builder.AddMarkupContent(2, "<h2>Change your account settings</h2>\n    <hr>\n    ");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "row");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "col-lg-3");
        // Account navigation fills the narrow left column.
        __builder.OpenComponent<AlneRa.Blazor.Components.Account.Shared.ManageNavMenu>(7);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\n        ");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "col-lg-9");

        // Body is the page using this layout, rendered in the wide right column.
        __builder.AddContent(11, Body);
        __builder.CloseElement();

        __builder.CloseElement();

        __builder.CloseElement();
    }
}
