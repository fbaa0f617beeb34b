using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace JalbeDex.ApplicationCore.Helpers
{
	public static class ImageHelper
	{
		/// <summary>
		/// The Binance 64x64 icon resource dictionary key (binance).
		/// </summary>
		public const string Binance64x64IconResourceDictionaryKey = "Binance64x64Icon";

		/// <summary>
		/// The Bybit 64x64 icon resource dictionary key (bybit).
		/// </summary>
		public const string Bybit64x64IconResourceDictionaryKey = "Bybit64x64Icon";

		/// <summary>
		/// The Okx 64x64 icon resource dictionary key (okx).
		/// </summary>
		public const string Okx64x64IconResourceDictionaryKey = "Okx64x64Icon";

		/// <summary>
		/// The Kucoin 128x128 icon resource dictionary key (kucoin).
		/// </summary>
		public const string Kucoin128x128IconResourceDictionaryKey = "Kucoin128x128Icon";

		/// <summary>
		/// The Gate 64x64 icon resource dictionary key (gate)-
		/// </summary>
		public const string Gate64x64IconResourceDictionaryKey = "Gate64x64Icon";

		/// <summary>
		/// The Bitget 200x200 icon resource dictionary key (bitget).
		/// </summary>
		public const string Bitget200x200IconResourceDictionaryKey = "Bitget200x200Icon";

		/// <summary>
		/// The Mexc 64x64 icon resource dictionary key (mexc).
		/// </summary>
		public const string Mexc64x64IconResourceDictionaryKey = "Mexc64x64Icon";

		/// <summary>
		/// The BingX 64x64 icon resource dictionary key (bingx)-
		/// </summary>
		public const string BingX64x64IconResourceDictionaryKey = "BingX64x64Icon";

		/// <summary>
		/// The Upbit 64x64 icon resource dictionary key (upbit).
		/// </summary>
		public const string Upbit64x64IconResourceDictionaryKey = "Upbit64x64Icon";

		/// <summary>
		/// The HyperLiquid 64x64 icon resource dictionary key (hyperliquid).
		/// </summary>
		public const string HyperLiquid64x64IconResourceDictionaryKey = "HyperLiquid64x64Icon";

		/// <summary>
		/// The Htx 64x64 icon resource dictionary key (htx).
		/// </summary>
		public const string Htx64x64IconResourceDictionaryKey = "Htx64x64Icon";

		/// <summary>
		/// The Lighter 64x64 icon resource dictionary key (lighter).
		/// </summary>
		public const string Lighter64x64IconResourceDictionaryKey = "Lighter64x64Icon";

		/// <summary>
		/// The Aster 36x36 icon resource dictionary key (aster).
		/// </summary>
		public const string Aster36x36IconIconResourceDictionaryKey = "Aster36x36Icon";

		/// <summary>
		/// The Bitmart 64x64 icon resource dictionary key (bitmart).
		/// </summary>
		public const string Bitmart64x64IconResourceDictionaryKey = "Bitmart64x64Icon";

		/// <summary>
		/// The Blofin 64x64 icon resource dictionary key (blofin).
		/// </summary>
		public const string Blofin64x64IconResourceDictionaryKey = "Blofin64x64Icon";

		/// <summary>
		/// The Phemex 64x64 icon resource dictionary key (phemex).
		/// </summary>
		public const string Phemex64x64IconResourceDictionaryKey = "Phemex64x64Icon";

		/// <summary>
		/// The CryptoCom 64x64 icon resource dictionary key (cryptocom).
		/// </summary>
		public const string CryptoCom64x64IconResourceDictionaryKey = "CryptoCom64x64Icon";

		/// <summary>
		/// The Coinbase 64x64 icon resource dictionary key (coinbase).
		/// </summary>
		public const string Coinbase64x64IconResourceDictionaryKey = "Coinbase64x64Icon";

		/// <summary>
		/// The Kraken 64x64 icon resource dictionary key (kraken)-
		/// </summary>
		public const string Kraken64x64IconResourceDictionaryKey = "Kraken64x64Icon";

		/// <summary>
		/// Success requires all of: an extension in lowercase (.png, .jpg, .svg), a size of 10 MB
		/// or less, and, for PNG and JPG, both dimensions below 500 pixels. Any exception, such as a missing file,
		/// becomes a generic error.
		/// </summary>
		public static bool TryGetBase64Image(string imagePath, out string? imageBase64, out string? error)
		{
			imageBase64 = null;
			error = null;

			try
			{
				var fileInfo = new FileInfo(imagePath);

				// The comparison is case-sensitive, so ".PNG" or ".jpeg" is rejected.
				if (fileInfo.Extension != ".png" &&
					fileInfo.Extension != ".jpg" &&
					fileInfo.Extension != ".svg")
				{
					error = "The file must be in PNG, JPG, or SVG format";
					return false;
				}

				// Integer division truncates: a 10.9 MB file gives sizeMB = 10 and passes.
				var sizeMB = fileInfo.Length / (1024 * 1024);
				if (sizeMB > 10)
				{
					error = "The file size should not exceed 10 MB";
					return false;
				}

				// SVG is vector data that GDI+ cannot decode, so it has no pixel dimensions to check.
				if (fileInfo.Extension == ".svg")
				{
					imageBase64 = Convert.ToBase64String(File.ReadAllBytes(imagePath));
					return true;
				}

				// The image is decoded only to check its dimensions; the base64 result comes from
				// the raw file bytes.
				var image = Image.FromFile(imagePath);
				try
				{
					// The limit is exclusive: a 500x500 image is rejected, while 499x499 passes.
					if (image.Width >= 500 || image.Height >= 500)
					{
						error = "The image size cannot exceed 500x500 pixels";
						return false;
					}

					var imageBytes = File.ReadAllBytes(imagePath);
					imageBase64 = Convert.ToBase64String(imageBytes);

					return true;
				}
				finally
				{
					image?.Dispose();
				}
			}
			catch (Exception)
			{
				error = "An error occurred while reading the image";
				return false;
			}
		}

		public static string GenerateBase64Image(char firstLetter)
		{
			using var bitmap = GenerateImage(firstLetter);
			using var memoryStream = new MemoryStream();
			bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
			return Convert.ToBase64String(memoryStream.ToArray());
		}

		/// <summary>
		/// Draws a single character in 300-pixel Arial on a 500x500 light blue square. The caller
		/// owns the returned bitmap and must dispose it.
		/// </summary>
		public static Bitmap GenerateImage(char firstLetter)
		{
			var avatarImage = new Bitmap(500, 500);
			using var graphics = Graphics.FromImage(avatarImage);

			graphics.Clear(Color.LightSkyBlue);

			var graphicsPath = new GraphicsPath();
			var myFont = new Font("Arial", 300, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
			graphicsPath.AddString(firstLetter.ToString(), myFont.FontFamily, (int)myFont.Style, myFont.Size, new Point(0, 0), StringFormat.GenericTypographic);
			// Path bounds are the glyph's inked area, so centering uses the actual outline rather
			// than font line metrics.
			RectangleF bounds = graphicsPath.GetBounds();

			// Centers the glyph: for example, a width of 200 at X = 20 gives (500 - 200) / 2 - 20
			// = 130.
			float translateX = (avatarImage.Width - bounds.Width) / 2f - bounds.X;
			float translateY = (avatarImage.Height - bounds.Height) / 2f - bounds.Y;
			graphics.TranslateTransform(translateX, translateY);

			Brush brush = Brushes.WhiteSmoke;

			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.FillPath(brush, graphicsPath);

			return avatarImage;
		}
	}
}
