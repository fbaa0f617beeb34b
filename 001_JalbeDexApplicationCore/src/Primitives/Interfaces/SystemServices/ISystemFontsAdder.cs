/*
 * Returns system font families as a list of FontFamilyConfigurationModel entries.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;

public interface ISystemFontsAdder
{
    List<FontFamilyConfigurationModel> GetFonts();
}
