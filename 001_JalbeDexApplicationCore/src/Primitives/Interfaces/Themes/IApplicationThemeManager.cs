/*
 * Changes the application theme by ApplicationThemeType, or syncs the dynamic theme from an
 * IToolsTheme.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;

public interface IApplicationThemeManager
{
    void ChangeTheme(ApplicationThemeType themeType);
    void SyncDynamicTheme(IToolsTheme toolsTheme);
}
