/*
 * Edits a list of values shown as closable chips, with an optional input slot and submit button
 * after them. The input slot receives the container itself, so its markup can call AddItem.
 * AddItem and closing a chip both change Items in place and then raise ItemsChanged with that same
 * list.
 */
namespace AlneRa.Blazor.Components.CustomComponents
{
	using Microsoft.AspNetCore.Components;
	using Microsoft.AspNetCore.Components.Rendering;
	using MudBlazor;

	public class ChipContainer<T> : ComponentBase
	{
		[Parameter]
		public required List<T> Items { get; set; } = [];

		[Parameter]
		public Func<T, string> DisplayFunc { get; set; } = item => item?.ToString() ?? string.Empty;

		[Parameter]
		public EventCallback<List<T>> ItemsChanged { get; set; }

		[Parameter]
		public RenderFragment<ChipContainer<T>>? InputContent { get; set; }

		[Parameter]
		public RenderFragment? SubmitButton { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "d-flex flex-wrap ga-2 align-center");

			foreach (var item in Items)
			{
				builder.OpenComponent<MudChip<T>>(2);
				builder.AddComponentParameter(3, "Color", Color.Primary);
				// Each loop pass captures its own item, so closing a chip removes exactly that
				// value.
				builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create<MudChip<T>>(this, () => RemoveItem(item)));
				builder.AddAttribute(5, "ChildContent", (RenderFragment)(chip => chip.AddContent(6, DisplayFunc(item))));
				builder.CloseComponent();
			}

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "style", "min-width: 150px;");
			if (InputContent is not null)
			{
				builder.AddContent(9, InputContent(this));
			}
			builder.CloseElement();

			builder.AddContent(10, SubmitButton);
			builder.CloseElement();
		}

		public async Task AddItem(T item)
		{
			// Null items and blank or whitespace-only strings are ignored, and no event is raised.
			if (item is null || (item is string str && string.IsNullOrWhiteSpace(str))) return;

			// Duplicates are skipped using List.Contains, so with the default equality adding "a"
			// twice keeps one chip.
			if (!Items.Contains(item))
			{
				Items.Add(item);
				await ItemsChanged.InvokeAsync(Items);
			}
		}

		private async Task RemoveItem(T item)
		{
			// Removes only the first equal entry; ItemsChanged is raised even if nothing matched.
			Items.Remove(item);
			await ItemsChanged.InvokeAsync(Items);
		}
	}
}
