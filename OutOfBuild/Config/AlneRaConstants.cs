/*
 * Two compile-time string constants whose values are inlined into referencing code.
 */
namespace AlneRa.Blazor.Config;
public static class AlneRaConstants
{
    public const string HomePageCacheKey = "HomepageHTML";
    public const string HomePageConfigurationCacheKey = "HomePageConfiguration";


}
