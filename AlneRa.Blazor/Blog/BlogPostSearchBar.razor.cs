using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AlneRa.Blazor.Blog;

public partial class BlogPostSearchBar
{
    /// <summary>
    /// Raised with the typed terms when Enter is pressed.
    /// </summary>
    [Parameter]
    public EventCallback<string> SearchTermsChanged { get; set; }

    /// <summary>
    /// Read by the table when it runs the search.
    /// </summary>
    public BlogPostSearchFilterType SelectedFilter { get; private set; } = BlogPostSearchFilterType.All;

    private string _searchTerms = "";

    private async Task OnKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Enter")
        {
            await SearchTermsChanged.InvokeAsync(_searchTerms);
        }
    }
}
