/*
 * Defines constant cache keys for homepage HTML and homepage configuration.
 */
namespace AlneRa.Blazor.Config
{
    public static class AlneRaConstants
    {
        public const string HomePageCacheKey = "HomepageHTML";
        public const string HomePageConfigurationCacheKey = "HomePageConfiguration";

    }
}
