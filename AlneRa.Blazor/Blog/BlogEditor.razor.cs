using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MudBlazor;
using MudExRichTextEditor;
using AlneRa.Blazor.AdminPages;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.CustomComponents;
using AlneRa.DataAccess;
using AlneRa.DataAccess.FileAccessManager;
using System.Text;

namespace AlneRa.Blazor.Blog;

[Layout(typeof(AdminControlPanelLayout))]
[Route("/admin/blogedit")]
[Route("/admin/blogedit/{Id:int}")]
public partial class BlogEditor : ComponentBase
{
    /// <summary>
    /// Injects
    /// </summary>
    [Inject] private IFileAccessManager FileAccessManager { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;
    [Inject] private IOptions<FileUploadOptions> FileOptions { get; set; } = null!;

    /// <summary>
    /// Component Member Variables
    /// </summary>
    public List<string> StringTags { get; set; } = new();
    public BlogPost BlogPostModel { get; set; } = new();

    /// <summary>
    /// Member Variables
    /// </summary>
    [Parameter] public int Id { get; set; }

    private IBrowserFile _mainPhotoFile;
    private MudExRichTextEdit _contentEditor = null!;
    private string _tagsInputValue = "";
    private ChipContainer<BlogPostTag> _tagsChipContainer = null!;
    private MudTextField<string> _tagsTextField = null!;
    private ArchiveGroupingsTable _artifactGroupingTable = null!;

    /// <summary>
    /// Initializes the editor with an existing blog post if a blog Id was passed
    /// </summary>
    protected override void OnParametersSet()
    {
        // Id 0 is the create route. Any other value loads that post for editing.
        if (Id != 0)
        {
            using var context = ContextFactory.CreateDbContext();
            var blog = context.BlogPosts
            .Include(p => p.Tags)
            .Include(p => p.ArtifactGroupings)
            .ThenInclude(g => g.Category)
            .Include(p => p.MainPhoto)
            .Where(p => p.Id == Id)
            .FirstOrDefault();

            if (blog == null)
            {
                // The message is URL-encoded because it travels as a path segment.
                NavigationManager.NavigateTo($"blog-not-found/{Uri.EscapeDataString($"No blog with id {Id} exists in the database!")}");
                return;
            }

            BlogPostModel = blog!;
        }
        base.OnParametersSet();
    }

    /// <summary>
    /// Execute post-render logic
    /// </summary>
    /// <param name="firstRender">whether this is the first render of the component</param>
    /// <returns></returns>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The table reference exists only after the first render, so the saved groupings can
            // only be pre-selected here.
            if (Id != 0 && BlogPostModel.ArtifactGroupings.Any())
            {
                await _artifactGroupingTable.SetSelectedItemsAsync(BlogPostModel.ArtifactGroupings);
                StateHasChanged(); // need to call to update buttons
            }
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Checks supplied blog post for any duplicate tags and replaces them with a persistent db tag entity.
    /// </summary>
    /// <param name="post"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private async Task DeDuplicatePostTags(BlogPost post, ApplicationDbContext context)
    {
        var finalTags = new List<BlogPostTag>();

        foreach (var tag in post.Tags)
        {
            // A name typed twice is kept once: the lookup below queries the database only, so a
            // tag added earlier in this loop would not be found there.
            if (finalTags.Any(t => t.Name == tag.Name))
                continue;

            var existing = await context.BlogPostTags
                .Where(t => t.Name == tag.Name)
                .FirstOrDefaultAsync();

            if (existing != null)
                finalTags.Add(existing);
            else
            {
                context.BlogPostTags.Add(tag);
                finalTags.Add(tag);
            }
        }

        // Replacing the list swaps every typed tag whose name already exists for the stored
        // entity, so the post links to that row instead of creating a second tag with the same
        // name.
        post.Tags = finalTags;
    }

    /// <summary>
    /// Builds the post's search index based off tag names and post title and content
    /// </summary>
    /// <param name="post"></param>
    private void BuildBlogSearchIndex(BlogPost post)
    {
        // build search term
        StringBuilder tagSearch = new();
        StringBuilder allSearch = new();

        // The content is indexed as raw HTML. For example, title "Hi", content "<p>x</p>" and tags
        // "a" and "b" give "Hi <p>x</p> a b ", and the tags string becomes "a b ". Each part ends
        // with a trailing space.
        allSearch.Append($"{post.Title} ");
        allSearch.Append($"{post.Content} ");

        foreach (var tag in post.Tags)
        {
            tagSearch.Append($"{tag.Name} ");
            allSearch.Append($"{tag.Name} ");
        }

        post.AllSearchString = allSearch.ToString();
        post.TagsSearchString = tagSearch.ToString();
    }

    /// <summary>
    ///  If no id was supplied, creates a new blog post and saves it, otherwise updates an existing blog post
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private async Task OnPublishBlogPost(MouseEventArgs args)
    {
        var context = await ContextFactory.CreateDbContextAsync();
        try
        {
            // An Id of 0 means the post has never been saved.
            var isCreatingNewPost = BlogPostModel.Id == 0;
            FilePathListing? newPhoto = null;
            FilePathListing? oldPhotoToDelete = null;

            // Upload new main photo
            if (_mainPhotoFile != null)
            {
                try
                {
                    newPhoto = await FileAccessManager.UploadFileAsync(_mainPhotoFile);
                    // Attaching makes this context track the uploaded listing so the post can
                    // refer to it. When its key is already set, EF Core treats it as an existing
                    // row rather than a new insert.
                    context.Attach(newPhoto);
                    BlogPostModel.MainPhoto = newPhoto;
                    Snackbar.Add("Uploaded " + _mainPhotoFile.Name, Severity.Success);
                }
                catch (Exception ex)
                {
                    Snackbar.Add("Error uploading file " + _mainPhotoFile.Name + ": " + ex.Message, Severity.Error);
                    return;
                }
            }
            else if (isCreatingNewPost)
            {
                // A photo is required only when creating a post. On an update, no file keeps the
                // existing photo.
                Snackbar.Add("A main photo is required", Severity.Warning);
                return;
            }

            // Update metadata
            BlogPostModel.ModifiedTime = DateTime.UtcNow;

            // update selected artifact groupings
            BlogPostModel.ArtifactGroupings = await _artifactGroupingTable.SelectedItems();

            // dont update entity of artifact groupings
            foreach(var grouping in BlogPostModel.ArtifactGroupings)
            {
                // The groupings come from the table component, not this context. Marking each one
                // Unchanged attaches it so SaveChangesAsync links it to the post without inserting
                // or updating the grouping row itself.
                context.Entry(grouping).State = EntityState.Unchanged;
            }

            if (isCreatingNewPost)
            {
                BlogPostModel.CreationTime = DateTime.UtcNow;
                await DeDuplicatePostTags(BlogPostModel, context);
                BuildBlogSearchIndex(BlogPostModel);
                // Reaching this point for a new post means a file was uploaded, so newPhoto is not
                // null here.
                BlogPostModel.MainPhoto = newPhoto; // set for new post
                context.BlogPosts.Add(BlogPostModel);
            }
            else
            {
                var existing = await context.BlogPosts
                    .Include(p => p.Tags)
                    .Include(p => p.MainPhoto)
                    .Include(p => p.ArtifactGroupings)
                    .FirstOrDefaultAsync(p => p.Id == BlogPostModel.Id);

                if (existing == null)
                {
                    Snackbar.Add($"Unable to find a post with id {BlogPostModel.Id} in the database, cannot update post!", Severity.Error);
                    // No post refers to the photo uploaded for it, so it is deleted again.
                    if (newPhoto != null)
                        await FileAccessManager.DeleteFileAsync(newPhoto.Id);
                    return;
                }

                // Tags are de-duplicated before they are copied onto the tracked entity, so the
                // entity only receives stored or newly added tags.
                await DeDuplicatePostTags(BlogPostModel, context);

                existing.Title = BlogPostModel.Title;
                existing.Content = BlogPostModel.Content;
                existing.ModifiedTime = BlogPostModel.ModifiedTime;
                existing.ArtifactGroupings = BlogPostModel.ArtifactGroupings;

                if (newPhoto != null)
                {
                    // The old photo is only remembered here. It is deleted after the save commits.
                    if (existing.MainPhoto != null)
                    {
                        oldPhotoToDelete = existing.MainPhoto;
                    }
                    existing.MainPhoto = newPhoto;
                }

                // Clear current tags and replace
                existing.Tags.Clear();
                // The tags are re-added after clearing, so the link rows end up matching the
                // editor's list exactly.
                foreach (var tag in BlogPostModel.Tags)
                {
                    existing.Tags.Add(tag);
                }

                BuildBlogSearchIndex(existing);
            }
            try
            {
                await context.SaveChangesAsync();
            }
            catch
            {
                // No post refers to the photo uploaded for it, so it is deleted again.
                if (newPhoto != null)
                    await FileAccessManager.DeleteFileAsync(newPhoto.Id);
                throw;
            }

            // Now that the transaction is guaranteed to be committed, we can delete the old photo if any.
            if (oldPhotoToDelete != null)
                try
                {
                    // This runs only after SaveChangesAsync succeeds, so a failed save never
                    // leaves the post pointing at a deleted file. A failed delete is only reported
                    // and does not undo the saved post.
                    await FileAccessManager.DeleteFileAsync(oldPhotoToDelete.Id);
                }
                catch (Exception ex)
                {
                    Snackbar.Add("Error deleting old photo: " + ex.Message, Severity.Error);
                }

            Snackbar.Add("Changes saved!", Severity.Success);
            // The model, file and selection are reset before navigating, so the editor starts
            // empty if it is shown again.
            BlogPostModel = new BlogPost();
            _mainPhotoFile = null;
            await _artifactGroupingTable.SetSelectedItemsAsync(new List<ArtifactGrouping>());
            StateHasChanged();
            NavigationManager.NavigateTo("/admin/blogstable");


        }
        finally
        {
            // The context comes from the factory and is owned by this method, so it is disposed on
            // every path, including the early returns.
            if (context != null)
                await context.DisposeAsync();
        }


    }

    /// <summary>
    /// Handler for tags Key Enter event, creates a new tag and adds it to the blogpost model
    /// </summary>
    /// <param name="args"></param>
    public async Task HandleTagsEnter(KeyboardEventArgs args)
    {

        if (args.Key == "Enter" && !string.IsNullOrWhiteSpace(_tagsInputValue))
        {
            var newTag = new BlogPostTag
            {
                Name = _tagsInputValue
            };

            // The input is cleared before the tag is added. Pressing Enter on an empty box adds
            // nothing.
            // A focused MudBlazor field keeps its text when only the bound value changes, so the
            // field itself is cleared.
            await _tagsTextField.Clear();
            _tagsInputValue = "";
            BlogPostModel.Tags.Add(newTag);
            StateHasChanged();
        }
    }
}
