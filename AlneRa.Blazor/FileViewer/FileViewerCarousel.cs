/*
 * Chooses a viewer component for each file by its extension and shows the selected one in a
 * carousel sized to that viewer's height. The viewer reports its height through a callback, and
 * the carousel clamps it into its style and re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using AlneRa.DataAccess;

namespace AlneRa.FileViewer;

public static class FileViewerFactory
{
	static Dictionary<string, Type> _extensionMapping = new();

	static FileViewerFactory()
	{
		RegisterViewerComponent<FileViewers.ImageViewer>([
			".apng",
			".png",
			".avif",
			".gif",
			".jpg",
			".jpeg", ".jfif", ".pjpeg", ".pjp",
			".svg",
			".webp"
		]);
	}

	public static void RegisterViewerComponent<ComponentType>(IEnumerable<string> extensions) where ComponentType : IFileViewer
	{
		foreach (var extension in extensions) {
			// Adding an extension that is already mapped throws, so each extension can be
			// registered only once.
			_extensionMapping.Add(extension, typeof(ComponentType));
		}
	}

	public static Type GetViewerComponent(string filename)
	{
		// The extension is lowercased before lookup, so keys must be registered in lower case;
		// "Photo.JPG" gives ".jpg" and the image viewer, while "notes.txt" gives the unsupported
		// viewer.
		if (_extensionMapping.TryGetValue(Path.GetExtension(filename).ToLowerInvariant(), out var component)) {
			return component;
		}

		return typeof(FileViewers.UnsupportedFileViewer);
	}
}

public partial class FileViewerCarousel : ComponentBase
{
    [Inject]
    private ILogger<FileViewerCarousel> Logger { get; set; } = null!;
	[Parameter] public bool ShowUnsupportedFiles {get; set;}

    /// <summary>
    /// The maximum height pixel value.
    /// </summary>
    [Parameter] public int MaxHeight {get; set;}


    [Parameter] public List<FilePathListing> FilePathListings { get; set; } = [];
    public int SelectedIndex { get; set; }
    
	string _carouselStyle = "height: 350px;";

    private void OnChildHeightMeasured(int newHeight)
    {
        if (newHeight > 0) {
			// A reported 500 with MaxHeight 400 yields "height: 400px;".
			_carouselStyle = $"height: {Math.Min(newHeight, MaxHeight)}px;";
			StateHasChanged();
		}
    }
    
    private RenderFragment CreateDynamicComponent(FilePathListing file, bool isSelected)
    {
	    // Unselected items render nothing, so only the selected item's viewer is created and can
	    // report a height.
	    if (!isSelected)
		    return builder => { };
    	return builder =>
		{
			builder.OpenComponent(0, FileViewerFactory.GetViewerComponent(file.OriginalName));

			builder.AddAttribute(1, "File", file);
			builder.AddAttribute(2, "OnHeightMeasured", EventCallback.Factory.Create<int>(this, OnChildHeightMeasured));

			builder.CloseComponent();
		};
	}
}
