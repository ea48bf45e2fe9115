namespace AlneRa.Blazor.Components.Layout;

/// <summary>
/// The error MainLayout shows above the page, with the CSS class of its box.
/// </summary>
public class ErrorMessages
{
    public string? ErrorMessageCss { get; set; }

    public string? ErrorMessage { get; set; }
}
