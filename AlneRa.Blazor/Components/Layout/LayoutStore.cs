using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor.Components.Layout;

/// <summary>
/// What a page puts into MainLayout's header bar: its subheader and its main buttons. Both are
/// empty until a page sets them.
/// </summary>
public class LayoutStore
{
    public RenderFragment? Subheader { get; set; }

    public RenderFragment? MainButtons { get; set; }
}
