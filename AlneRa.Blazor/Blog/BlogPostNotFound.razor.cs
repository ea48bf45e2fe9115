/*
 * Page served at /blog-not-found, whose optional trailing segment binds to Message.
 */
using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor.Blog;

[Route("/blog-not-found")]
[Route("/blog-not-found/{Message}")]
public partial class BlogPostNotFound
{
    [Parameter]
    public string Message { get; set; }
}
