/*
 * Message announcing a theme change; the theme can be set only here or in subclasses.
 */
using Velvelio.App.Services;

namespace Velvelio.App.Messages
{
    public class ThemeChangedMessage
    {
        public ThemeChangedMessage(ZenroVelTheme theme)
        {
            Theme = theme;
        }

        public ZenroVelTheme Theme { get; protected set; }
    }
}
