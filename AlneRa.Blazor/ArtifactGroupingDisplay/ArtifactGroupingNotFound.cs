/*
 * Shows a centred 404 heading on an elevated paper, reached either bare or with one extra route
 * segment that becomes a message line under the heading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using AlneRa.FileViewer;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.ArtifactGroupingDisplay;


[Route("/grouping-not-found")]
[Route(@"/grouping-not-found/{Message}")]
public class ArtifactGroupingNotFound : ComponentBase
{
    /// <remarks><b>Generated Razor Parameter that targets route so parameters are passed in.</b></remarks>
    [Parameter] public string? Message { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4 ma-2 rounded");
        builder.AddComponentParameter(2, "Elevation", 3);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(0);
            content.AddComponentParameter(1, "Typo", Typo.h1);
            content.AddComponentParameter(2, "Align", Align.Center);
            content.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "404: Artifact Not Found!")));
            content.CloseComponent();

            // The message line appears only when the second route supplied a non-empty segment;
            // the bare route leaves Message null.
            if (!string.IsNullOrEmpty(Message))
            {
                // Sequences 4 to 7 differ from the heading's 0 to 3, so the conditional frames
                // never share numbers with the heading when the message appears or disappears.
                content.OpenComponent<MudText>(4);
                content.AddComponentParameter(5, "Typo", Typo.body1);
                content.AddComponentParameter(6, "Align", Align.Center);
                content.AddComponentParameter(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, Message)));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
