/*
 * Supplies one shared default font setting and a fixed list of font sizes from 8 to 24.
 */
using JalbeDex.ApplicationCore.Localization.Utilities;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static class FontFamilyConfigurationModelDefaults
{
	/// <summary>
	/// Built once at first use of the class, so the localized font name is read only then.
	/// </summary>
	private static readonly FontFamilyConfigurationModel _instance = new()
	{
		FontType = FontType.Default,
		FontFamilyName = FontsProvider.DefaultFontName.GetStaticLocalized()
	};

	private static readonly int[] _fontSizes = [8, 9, 10, 11, 12, 13, 14, 15, 16, 20, 24];

	public static FontFamilyConfigurationModel Instance => _instance;

	public static int[] FontSizes => _fontSizes;
}
