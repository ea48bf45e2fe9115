/*
 * Builds the app's MudBlazor theme with a 1px corner radius, 300px drawers on both sides, and Lato
 * for H3 and H4 headings.
 */
using MudBlazor;

namespace AlneRa.Blazor.Theme;

public static class AppThemeFactory
{
    public static MudTheme GetTheme()
    {
        // Each call creates a new theme, so one caller's changes do not reach another's.
        return new MudTheme
        {
            LayoutProperties = new LayoutProperties()
            {
                DefaultBorderRadius = "1px",
                DrawerWidthLeft = "300px",
                DrawerWidthRight = "300px",
            },

            Typography = new Typography()
            {
                H3 = new H3Typography()
                {
                    FontFamily = ["Lato"]
                },
                H4 = new H4Typography()
                {
                    FontFamily = ["Lato"]
                }
            }
        };
    }
}
