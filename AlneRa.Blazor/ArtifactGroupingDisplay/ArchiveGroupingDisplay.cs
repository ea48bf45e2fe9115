/*
 * Loads one archived grouping by the integer in its route, with its category, type, identifier
 * fields, view counter and each child entry's related data, then draws it as MudBlazor panels. A
 * failed parse or lookup redirects to the not-found page and leaves the component empty. In an
 * interactive render, the view counter is either created at one or incremented, then saved before
 * a re-render is requested. BuildRenderTree lays out the title, a file carousel, a description and
 * identifier grid, and one entry display per child, using static helpers that wrap each piece in
 * its own sequence region.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using AlneRa.FileViewer;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.ArtifactGroupingDisplay;


/// <summary>
/// Displays one archived grouping by id and counts a view each time its parameters are set in an
/// interactive render, so a re-render with new parameters is counted again.
/// </summary>
[Route(@"/archive/{GroupingIdString}")]
public class ArchiveGroupingDisplay : ComponentBase
{
    /// <remarks><b>Generated Razor Parameter that targets route so parameters are passed in.</b></remarks>
    [Parameter]
    public string GroupingIdString { get; set; }

	/// <summary>
	/// Stays null until a lookup succeeds; BuildRenderTree draws nothing while it is null.
	/// </summary>
	private ArtifactGrouping? _artifactGrouping { get; set; } = null;

    [Inject]
    IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null;
    [Inject]
    NavigationManager NavigationManager { get; set; } = null;
    [Inject]
    IArtifactGroupingProvider GroupingProvider { get; set; } = null;

    int _groupingId { get; set; }


	protected override async Task OnParametersSetAsync()
	{
        // A route segment that is not an integer, or is out of range, redirects like an unknown id.
        if (!int.TryParse(GroupingIdString, out int groupingId))
        {
            // Neither a forced reload nor a history replacement; the not-found page is pushed as a
            // normal client navigation.
            NavigationManager.NavigateTo("/grouping-not-found", false, false);
            return;
        }
        _groupingId = groupingId;

 
        using ApplicationDbContext context = await ContextFactory.CreateDbContextAsync();

        // Every navigation that the render helpers read is loaded eagerly here, because rendering
        // reads these entities after the context has been disposed at the end of this method.
        ArtifactGrouping? grouping = await context.ArtifactGroupings
            .Include(g => g.Category)
            .Include(g => g.IdentifierFields)
            .Include(g => g.Type)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.StorageLocation)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Type)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Files)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Tags)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.ListedNames)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Defects)
            .Include(g => g.ViewCount)
            .FirstOrDefaultAsync(g => g.Id == _groupingId);


        if (grouping == null)
        {
            NavigationManager.NavigateTo("/grouping-not-found", false, false);
            return;
        }

        _artifactGrouping = grouping;

        // The prerender of a visit shows the grouping without counting; its interactive render counts.
        if (!RendererInfo.IsInteractive)
        {
            return;
        }

        if (_artifactGrouping!.ViewCount == null)
        {
            // With no counter row yet, the first counted view starts at one, and the new row is
            // linked to the grouping and added so the save inserts it.
            ArtifactGroupingViewCount viewCount = new() { Grouping = grouping, Views = 1 };
            _artifactGrouping.ViewCount = viewCount;
            context.Add(viewCount);
        }
        else
        {
            // The existing counter is tracked by this context, so the save below writes the
            // increment.
            _artifactGrouping.ViewCount.Views++;
        }

        // The save must run before the method returns, because the using declaration disposes the
        // context on return.
        await context.SaveChangesAsync();

        StateHasChanged();

        await base.OnParametersSetAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_artifactGrouping == null)
        {
            return;
        }

        // The container caps the page at the large width, and RenderGroupingContent supplies its
        // content.
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Large);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderGroupingContent);
        builder.CloseComponent();
    }

    private void RenderGroupingContent(RenderTreeBuilder builder)
    {
        // Only reached through BuildRenderTree after its null check, so the grouping is set.
        ArtifactGrouping grouping = _artifactGrouping!;

        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4 ma-2 rounded d-flex justify-center");
        builder.AddComponentParameter(2, "Elevation", 3);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(title => RenderText(title, 0, Typo.h3, grouping.Title)));
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(4);
        builder.AddComponentParameter(5, "Class", "pa-4 ma-2 rounded d-flex justify-center");
        builder.AddComponentParameter(6, "Elevation", 3);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(files =>
        {
            files.OpenComponent<FileViewerCarousel>(0);
            files.AddComponentParameter(1, "FilePathListings", grouping.ChildFilePathListings);
            files.AddComponentParameter(2, "MaxHeight", 2000);
            // Files the carousel cannot show are left out instead of listed.
            files.AddComponentParameter(3, "ShowUnsupportedFiles", false);
            files.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(8);
        builder.AddComponentParameter(9, "Spacing", 2);
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(grid =>
        {
            // Widths 8 and 4 fill MudGrid's twelve-column row, giving the description two thirds
            // and the identifier panel one third at every breakpoint from xs up.
            RenderGridItem(grid, 0, 8, panel =>
            {
                RenderSection(panel, 0, "Description", Typo.body2, grouping.Description);
            });

            RenderGridItem(grid, 1, 4, panel =>
            {
                RenderSection(panel, 0, "Artifact Identifier", Typo.button, grouping.ArtifactGroupingIdentifier);
                RenderSection(panel, 1, "Primary Artifact Category", Typo.button, grouping.Category.Name);
                RenderSection(panel, 2, "Primary Artifact Type", Typo.button, grouping.Type.Name);
            });
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(11);
        builder.AddComponentParameter(12, "Class", "pa-4 mt-8 ma-2 rounded");
        builder.AddComponentParameter(13, "Elevation", 3);
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(entries =>
        {
            // Each child entry gets its own ArchiveEntryDisplay, and sequence 0 is reused on every
            // pass, which is how Blazor numbers frames built in a loop.
            foreach (ArtifactEntry entry in grouping.ChildArtifactEntries)
            {
                entries.OpenComponent<ArchiveEntryDisplay>(0);
                entries.AddComponentParameter(1, "ArtifactEntry", entry);
                entries.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private static void RenderGridItem(RenderTreeBuilder builder, int sequence, int columns, RenderFragment panelContent)
    {
        // The region starts a fresh numbering, so the caller's sequence places the item and the
        // inner frames can count from 0 without clashing with sibling items.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", columns);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            // Makes the panel fill its grid item's full height.
            item.AddComponentParameter(1, "Style", "height: 100%;");
            item.AddComponentParameter(2, "Class", "pa-4 ma-2 rounded");
            item.AddComponentParameter(3, "Elevation", 3);
            item.AddComponentParameter(4, "ChildContent", panelContent);
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void RenderSection(RenderTreeBuilder builder, int sequence, string heading, Typo valueTypo, object? value)
    {
        // For example, the category section at sequence 1 holds its heading at 0, the divider at 1
        // and the value at 2, all inside its own region.
        builder.OpenRegion(sequence);
        RenderText(builder, 0, Typo.h6, heading);
        builder.OpenComponent<MudDivider>(1);
        builder.CloseComponent();
        RenderText(builder, 2, valueTypo, value);
        builder.CloseRegion();
    }

    private static void RenderText(RenderTreeBuilder builder, int sequence, Typo typo, object? content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        // The content is added as an object, so values such as names render through their string
        // form.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, content)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
