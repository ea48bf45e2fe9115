/*
 * Blazor component that renders one fixed heading and ignores any parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AlneRa.Blazor.ArtifactGroupingDisplay;

public class FileDisplayBase : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence number 0 is the only frame, so every render emits identical markup.
        builder.AddMarkupContent(0, "<h3>FileDisplayBase</h3>");
    }
}
