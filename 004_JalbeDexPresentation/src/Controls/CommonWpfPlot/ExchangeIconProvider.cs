/*
 * Turns the colored exchange icons stored as WPF application resources into square Skia images and
 * caches one image per exchange and pixel size. Get checks the cache and, on a miss, calls
 * CreateImage. CreateImage maps the exchange to a resource key, draws the resource's DrawingImage
 * into a bitmap of the requested size, encodes it as PNG and decodes those bytes into an SKImage.
 * Any failure along the way gives null, and that null is cached like a real image. One shared
 * instance is exposed through Instance, and its constructor is private.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.Presentation.Resources.Assets.Icons.Exchanges;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot
{
    public class ExchangeIconProvider
    {
        private static readonly ExchangeIconProvider InstanceField = new();

        public static ExchangeIconProvider Instance => InstanceField;

        /// <summary>
        /// Exchanges missing from this map never get an image, because CreateImage returns null
        /// before touching any resources.
        /// </summary>
        private static readonly IReadOnlyDictionary<CommonExchangeType, string> ResourceKeyMap = new Dictionary<CommonExchangeType, string>
        {
            [CommonExchangeType.Binance] = ExchangeColoredIconsResourcesMap.BinanceColoredIcon,
            [CommonExchangeType.Bybit] = ExchangeColoredIconsResourcesMap.BybitColoredIcon,
            [CommonExchangeType.OKX] = ExchangeColoredIconsResourcesMap.OkxColoredIcon,
            [CommonExchangeType.Kucoin] = ExchangeColoredIconsResourcesMap.KucoinColoredIcon,
            [CommonExchangeType.Gate] = ExchangeColoredIconsResourcesMap.GateColoredIcon,
            [CommonExchangeType.Bitget] = ExchangeColoredIconsResourcesMap.BitgetColoredIcon,
            [CommonExchangeType.Mexc] = ExchangeColoredIconsResourcesMap.MexcColoredIcon,
            [CommonExchangeType.HTX] = ExchangeColoredIconsResourcesMap.HtxColoredIcon,
            [CommonExchangeType.BingX] = ExchangeColoredIconsResourcesMap.BingxColoredIcon,
            [CommonExchangeType.Phemex] = ExchangeColoredIconsResourcesMap.PhemexColoredIcon,
            [CommonExchangeType.Bitmart] = ExchangeColoredIconsResourcesMap.BitmartColoredIcon,
            [CommonExchangeType.Blofin] = ExchangeColoredIconsResourcesMap.BlofinColoredIcon,
            [CommonExchangeType.HyperLiquid] = ExchangeColoredIconsResourcesMap.HyperLiquidColoredIcon,
            [CommonExchangeType.CryptoCom] = ExchangeColoredIconsResourcesMap.CryptocomColoredIcon,
            [CommonExchangeType.Coinbase] = ExchangeColoredIconsResourcesMap.CoinbaseColoredIcon,
            [CommonExchangeType.Kraken] = ExchangeColoredIconsResourcesMap.KrakenColoredIcon,
            [CommonExchangeType.Upbit] = ExchangeColoredIconsResourcesMap.UpbitColoredIcon,
        };

        /// <summary>
        /// The key includes the size, so the same exchange at 16 and at 24 pixels is rendered and
        /// stored twice. Values may be null, and a stored null means that pair is not rendered
        /// again.
        /// </summary>
        private readonly ConcurrentDictionary<(CommonExchangeType exchange, int size), SKImage> _cache = new();

        private ExchangeIconProvider() { }

        public SKImage? Get(CommonExchangeType exchange, int sizePx)
        {
            // Under a race, GetOrAdd may run the factory more than once, but only one result is
            // kept and returned to every caller. The lambda is static, so it captures nothing and
            // reads both values from the key.
            return _cache.GetOrAdd((exchange, sizePx), static key => CreateImage(key.exchange, key.size));
        }

        private static SKImage? CreateImage(CommonExchangeType exchange, int sizePx)
        {
            try
            {
                if (!ResourceKeyMap.TryGetValue(exchange, out var resourceKey)) return null;
                // Returns null when there is no running WPF application or the resource is missing
                // or is not a DrawingImage.
                if (Application.Current?.Resources[resourceKey] is not DrawingImage drawingImage) return null;

                // At 96 DPI one device-independent unit is one pixel, so a sizePx of 32 gives a
                // 32x32 image. A size of zero or less throws here, and the catch turns that into
                // null.
                var bitmap = new RenderTargetBitmap(sizePx, sizePx, 96, 96, PixelFormats.Pbgra32);
                var drawingVisual = new DrawingVisual();
                // The drawing context must be closed by the end of this using block before Render,
                // or the visual has no content to render.
                using (var dc = drawingVisual.RenderOpen())
                {
                    dc.DrawImage(drawingImage, new Rect(0, 0, sizePx, sizePx));
                }
                bitmap.Render(drawingVisual);

                // Pixels reach Skia through a PNG round trip: WPF encodes the bitmap and
                // SKImage.FromEncodedData decodes the bytes.
                using var stream = new MemoryStream();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(stream);
                stream.Position = 0;

                return SKImage.FromEncodedData(stream.ToArray());
            }
            catch
            {
                // Exceptions from lookup, rendering, encoding or decoding all give null, which Get
                // then caches.
                return null;
            }
        }
    }
}
