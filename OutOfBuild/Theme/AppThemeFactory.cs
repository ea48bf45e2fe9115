/*
 * Builds the app's MudBlazor theme, setting only the light palette's primary, secondary and
 * app-bar colors.
 */
using MudBlazor;

namespace AlneRa.Blazor.Theme
{
    public static class AppThemeFactory
    {
        public static MudTheme GetTheme()
        {
            // Each call returns a new theme object, so callers never share one instance.
            return new MudTheme()
            {
                PaletteLight = new()
                {
                    Primary = Colors.Blue.Darken4,
                    Secondary = Colors.Amber.Darken1,
                    AppbarBackground = Colors.Blue.Darken4
                }
            };
        }
    }
}
