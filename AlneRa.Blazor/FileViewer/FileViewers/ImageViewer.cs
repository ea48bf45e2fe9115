/*
 * Displays an image file and, after its first render, measures it in the browser and reports the
 * height to its parent.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop; // Required for JS interop to calculate dimensions
using AlneRa.DataAccess;

namespace AlneRa.FileViewer.FileViewers;

public partial class ImageViewer: ComponentBase, IFileViewer
{
	private ElementReference _imageContainer; // Reference to the image container

	[Inject] private IJSRuntime? JSRuntime { get; set; } = null;
	
	[Parameter]
    public required FilePathListing File { get; set; }
    
    public int Height { get; private set; }
    [Parameter] 
    public EventCallback<int> OnHeightMeasured { get; set; }
	
	protected override async Task OnAfterRenderAsync(bool firstRender)
    {
    	if (firstRender)
        {
            try
            {
                await Task.Delay(50);

                // The JS function receives the container element and returns a height; only a
                // positive result is passed to the parent.
                Height = await JSRuntime.InvokeAsync<int>("centerImageAndGetHeight", _imageContainer);
                
                if (Height > 0)
                {
                	await OnHeightMeasured.InvokeAsync(Height);
                }
            }
            catch (Microsoft.JSInterop.JSException ex)
            {
                // On a JS failure the error is only written to the console and Height stays 0, so
                // the carousel keeps its current height.
                Console.WriteLine($"[ERROR] JavaScript Interop failed: {ex.Message}");
            }
        }
    }
}
