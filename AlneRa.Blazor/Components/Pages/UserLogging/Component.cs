/*
 * Renders nothing: BuildRenderTree adds no frames, so the component produces empty output.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AlneRa.Blazor.Components.Pages.UserLogging
{
    public class Component : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }
    }
}
