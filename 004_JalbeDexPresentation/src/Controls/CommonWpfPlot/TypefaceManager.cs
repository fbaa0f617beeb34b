/*
 * Holds three Skia typefaces, generic, bold and display, for drawing text. They start as Skia's
 * default typeface. CreateTypeFaces replaces them according to the configured FontType. Default
 * loads three bundled font files from pack resources. WindowsFontFamily asks Skia for the named
 * family at normal and bold weight, and then replaces the display face with the bundled display
 * font if the family lacks the two Cyrillic letters tested. Any other FontType leaves the current
 * typefaces untouched.
 */
using System;
using System.Windows;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot
{
    public class TypefaceManager
    {
        private const string LatoRegularResourcePath = "pack://application:,,,/Resources/Fonts/Lato/Lato-Regular.ttf";
        private const string LatoBoldResourcePath = "pack://application:,,,/Resources/Fonts/Lato/Lato-Bold.ttf";
        private const string WixMadeforTextResourcePath = "pack://application:,,,/Resources/Fonts/WixMadeforText/WixMadeforText-Regular.ttf";

        public SKTypeface GenericTypeFace => GenericTypeFaceField;
        public SKTypeface BoldTypeFace => BoldTypeFaceField;
        public SKTypeface DisplayTypeFace => DisplayTypeFaceField;

        public void CreateTypeFaces(FontFamilyConfigurationModel configurationModel)
        {
            // Each bundled load only overwrites its field when a typeface was created, so a
            // missing resource keeps the previous face.
            if (configurationModel.FontType == FontType.Default)
            {
                TryCreateTypeFaceFromResource(ref GenericTypeFaceField, LatoRegularResourcePath);
                TryCreateTypeFaceFromResource(ref BoldTypeFaceField, LatoBoldResourcePath);
                TryCreateTypeFaceFromResource(ref DisplayTypeFaceField, WixMadeforTextResourcePath);
            }
            else if (configurationModel.FontType == FontType.WindowsFontFamily)
            {
                CreateTypeFaceFromFamilyName(ref GenericTypeFaceField, configurationModel.FontFamilyName, SKFontStyleWeight.Normal);
                CreateTypeFaceFromFamilyName(ref BoldTypeFaceField, configurationModel.FontFamilyName, SKFontStyleWeight.Bold);
                CreateTypeFaceFromFamilyName(ref DisplayTypeFaceField, configurationModel.FontFamilyName, SKFontStyleWeight.Normal);

                // Only the display face gets this check. The generic and bold faces keep the
                // requested family whatever glyphs it has.
                if (!IsSupportRu(DisplayTypeFaceField))
                {
                    TryCreateTypeFaceFromResource(ref DisplayTypeFaceField, WixMadeforTextResourcePath);
                }
            }
        }

        #region Private

        /// <summary>
        /// These defaults remain in use until CreateTypeFaces replaces them.
        /// </summary>
        private SKTypeface GenericTypeFaceField = SKTypeface.CreateDefault();
        private SKTypeface DisplayTypeFaceField = SKTypeface.CreateDefault();
        private SKTypeface BoldTypeFaceField = SKTypeface.CreateDefault();

        private void TryCreateTypeFaceFromResource(ref SKTypeface typeface, string resourcePath)
        {
            SKTypeface? createdTypeface = null;

            Executor.UseMainThread(() =>
            {
                var resourceStream = Application.GetResourceStream(new Uri(resourcePath));

                if (resourceStream != null)
                {
                    // The resource stream is disposed as soon as SKTypeface.FromStream has been
                    // given it.
                    using var stream = resourceStream.Stream;
                    createdTypeface = SKTypeface.FromStream(stream);
                }
            });

            typeface = createdTypeface ?? typeface;
        }

        private void CreateTypeFaceFromFamilyName(ref SKTypeface typeface, string fontFamilyName, SKFontStyleWeight fontStyleWeight)
        {
            // Always asks for normal width and upright slant, so only the weight differs between
            // the generic and bold faces.
            typeface = SKTypeface.FromFamilyName(fontFamilyName, fontStyleWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
        }

        private bool IsSupportRu(SKTypeface typeface)
        {
            // ContainsGlyphs is true only when every character of the string has a glyph, so both
            // Cyrillic letters must be present.
            return typeface.ContainsGlyphs("ру");
        }

        #endregion
    }
}
