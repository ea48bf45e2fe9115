/*
 * Contract for components that expose a FilePathListing, which callers can both read and assign,
 * through FilePath.
 */
using AlneRa.DataAccess;

namespace AlneRa.Blazor
{
    public interface IFileDisplayComponent
    {
        FilePathListing FilePath { get; set; }
    }
}
