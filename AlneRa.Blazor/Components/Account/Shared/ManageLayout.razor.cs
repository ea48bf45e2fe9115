/*
 * Nested account-management layout rendered inside MainLayout. It shows a heading block and a
 * two-column row, with ManageNavMenu in the narrow col-lg-3 column and the routed page's Body in
 * the col-lg-9 column.
 */
using Microsoft.AspNetCore.Components;
using AlneRa.Blazor.Components.Layout;

namespace AlneRa.Blazor.Components.Account.Shared;

[Layout(typeof(MainLayout))]
public class ManageLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h1>Manage your account</h1>\n\n");
        builder.OpenElement(1, "div");
        builder.AddMarkupContent(2, "<h2>Change your account settings</h2>\n    <hr>\n    ");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-lg-3");
        builder.OpenComponent<AlneRa.Blazor.Components.Account.Shared.ManageNavMenu>(7);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n        ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-lg-9");

        builder.AddContent(11, Body);
        // Closes col-lg-9. The next two closes end the row and the outer div, so the three
        // OpenElement calls are closed in reverse order.
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }
}
