/*
 * Groups string settings for the navigation bar title and page content locations, each defaulting
 * to empty.
 */
namespace AlneRa.Blazor.Config
{
    public class ApplicationOptions
    {
        public const string Key = "ApplicationOptions";

        public string NavBarTitle { get; set; } = "";
        public string HomepageContentLocation { get; set; } = "";
        public string AboutPageContentLocation { get; set; } = "";

    }
}
