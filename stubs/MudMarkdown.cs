// Stand-in for the MudBlazor.Markdown component (no registry here serves that package):
// renders its Value, a markdown text, as HTML through Markdig.
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MudBlazor;

public class MudMarkdown : ComponentBase
{
    [Parameter]
    public string? Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mud-markdown-body");
        builder.AddMarkupContent(2, Markdown.ToHtml(Value ?? string.Empty));
        builder.CloseElement();
    }
}
