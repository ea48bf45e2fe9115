// Stand-in for the MudExRichTextEditor package (no registry here serves it): a plain text area
// that edits the post's HTML source, with the parameters BlogEditor sets.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MudExRichTextEditor.Types
{
    public enum GetHtmlBehavior
    {
        Default,
        SemanticHtml
    }
}

namespace MudExRichTextEditor
{
    using MudExRichTextEditor.Types;

    public class MudExRichTextEdit : ComponentBase
    {
        [Parameter] public string? Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public int Height { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Placeholder { get; set; }
        [Parameter] public GetHtmlBehavior ValueHtmlBehavior { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// This stub renders a bare textarea of the HTML source and never uses ChildContent or
        /// ValueHtmlBehavior, unlike MudExRichTextEditor, which shows a formatted rich text editor.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "textarea");
            builder.AddAttribute(1, "class", Class);
            builder.AddAttribute(2, "style", $"width: 100%; height: {Height}px;");
            builder.AddAttribute(3, "placeholder", Placeholder);
            builder.AddAttribute(4, "readonly", ReadOnly);
            builder.AddAttribute(5, "value", Value);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                args => ValueChanged.InvokeAsync(args.Value?.ToString() ?? string.Empty)));
            builder.CloseElement();
        }
    }
}
