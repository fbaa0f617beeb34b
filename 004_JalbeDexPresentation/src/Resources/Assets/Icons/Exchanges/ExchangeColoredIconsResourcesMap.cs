namespace JalbeDex.Presentation.Resources.Assets.Icons.Exchanges;

/// <summary>
/// Resource keys of the coloured exchange logos (DrawingImage entries of Resources/Icons/ExchangeIcons.xaml).
/// </summary>
public static class ExchangeColoredIconsResourcesMap
{
    /// <summary>
    /// Each value is the constant's own name through nameof. Renaming a constant therefore changes
    /// the resource key, and the XAML dictionary must be changed to match.
    /// </summary>
    public const string BinanceColoredIcon = nameof(BinanceColoredIcon);
    public const string BybitColoredIcon = nameof(BybitColoredIcon);
    public const string OkxColoredIcon = nameof(OkxColoredIcon);
    public const string KucoinColoredIcon = nameof(KucoinColoredIcon);
    public const string GateColoredIcon = nameof(GateColoredIcon);
    public const string BitgetColoredIcon = nameof(BitgetColoredIcon);
    public const string MexcColoredIcon = nameof(MexcColoredIcon);
    public const string XtColoredIcon = nameof(XtColoredIcon);
    public const string HtxColoredIcon = nameof(HtxColoredIcon);
    public const string BingxColoredIcon = nameof(BingxColoredIcon);
    public const string PhemexColoredIcon = nameof(PhemexColoredIcon);
    public const string BitmartColoredIcon = nameof(BitmartColoredIcon);
    public const string BlofinColoredIcon = nameof(BlofinColoredIcon);
    public const string WooColoredIcon = nameof(WooColoredIcon);
    public const string HyperLiquidColoredIcon = nameof(HyperLiquidColoredIcon);
    public const string CryptocomColoredIcon = nameof(CryptocomColoredIcon);
    public const string CoinbaseColoredIcon = nameof(CoinbaseColoredIcon);
    public const string KrakenColoredIcon = nameof(KrakenColoredIcon);
    /// <summary>
    /// A new exchange needs a constant here and a DrawingImage with the same key in the icons
    /// dictionary.
    /// </summary>
    public const string UpbitColoredIcon = nameof(UpbitColoredIcon);
}
