/*
 * Theme options: an automatic choice, or a fixed light or dark theme.
 */
namespace Velvelio.App.Services
{
    public enum ZenroVelTheme
    {
        Automatic,
        Light,
        Dark
    }
}
