/*
 * Maps the archive and blog entities for Entity Framework Core on top of the Identity tables.
 * Categories, types and storage locations cannot be deleted while rows still use them. Identifier
 * fields, child entries and view counts are deleted along with their parent. Links to tags, names,
 * defects, related entries and groupings run through join tables that EF Core creates. Several
 * search vectors are tsvector columns that the database computes from text columns, and each has a
 * GIN index that backs full-text searches such as BlogPostSearch.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace AlneRa.DataAccess;

public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
{
    /// <summary>
    /// The text search configuration of the search vectors. It is the server's default, which
    /// the searches' plainto_tsquery uses.
    /// </summary>
    public const string SearchConfig = "english";

    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
    {
    }

    public DbSet<FilePathListing> ArtifactFilePaths { get; set; } = null!;
    public DbSet<ArchiveCategory> ArchiveCategories { get; set; } = null!;
    public DbSet<ArtifactGrouping> ArtifactGroupings { get; set; } = null!;
    public DbSet<ArtifactEntry> ArtifactEntries { get; set; } = null!;
    public DbSet<ArtifactEntryTag> ArtifactEntryTags { get; set; } = null!;
    public DbSet<ListedName> ListedNames { get; set; } = null!;
    public DbSet<ArtifactType> ArtifactTypes { get; set; } = null!;
    public DbSet<ArtifactStorageLocation> ArtifactStorageLocations { get; set; } = null!;
    public DbSet<ArtifactDefect> ArtifactDefects { get; set; } = null!;
    public DbSet<SearchPageSliderEntry> SearchPageSliderEntries { get; set; } = null!;
    public DbSet<BlogPost> BlogPosts { get; set; } = null!;
    public DbSet<BlogPostTag> BlogPostTags { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base call must come first, because it configures the Identity user, role and claim
        // tables that ApplicationUser uses.
        base.OnModelCreating(builder);

        builder.Entity<ArtifactGrouping>(grouping =>
        {
            // Deleting a category that groupings still use is refused.
            grouping.HasOne(g => g.Category).WithMany().OnDelete(DeleteBehavior.Restrict);
            // Like categories, types cannot be deleted while groupings still point to them.
            grouping.HasOne(g => g.Type).WithMany().OnDelete(DeleteBehavior.Restrict);
            // Identifier fields and child entries need a grouping as their owner and are deleted
            // together with it.
            grouping.HasMany(g => g.IdentifierFields).WithOne().IsRequired().OnDelete(DeleteBehavior.Cascade);
            grouping.HasMany(g => g.ChildArtifactEntries).WithOne().IsRequired().OnDelete(DeleteBehavior.Cascade);
            // The view count is one-to-one with its grouping and keyed by a shadow GroupingId
            // column on the count row, so deleting a grouping deletes its count.
            grouping.HasOne(g => g.ViewCount).WithOne(v => v.Grouping)
                .HasForeignKey<ArtifactGroupingViewCount>("GroupingId").OnDelete(DeleteBehavior.Cascade);

            // The database fills this column from Title with the english configuration and
            // recomputes it whenever Title changes. The GIN index lets tsvector matches avoid
            // scanning every row.
            grouping.HasGeneratedTsVectorColumn(g => g.TitleSearchVector, SearchConfig, g => new { g.Title })
                .HasIndex(g => g.TitleSearchVector).HasMethod("GIN");
            grouping.HasGeneratedTsVectorColumn(g => g.DescriptionSearchVector, SearchConfig, g => new { g.Description })
                .HasIndex(g => g.DescriptionSearchVector).HasMethod("GIN");
            // These vectors only get an index here, and no generated-column source is mapped for
            // them.
            grouping.HasIndex(g => g.TagsSearchVector).HasMethod("GIN");
            grouping.HasIndex(g => g.DefectsSearchVector).HasMethod("GIN");
            grouping.HasIndex(g => g.ListedNamesSearchVector).HasMethod("GIN");
            grouping.HasIndex(g => g.FilenamesSearchVector).HasMethod("GIN");
            grouping.HasIndex(g => g.FileContentSearchVector).HasMethod("GIN");
            grouping.HasIndex(g => g.AllSearchVector).HasMethod("GIN");
        });

        builder.Entity<ArtifactEntry>(entry =>
        {
            // An entry's type and storage location cannot be deleted while entries use them.
            entry.HasOne(e => e.Type).WithMany().OnDelete(DeleteBehavior.Restrict);
            entry.HasOne(e => e.StorageLocation).WithMany().OnDelete(DeleteBehavior.Restrict);
            // A file outlives the entry it belongs to; FileAccessManager and UploadDropBox delete files.
            entry.HasMany(e => e.Files).WithOne().OnDelete(DeleteBehavior.SetNull);
            // These links have no inverse navigation, so EF Core adds a join table for each.
            // Deleting an entry removes only its join rows, and the tags, names and defects
            // themselves stay.
            entry.HasMany(e => e.Tags).WithMany();
            entry.HasMany(e => e.ListedNames).WithMany();
            entry.HasMany(e => e.Defects).WithMany();
            // Links entries to other entries through a join table of entry pairs.
            entry.HasMany(e => e.RelatedArtifacts).WithMany();
        });

        // Slider entries reach their filter tags through a join table of their own.
        builder.Entity<SearchPageSliderEntry>().HasMany(s => s.FilterTags).WithMany();

        builder.Entity<BlogPost>(post =>
        {
            // Deleting the referenced main photo clears the post's reference and keeps the post.
            post.HasOne(p => p.MainPhoto).WithMany().OnDelete(DeleteBehavior.SetNull);
            post.HasMany(p => p.Tags).WithMany();
            post.HasMany(p => p.ArtifactGroupings).WithMany();
            // Keyed by a shadow PostId column, so deleting a post deletes its view count.
            post.HasOne(p => p.Views).WithOne(v => v.Post)
                .HasForeignKey<BlogPostViewCount>("PostId").OnDelete(DeleteBehavior.Cascade);

            // Each vector serves one BlogPostSearchFilterType. All and Tags search the combined
            // search strings, while Title and Content search those fields alone.
            post.HasGeneratedTsVectorColumn(p => p.AllSearchVector, SearchConfig, p => new { p.AllSearchString })
                .HasIndex(p => p.AllSearchVector).HasMethod("GIN");
            post.HasGeneratedTsVectorColumn(p => p.TagsSearchVector, SearchConfig, p => new { p.TagsSearchString })
                .HasIndex(p => p.TagsSearchVector).HasMethod("GIN");
            post.HasGeneratedTsVectorColumn(p => p.TitleSearchVector, SearchConfig, p => new { p.Title })
                .HasIndex(p => p.TitleSearchVector).HasMethod("GIN");
            post.HasGeneratedTsVectorColumn(p => p.ContentSearchVector, SearchConfig, p => new { p.Content })
                .HasIndex(p => p.ContentSearchVector).HasMethod("GIN");
        });
    }
}
