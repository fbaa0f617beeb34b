/*
 * Lists the font families installed in the system fonts folder as configuration models for font
 * selection.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace JalbeDex.Presentation.SystemSpecific;

public class WindowsFontsAdder : ISystemFontsAdder
{
    #region ISystemFontsAdder

    public List<FontFamilyConfigurationModel> GetFonts()
    {
        List<FontFamilyConfigurationModel> fontFamilyModels = [];

        // Folder containing all the Windows fonts
        string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

        foreach (FontFamily fontFamily in Fonts.GetFontFamilies(systemFolder))
        {
            // The family name is the text after the last '#' in the family's Source, or the whole
            // Source when there is none; a Source of "folder#Family" gives "Family".
            string familyName = fontFamily.Source.Split('#').Last();
            // Families are de-duplicated ignoring case, so the first spelling found is kept and
            // the list stays in enumeration order.
            if (fontFamilyModels.Any(m => string.Equals(m.FontFamilyName, familyName, StringComparison.OrdinalIgnoreCase)))
                continue;

            fontFamilyModels.Add(new FontFamilyConfigurationModel
            {
                FontType = FontType.WindowsFontFamily,
                FontFamilyName = familyName
            });
        }

        return fontFamilyModels;
    }

    #endregion
}
