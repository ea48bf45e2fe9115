/*
 * Builds a MudBlazor dialog by hand in the render tree. It shows a title that reads as edit or add
 * depending on IsUpdate, the grouping form with its own buttons turned off, and Cancel and OK
 * buttons. OK closes the cascaded dialog instance with Model as an Ok result, and Cancel cancels
 * it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages.Shared;

public class AddGroupingDialog : ComponentBase
{
    [Parameter]
    public required ArtifactGroupingValidationModel Model {get; set;}
    [Parameter]
    public bool IsUpdate { get; set; } = false;
    [CascadingParameter]
    MudBlazor.IMudDialogInstance? MudDialog { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that rise within each fragment, so Blazor's diffing
        // can match frames across renders; reusing or reordering them would break that matching.
        builder.OpenComponent<MudDialog>(0);

        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, IsUpdate ? "Edit a Grouping" : "Add a Grouping")));
            title.CloseComponent();
        }));

        builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AddArchiveGroupingComponent>(7);
            content.AddComponentParameter(8, "Model", Model);
            // The form's own buttons are off so that the Cancel and OK actions below are the only
            // way to end the dialog.
            content.AddComponentParameter(9, "FormButtonsEnabled", false);
            content.CloseComponent();
        }));

        builder.AddAttribute(10, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(11);
            actions.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            actions.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, "Cancel")));
            actions.CloseComponent();

            actions.AddMarkupContent(15, "\r\n        ");

            actions.OpenComponent<MudButton>(16);
            actions.AddComponentParameter(17, "Color", Color.Primary);
            actions.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmit));
            actions.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, "OK")));
            actions.CloseComponent();
        }));

        builder.CloseComponent();
    }

    private void OnCancel(MouseEventArgs args)
    {
        // With no cascaded dialog instance, this click does nothing.
        MudDialog?.Cancel();
    }

    private void OnSubmit(MouseEventArgs args)
    {
        // The caller receives Model as the data of the Ok result.
        MudDialog?.Close(DialogResult.Ok(Model));
    }
}
