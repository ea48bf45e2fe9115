using Microsoft.AspNetCore.Components;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.ArchiveSearch
{
    public partial class SearchPageSlider
    {
        [Parameter]
        public required SearchPageSliderEntry SliderEntry { get; set; }

        /// <summary>
        /// Seven page links are shown around the current page when there are more than SpanSize + 2
        /// pages.
        /// </summary>
        private const int SpanSize = 7;

        private int MiddleSpanPage { get {
                // Position of the centre link within the span: 7 / 2 + 1 = 4.
                return SpanSize / 2 + 1;
        } }

        private int LastPage { get; set; }
        //Middle Span If falls into the low / high values.
        private int MiddleSpan { get { 
            // Keeps the span's centre far enough from both ends that the span stays within the
            // pages: with LastPage 20 and current 2 this gives 4, and with current 19 it gives 17.
            return Math.Max(
                Math.Min(this.LastPage - MiddleSpanPage + 1, this.SliderEntry.CurrentPage)
                ,MiddleSpanPage
            );
        } }

        protected override Task OnParametersSetAsync()
        {
            SliderEntry ??= new SearchPageSliderEntry("",1,1);

            // Clamps to at least 1 so a zero-page result still shows one page.
            SliderEntry.CurrentPage = Math.Max(this.SliderEntry.CurrentPage,1);
            SliderEntry.TotalPages = Math.Max(this.SliderEntry.TotalPages,1);

            this.LastPage = this.SliderEntry.TotalPages;

            // Nine pages or fewer fit without skipping, so every page is listed.
            if (this.SliderEntry.TotalPages <= SpanSize + 2) {
                this.SliderEntry.FirstSpan = 1;
                this.SliderEntry.LastSpan = this.SliderEntry.TotalPages;
                return Task.CompletedTask;
            }

            int diff = (this.SliderEntry.CurrentPage - this.MiddleSpan);

            // The span around the current page moves back by diff towards MiddleSpan: with current
            // 10 it is 7 to 13, with current 2 it is 1 to 7, and with 19 of 20 it is 14 to 20.
            this.SliderEntry.FirstSpan = this.SliderEntry.CurrentPage - this.MiddleSpanPage + 1 - diff;
            this.SliderEntry.LastSpan = this.SliderEntry.CurrentPage + this.MiddleSpanPage - 1 - diff;

            return Task.CompletedTask;
        }
    }
}
