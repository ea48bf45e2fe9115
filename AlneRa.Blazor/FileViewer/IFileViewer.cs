/*
 * Parameters each viewer exposes, which the carousel sets by name.
 */
using Microsoft.AspNetCore.Components;
using AlneRa.DataAccess;

namespace AlneRa.FileViewer;

public interface IFileViewer
{
    public FilePathListing File { get; set; }
    public EventCallback<int> OnHeightMeasured { get; set; }
}
