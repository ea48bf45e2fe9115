/*
 * Backs a blog post card whose height defaults to 300, and turns post HTML into a short plain-text
 * preview by stripping tags, decoding entities and trimming.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using AlneRa.DataAccess;
using System.Linq.Expressions;
using System.Net;
using System.Text.RegularExpressions;

namespace AlneRa.Blazor.Blog;

public partial class BlogPostCard
{
    [Parameter]
    public required BlogPost Post { get; set; }

    [Parameter]
    public int Height { get; set; } = 300;

    private string CreateContentSnippet(string html, int maxLength = 150)
    {
        if (string.IsNullOrEmpty(html))
        {
            return string.Empty;
        }

        // Remove HTML tags
        string plainText = Regex.Replace(html, "<[^>]+>", string.Empty);

        // Decode HTML entities
        plainText = WebUtility.HtmlDecode(plainText).Trim();

        if (plainText.Length > maxLength)
        {
            // A 200-character text keeps its first 150 characters plus "...", 153 in all.
            return plainText.Substring(0, maxLength) + "...";
        }
        return plainText;
    }
}
