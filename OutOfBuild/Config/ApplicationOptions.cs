/*
 * Holds three optional string settings, with Key naming a section; any property left unset stays
 * null.
 */
namespace AlneRa.Blazor.Config;

public class ApplicationOptions
{
    public const string Key = "ApplicationOptions";
    public string? NavBarTitle { get; set; }
    public string? HomepageContentLocation { get; set; }
    public string? AboutPageContentLocation { get; set; }

}
