/*
 * Builds and holds the SkiaSharp paints an order-book renderer draws with, taking colours from the
 * theme's hex dictionary and font sizes from the order-book configuration. One shared instance is
 * reached through Instance. The constructor subscribes to theme, font-size and font-family events,
 * builds the typefaces, then runs a full theme pass before the object is returned. Handlers change
 * the existing SKPaint objects in place, so a renderer holding a paint from a property sees the
 * new colours and fonts on its next draw. A full theme pass redoes text paints, then fills and
 * strokes, and drops the lazily built cluster-row fills that GetPaintClusterRow creates per side
 * and percentage.
 */
using Dragablz;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookBase
{
    /// <summary>
    /// Sealed palette built on BaseCommonPalette; ToolsTheme, FontFamilyConfiguration and the
    /// ApplyTextPaint, ApplyFillPaint and ApplyStrokePaint helpers used below are not declared in
    /// this class.
    /// </summary>
    public sealed class OrderBookPalette : BaseCommonPalette
    {
        /// <summary>
        /// Order-book settings captured once in the constructor; OnThemeChanged(bool) reads
        /// FontSize and TicksFontSize from it on every pass, and two of its events are wired to
        /// OnTextPaintFontSizeChanged.
        /// </summary>
        private readonly OrderBookGenericConfiguration _orderBookConfiguration;

        #region Instance

        /// <summary>
        /// Shared instance, created on the first Instance call and reused afterwards.
        /// </summary>
        private static OrderBookPalette? _instance;

        /// <summary>
        /// Returns the shared palette. Only the first call's toolsTheme and appConfiguration are
        /// used; later calls ignore both arguments and get the same object back. The constructor is
        /// public, so a palette built directly with new is separate from this shared one.
        /// </summary>
        public static OrderBookPalette Instance(
            IToolsTheme toolsTheme, 
            AppConfiguration appConfiguration)
        {
            // The null-coalescing assignment builds the palette only while _instance is null, so
            // the constructor's event subscriptions happen once for the shared instance.
            return _instance ??= new OrderBookPalette(toolsTheme, appConfiguration);
        }
        #endregion

        #region Paint (Common)

        /// <summary>
        /// Paint fields are readonly and created empty here; the theme handlers only set their
        /// colour, typeface, size or width, so each property keeps returning the same object for
        /// the palette's lifetime.
        /// </summary>
        private readonly SKPaint _plotPaintBackgroundFill = new();

        /// <summary>
        /// Text paints: OnThemeChanged(bool) sets their colour, typeface and size. Every one except
        /// the three trade-tick paints uses the general font size.
        /// </summary>
        private readonly SKPaint _textPaintGeneric = new();
        private readonly SKPaint _textPaintDisplay = new();
        private readonly SKPaint _textPaintBold = new();
        private readonly SKPaint _textPaintTradeTicksBold = new();
        private readonly SKPaint _priceTextPaint = new();
        private readonly SKPaint _volumeTextPaint = new();
        private readonly SKPaint _largeVolumeTextPaint = new();
        private readonly SKPaint _extraLargeVolumeTextPaint = new();
        private readonly SKPaint _largeVolumeTextBoldPaint = new();
        private readonly SKPaint _extraLargeVolumeTextBoldPaint = new();
        private readonly SKPaint _rulerTextPaint = new();
        private readonly SKPaint _rulerTextBoldPaint = new();
        private readonly SKPaint _tickBidTextPaint = new();
        private readonly SKPaint _tickAskTextPaint = new();
        private readonly SKPaint _clusterBidRowTextPaint = new();
        private readonly SKPaint _clusterAskRowTextPaint = new();
        private readonly SKPaint _combinedOrdersBuyTextPaint = new();
        private readonly SKPaint _combinedOrdersSellTextPaint = new();

        /// <summary>
        /// Fill and stroke paints for rulers, orders, positions and stop-loss/take-profit PnL
        /// badges, coloured by OnThemeChanged(IToolsTheme) from the theme argument it is given.
        /// </summary>
        private readonly SKPaint _rulerPaintFill = new();
        private readonly SKPaint _rulerPaintStroke = new();
        private readonly SKPaint _orderPaintOrderShadowFill = new();
        private readonly SKPaint _orderPaintBidFill = new();
        private readonly SKPaint _orderPaintAskFill = new();
        private readonly SKPaint _orderPaintBidStroke = new();
        private readonly SKPaint _orderPaintAskStroke = new();
        private readonly SKPaint _orderPaintReduceOnlyStroke = new();
        private readonly SKPaint _orderPaintNotExecutedFill = new();
        private readonly SKPaint _orderPaintNotExecutedStroke = new();
        private readonly SKPaint _positionPaintLongFill = new();
        private readonly SKPaint _positionPaintShortFill = new();
        private readonly SKPaint _positionPaintLongStroke = new();
        private readonly SKPaint _positionPaintShortStroke = new();
        private readonly SKPaint _positionPaintProfitFill = new();
        private readonly SKPaint _positionPaintLossFill = new();
        private readonly SKPaint _positionPaintProfitStroke = new();
        private readonly SKPaint _positionPaintLossStroke = new();
        private readonly SKPaint _slTpPnlBadgeProfitFill = new();
        private readonly SKPaint _slTpPnlBadgeLossFill = new();
        private readonly SKPaint _slTpPnlBadgeProfitTextPaint = new();
        private readonly SKPaint _slTpPnlBadgeLossTextPaint = new();

        /// <summary>
        /// Order-book row fills, split by side and by best-level, volume, large and extra-large
        /// variants.
        /// </summary>
        private readonly SKPaint _orderBookPaintHighlightedRowFill = new();
        private readonly SKPaint _orderBookPaintBidFill = new();
        private readonly SKPaint _orderBookPaintAskFill = new();
        private readonly SKPaint _orderBookPaintBestBidFill = new();
        private readonly SKPaint _orderBookPaintBestAskFill = new();
        private readonly SKPaint _orderBookPaintBidVolumeFill = new();
        private readonly SKPaint _orderBookPaintBestBidVolumeFill = new();
        private readonly SKPaint _orderBookPaintAskVolumeFill = new();
        private readonly SKPaint _orderBookPaintBestAskVolumeFill = new();
        private readonly SKPaint _orderBookPaintLargeVolumeFill = new();
        private readonly SKPaint _orderBookPaintExtraLargeVolumeFill = new();

        /// <summary>
        /// Trade-tick fills and strokes; the three outline strokes get an explicit width of 1.0f,
        /// while the line stroke uses ApplyStrokePaint's own width.
        /// </summary>
        private readonly SKPaint _tickPaintBidFill = new();
        private readonly SKPaint _tickPaintAskFill = new();
        private readonly SKPaint _tickPaintOutlineStroke = new();
        private readonly SKPaint _tickPaintOutlineBidStroke = new();
        private readonly SKPaint _tickPaintOutlineAskStroke = new();
        private readonly SKPaint _tickPaintLineStroke = new();

        /// <summary>
        /// Cluster fills, border and info-box background/text paints.
        /// </summary>
        private readonly SKPaint _clusterPaintBidFill = new();
        private readonly SKPaint _clusterPaintAskFill = new();
        private readonly SKPaint _clusterPaintBorderStroke = new();
        private readonly SKPaint _clusterPaintInfoTotalBackground = new();
        private readonly SKPaint _clusterPaintInfoTotalText = new();
        private readonly SKPaint _clusterPaintInfoBidBackground = new();
        private readonly SKPaint _clusterPaintInfoBidText = new();
        private readonly SKPaint _clusterPaintInfoAskBackground = new();
        private readonly SKPaint _clusterPaintInfoAskText = new();
        private readonly SKPaint _clusterPaintInfoDateBackground = new();
        private readonly SKPaint _clusterPaintInfoDateText = new();
        /// <summary>
        /// No handler in this class sets a colour or style on this paint; it is returned as
        /// constructed.
        /// </summary>
        private readonly SKPaint _clusterPainBorderStroke = new();
        /// <summary>
        /// Per-side caches of cluster-row fills keyed by the percent passed to GetPaintClusterRow.
        /// Both are cleared on every full theme pass, so entries never outlive the colours they
        /// were built from.
        /// </summary>
        private readonly Dictionary<decimal, SKPaint> _bidClusterRowCellPaints = new();
        private readonly Dictionary<decimal, SKPaint> _askClusterRowCellPaints = new();

        /// <summary>
        /// Level strokes come in plain and triggered pairs; the auto-level triggered stroke reuses
        /// the OrderBookTriggeredLevel colour that the general triggered stroke uses.
        /// </summary>
        private readonly SKPaint _levelPaintStroke = new();
        private readonly SKPaint _levelPaintTriggeredStroke = new();

        private readonly SKPaint _signalLevelPaintStroke = new();
        private readonly SKPaint _signalLevelPaintTriggeredStroke = new();

        private readonly SKPaint _densityLevelPaintStroke = new();
        private readonly SKPaint _densityLevelPaintTriggeredStroke = new();
        private readonly SKPaint _autoLevelPaintStroke = new();
        private readonly SKPaint _autoLevelPaintTriggeredStroke = new();

        /// <summary>
        /// Funding-level stroke and its text paint; the text paint is updated with the other text
        /// paints and the stroke with the fills and strokes.
        /// </summary>
        private readonly SKPaint _fundingLevelPaintStroke = new();
        private readonly SKPaint _fundingLevelTextPaint = new();
        #endregion

        #region Constructors
        /// <summary>
        /// Wires the palette to its configuration and theme. The event subscriptions come before
        /// the first theme pass, and the typefaces are built before OnThemeChanged(ToolsTheme),
        /// whose text paints read TypefaceManager's typefaces.
        /// </summary>
        public OrderBookPalette(IToolsTheme toolsTheme, AppConfiguration appConfiguration) 
            : base(toolsTheme, appConfiguration)
        {
            // Kept in a field because OnThemeChanged(bool) reads both font sizes from it on every
            // call.
            _orderBookConfiguration = appConfiguration.OrderBookGenericConfiguration;

            // A theme switch runs the full pass: text paints, cluster opacity factors, cluster
            // cache reset, then fills and strokes.
            ToolsTheme.OrderBookThemeChanged += OnOrderBookThemeChanged;
            // Either font-size change runs only the text-paint pass; fills and strokes do not
            // depend on font size.
            _orderBookConfiguration.FontSizeChanged += OnTextPaintFontSizeChanged;
            _orderBookConfiguration.TicksFontSizeChanged += OnTextPaintFontSizeChanged;

            // A font-family change rebuilds the typefaces and forces the text blob caches to clear
            // even when no size changed.
            FontFamilyConfiguration.OrderBookFontFamilyChanged += OnFontFamilyChanged;

            // Builds the typefaces from the order-book font-family model before the first pass
            // reads them.
            TypefaceManager.CreateTypeFaces(FontFamilyConfiguration.OrderBookFontFamilyConfigurationModel);

            // Initial full pass. It also replaces the 0.6 default opacity factors, so
            // GetPaintClusterRow never sees those defaults on an instance that has finished
            // constructing.
            OnThemeChanged(ToolsTheme);
        }
        #endregion

        #region Methods

        #region(Private)

        /// <summary>
        /// Font sizes used at the last text-paint pass. Compared against the configuration to
        /// decide whether cached text blobs are stale. Starting at 12 means the first pass clears a
        /// cache only when the configured size differs from 12; a forced pass clears both caches
        /// regardless.
        /// </summary>
        private int _cachedFontSize = 12;
        private int _cachedTicksFontSize = 12;
        /// <summary>
        /// Base opacity for cluster-row fills per side, taken from the alpha of the theme's cluster
        /// colour on each full pass and scaled by percent in GetPaintClusterRow.
        /// </summary>
        private float _clusterRowOpacityFactorBid = 0.6f;
        private float _clusterRowOpacityFactorAsk = 0.6f;
        /// <summary>
        /// Rebuilds the typefaces first, since the text paints pick them up from TypefaceManager
        /// during the forced pass that follows.
        /// </summary>
        private void OnFontFamilyChanged()
        {
            TypefaceManager.CreateTypeFaces(FontFamilyConfiguration.OrderBookFontFamilyConfigurationModel);
            // force is true because glyph shapes change with the font family even when the sizes
            // stay the same, so both text blob caches are cleared.
            OnThemeChanged(true);
        }
        /// <summary>
        /// Shared by the general and the ticks font-size events; the pass compares each size
        /// separately, so only the cache whose size changed is cleared.
        /// </summary>
        private void OnTextPaintFontSizeChanged()
        {
            // Not forced: with FontSize moving from 12 to 14 and TicksFontSize still 12, only the
            // order-book text blob cache is cleared.
            OnThemeChanged(false);
        }

        /// <summary>
        /// Event handler with no arguments; forwards the current theme to the full pass.
        /// </summary>
        private void OnOrderBookThemeChanged()
        {
            OnThemeChanged(ToolsTheme);
        }

        /// <summary>
        /// Text-paint pass. Clears each text blob cache only when forced or when its size changed
        /// since the last pass, records the new sizes, then reapplies colour, typeface and size to
        /// every text paint listed below. A parameterless OnThemeChanged() call resolves to this
        /// overload with force false.
        /// </summary>
        private void OnThemeChanged(bool force = false)
        {
            // Both sizes are read up front so the comparisons and the updates use the same values.
            int currentFontSize = _orderBookConfiguration.FontSize;
            int currentTicksFontSize = _orderBookConfiguration.TicksFontSize;

            // Cached blobs would still carry the old size, so the order-book cache must be cleared
            // before text is drawn at a new size.
            if (force || _cachedFontSize != currentFontSize)
            {
                RendererUtilities.ClearOrderBookTextBlobCache();
            }

            // Trade-tick text is checked against its own size, independently of the order-book
            // size.
            if (force || _cachedTicksFontSize != currentTicksFontSize)
            {
                RendererUtilities.ClearTradeTicksTextBlobCache();
            }

            // Updated only after both comparisons, so each one compares against the previous
            // pass's size.
            _cachedFontSize = currentFontSize;
            _cachedTicksFontSize = currentTicksFontSize;

            // Colours come from the ToolsTheme property here, not from a parameter; a full pass
            // passes ToolsTheme as its argument, so both read the same theme.
            ApplyTextPaint(_textPaintGeneric, 
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookRulerText]), 
                typeFace: TypefaceManager.GenericTypeFace, 
                size: _cachedFontSize);

            ApplyTextPaint(_textPaintDisplay,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookRulerText]),
                typeFace: TypefaceManager.DisplayTypeFace,
                size: _cachedFontSize);


            // The bold paint uses a colour key for round numbers, distinct from the ruler text
            // colour used by the generic and display paints.
            ApplyTextPaint(_textPaintBold,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookBoldRoundNumbersText]),
                typeFace: TypefaceManager.BoldTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_priceTextPaint, 
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookPriceText]), 
                typeFace: TypefaceManager.GenericTypeFace, 
                size: _cachedFontSize);

            ApplyTextPaint(_volumeTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookVolumeText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            // The large and extra-large volume text paints exist in generic and bold typefaces
            // with the same colour keys, so the renderer can switch typeface without a colour
            // change.
            ApplyTextPaint(_largeVolumeTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookLargeVolumeText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_extraLargeVolumeTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookExtraLargeVolumeText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_largeVolumeTextBoldPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookLargeVolumeText]),
                typeFace: TypefaceManager.BoldTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_extraLargeVolumeTextBoldPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookExtraLargeVolumeText]),
                typeFace: TypefaceManager.BoldTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_rulerTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookRulerText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_rulerTextBoldPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookRulerText]),
                typeFace: TypefaceManager.BoldTypeFace,
                size: _cachedFontSize);


            // The three trade-tick text paints use TicksFontSize rather than FontSize, matching
            // the ticks blob cache cleared above.
            ApplyTextPaint(_tickBidTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookTickBidText]),
                typeFace: TypefaceManager.BoldTypeFace,
                size: _cachedTicksFontSize);

            ApplyTextPaint(_tickAskTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookTickAskText]),
                typeFace: TypefaceManager.BoldTypeFace,
                size: _cachedTicksFontSize);

            // Uses the bid tick text colour with the bold typeface, like _tickBidTextPaint.
            ApplyTextPaint(_textPaintTradeTicksBold,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookTickBidText]),
                typeFace: TypefaceManager.BoldTypeFace,
                size: _cachedTicksFontSize);


            ApplyTextPaint(_clusterBidRowTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookClusterBidRowText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_clusterAskRowTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookClusterAskRowText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            // Combined-orders and badge text use the display typeface rather than the generic one.
            ApplyTextPaint(_combinedOrdersBuyTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookCombinedOrdersBuyText]),
                typeFace: TypefaceManager.DisplayTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_combinedOrdersSellTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookCombinedOrdersSellText]),
                typeFace: TypefaceManager.DisplayTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_slTpPnlBadgeProfitTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookSlTpPnlBadgeProfitText]),
                typeFace: TypefaceManager.DisplayTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_slTpPnlBadgeLossTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookSlTpPnlBadgeLossText]),
                typeFace: TypefaceManager.DisplayTypeFace,
                size: _cachedFontSize);

            // Cluster info-box text paints, one per box type, each with its own colour key and the
            // generic typeface.
            ApplyTextPaint(_clusterPaintInfoTotalText,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookClusterInfoTotalText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_clusterPaintInfoBidText,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookClusterInfoBidText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_clusterPaintInfoAskText,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookClusterInfoAskText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            ApplyTextPaint(_clusterPaintInfoDateText,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookClusterInfoDateText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);

            // Funding-level text follows the general font size like the other non-tick paints.
            ApplyTextPaint(_fundingLevelTextPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    ToolsTheme.HexDictionary[ThemeColorType.OrderBookFundingLevelText]),
                typeFace: TypefaceManager.GenericTypeFace,
                size: _cachedFontSize);
        }

        /// <summary>
        /// Full pass. Runs the text-paint pass, refreshes the cluster opacity factors, empties the
        /// cluster-row caches, then recolours every fill and stroke from the given theme. Event
        /// callers and the constructor both pass ToolsTheme.
        /// </summary>
        private void OnThemeChanged(IToolsTheme toolsTheme)
        {
            // Not forced: text blob caches are cleared only if a size changed, because a colour
            // change alone does not invalidate them.
            OnThemeChanged();

            // The alpha part of each cluster colour's hex becomes the base opacity that
            // GetPaintClusterRow scales by percent.
            _clusterRowOpacityFactorBid = (float)ColorUtilities.HexAlphaToDouble(toolsTheme.HexDictionary[ThemeColorType.OrderBookBidCluster]);
            _clusterRowOpacityFactorAsk = (float)ColorUtilities.HexAlphaToDouble(toolsTheme.HexDictionary[ThemeColorType.OrderBookAskCluster]);

            // Cached row paints hold the previous theme's colours and opacity factors; clearing
            // forces GetPaintClusterRow to rebuild them. A paint a renderer obtained before this
            // point is no longer in the cache and is not updated here.
            _bidClusterRowCellPaints.Clear();
            _askClusterRowCellPaints.Clear();

            // Passes 1.0 as the second argument, the slot GetPaintClusterRow fills with its
            // computed opacity; the other paints here use the converter's default.
            ApplyFillPaint(_plotPaintBackgroundFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookBackground], 1.0));

            // Orders: fills and strokes of the same side share one colour key, so bid fill and bid
            // stroke always match.
            ApplyFillPaint(_orderPaintOrderShadowFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookOrderShadow]));

            ApplyFillPaint(_orderPaintBidFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookOrderBid]));

            ApplyFillPaint(_orderPaintAskFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookOrderAsk]));

            ApplyStrokePaint(_orderPaintBidStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookOrderBid]));

            ApplyStrokePaint(_orderPaintAskStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookOrderAsk]));

            // Reduce-only has a stroke but no matching fill paint.
            ApplyStrokePaint(_orderPaintReduceOnlyStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookOrderReduceOnly]));

            // The not-executed fill and stroke share one colour key.
            ApplyFillPaint(_orderPaintNotExecutedFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookOrderNotExecuted]));

            ApplyStrokePaint(_orderPaintNotExecutedStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookOrderNotExecuted]));

            // Position long and short fills and strokes each share a colour key.
            ApplyFillPaint(_positionPaintLongFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookPositionLong]));

            ApplyFillPaint(_positionPaintShortFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookPositionShort]));

            ApplyStrokePaint(_positionPaintLongStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookPositionLong]));

            ApplyStrokePaint(_positionPaintShortStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookPositionShort]));

            // Profit and loss fills; their strokes are set further down with the same colour keys.
            ApplyFillPaint(_positionPaintProfitFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookPositionProfit]));

            ApplyFillPaint(_positionPaintLossFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookPositionLoss]));

            // Badge backgrounds; the badge text paints were set in the text-paint pass.
            ApplyFillPaint(_slTpPnlBadgeProfitFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookSlTpPnlBadgeProfitBackground]));

            ApplyFillPaint(_slTpPnlBadgeLossFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookSlTpPnlBadgeLossBackground]));

            ApplyStrokePaint(_positionPaintProfitStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookPositionProfit]));

            ApplyStrokePaint(_positionPaintLossStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookPositionLoss]));

            // Level strokes come next, in plain/triggered pairs for generic, signal, density and
            // auto levels.
            ApplyStrokePaint(_levelPaintStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookLevel]));
            
            ApplyStrokePaint(_levelPaintTriggeredStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookTriggeredLevel]));

            ApplyStrokePaint(_signalLevelPaintStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookSignalLevel]));

            ApplyStrokePaint(_signalLevelPaintTriggeredStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookSignalTriggeredLevel]));

            ApplyStrokePaint(_densityLevelPaintStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookDensityLevel]));

            ApplyStrokePaint(_densityLevelPaintTriggeredStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookDensityTriggeredLevel]));

            ApplyStrokePaint(_autoLevelPaintStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookAutoLevel]));

            // Auto-level triggered uses OrderBookTriggeredLevel, not a key of its own.
            ApplyStrokePaint(_autoLevelPaintTriggeredStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookTriggeredLevel]));

            ApplyStrokePaint(_fundingLevelPaintStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookFundingLevel]));

            // Ruler background fill and border stroke.
            ApplyFillPaint(_rulerPaintFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookRulerBackground]));

            ApplyStrokePaint(_rulerPaintStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookRulerBorder]));

            // Order-book row fills: the highlighted row, then the bid and ask variants.
            ApplyFillPaint(_orderBookPaintHighlightedRowFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookHighlightedRow]));

            ApplyFillPaint(_orderBookPaintBidFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookBid]));

            ApplyFillPaint(_orderBookPaintAskFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookAsk]));

            // Best-level fills have their own colour keys, separate from the ordinary bid and ask
            // rows.
            ApplyFillPaint(_orderBookPaintBestBidFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookBestBid]));

            ApplyFillPaint(_orderBookPaintBestAskFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookBestAsk]));

            ApplyFillPaint(_orderBookPaintBidVolumeFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookBidVolume]));

            ApplyFillPaint(_orderBookPaintAskVolumeFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookAskVolume]));

            ApplyFillPaint(_orderBookPaintBestBidVolumeFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookBestBidVolume]));

            ApplyFillPaint(_orderBookPaintBestAskVolumeFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookBestAskVolume]));

            // Large and extra-large volume fills are not split by side.
            ApplyFillPaint(_orderBookPaintLargeVolumeFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookLargeVolume]));

            ApplyFillPaint(_orderBookPaintExtraLargeVolumeFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookExtraLargeVolume]));

            // Trade-tick fills and strokes.
            ApplyFillPaint(_tickPaintBidFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookTickBid]));

            ApplyFillPaint(_tickPaintAskFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookTickAsk]));

            // Outline strokes are fixed at 1.0f wide; the tick line stroke below takes
            // ApplyStrokePaint's own width.
            ApplyStrokePaint(_tickPaintOutlineStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookTickOutline]),
                width: 1.0f);

            ApplyStrokePaint(_tickPaintOutlineBidStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookTickOutlineBid]),
                width: 1.0f);

            ApplyStrokePaint(_tickPaintOutlineAskStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookTickOutlineAsk]), 
                width: 1.0f);

            ApplyStrokePaint(_tickPaintLineStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookTickLine]));

            // Flat cluster fills use the same colour keys whose alpha set the opacity factors
            // above; GetPaintClusterRow builds its scaled variants from these keys.
            ApplyFillPaint(_clusterPaintBidFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookBidCluster]));

            ApplyFillPaint(_clusterPaintAskFill,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookAskCluster]));

            // Cluster border stroke; _clusterPainBorderStroke is not set here.
            ApplyStrokePaint(_clusterPaintBorderStroke,
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookClusterBorder]));

            // Cluster info-box backgrounds, paired with the info text paints from the text-paint
            // pass.
            ApplyFillPaint(_clusterPaintInfoTotalBackground, 
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookClusterInfoTotalBackground]));

            ApplyFillPaint(_clusterPaintInfoBidBackground, 
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookClusterInfoBidBackground]));

            ApplyFillPaint(_clusterPaintInfoAskBackground, 
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookClusterInfoAskBackground]));

            ApplyFillPaint(_clusterPaintInfoDateBackground, 
                color: PlotUtilities.ConvertToPlotColor(
                    toolsTheme.HexDictionary[ThemeColorType.OrderBookClusterInfoDateBackground]));
        }
        #endregion
        #region(Public)

        /// <summary>
        /// Returns a fill for a cluster row whose strength grows with percent. Paints are cached
        /// per side by the exact percent value; a miss computes opacity as base factor times
        /// percent capped at 1, builds a paint from the side's cluster colour, and stores it. The
        /// cache lives until the next full theme pass, and each distinct percent adds one paint
        /// until then.
        /// </summary>
        public SKPaint GetPaintClusterRow(OrderType orderType, decimal percent)
        {
            // Bid selects the bid cache; any other OrderType value uses the ask cache.
            var paints = orderType == OrderType.Bid 
                ? _bidClusterRowCellPaints 
                : _askClusterRowCellPaints;
            // Same side rule for the base opacity, taken from the alpha of the side's cluster
            // colour on the last full pass.
            float baseOpacity = orderType == OrderType.Bid
                ? _clusterRowOpacityFactorBid
                : _clusterRowOpacityFactorAsk;

            // Lookup uses decimal equality, so 0.5m and 0.50m hit the same entry; a cached paint
            // is returned before any opacity is computed.
            if (paints.TryGetValue(percent, out SKPaint? cachedPaint))
                return cachedPaint;

            // Only the upper bound is capped. With a base factor of 0.6, percent 0.5 gives 0.3 and
            // percent 2 gives 1.2, capped to 1.
            double opacity = Math.Min(baseOpacity * (float)percent, 1);

            // Colour hex is read from the current theme on each miss; the cache cleared on theme
            // change keeps hits consistent with it.
            string colorHex = orderType == OrderType.Bid
                ? ToolsTheme.HexDictionary[ThemeColorType.OrderBookBidCluster]
                : ToolsTheme.HexDictionary[ThemeColorType.OrderBookAskCluster];

            // A new paint is created per miss rather than taken from the fields, so each percent
            // keeps its own opacity.
            var newPaint = new SKPaint();

            ApplyFillPaint(
                newPaint,
                color: PlotUtilities.ConvertToPlotColor(
                    colorHex, opacity));

            // Indexer assignment adds the entry, keyed by the percent as given.
            paints[percent] = newPaint;

            // Later calls with the same side and percent return this same object until a full
            // theme pass clears the cache.
            return newPaint;
        }

        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Properties below return the readonly field instances, so a reference taken once keeps
        /// reflecting later theme and font updates.
        /// </summary>
        public SKPaint PlotPaintBackgroundFill 
            => _plotPaintBackgroundFill;

        /// <summary>
        /// Text paints; colour, typeface and size are set by the text-paint pass.
        /// </summary>
        public SKPaint TextPaintGeneric
            => _textPaintGeneric;
        public SKPaint TextPaintDisplay
            => _textPaintDisplay;
        public SKPaint TextPaintBold
            => _textPaintBold;
        /// <summary>
        /// Trade-tick bold text at the ticks font size in the bid tick text colour.
        /// </summary>
        public SKPaint TextPaintTradeTicksBold
            => _textPaintTradeTicksBold;
        public SKPaint PriceTextPaint 
            => _priceTextPaint;
        public SKPaint VolumeTextPaint 
            => _volumeTextPaint;
        public SKPaint LargeVolumeTextPaint 
            => _largeVolumeTextPaint;
        public SKPaint ExtraLargeVolumeTextPaint 
            => _extraLargeVolumeTextPaint;
        public SKPaint LargeVolumeTextBoldPaint 
            => _largeVolumeTextBoldPaint;
        public SKPaint ExtraLargeVolumeTextBoldPaint 
            => _extraLargeVolumeTextBoldPaint;
        public SKPaint RulerTextPaint 
            => _rulerTextPaint;
        public SKPaint RulerTextBoldPaint 
            => _rulerTextBoldPaint;
        public SKPaint TickBidTextPaint 
            => _tickBidTextPaint;
        public SKPaint TickAskTextPaint 
            => _tickAskTextPaint;
        public SKPaint ClusterBidRowTextPaint 
            => _clusterBidRowTextPaint;
        public SKPaint ClusterAskRowTextPaint 
            => _clusterAskRowTextPaint;
        public SKPaint CombinedOrdersBuyTextPaint 
            => _combinedOrdersBuyTextPaint;
        public SKPaint CombinedOrdersSellTextPaint 
            => _combinedOrdersSellTextPaint;

        /// <summary>
        /// Ruler, order, position and badge paints.
        /// </summary>
        public SKPaint RulerPaintFill 
            => _rulerPaintFill;
        public SKPaint RulerPaintStroke 
            => _rulerPaintStroke;
        public SKPaint OrderPaintOrderShadowFill 
            => _orderPaintOrderShadowFill;
        public SKPaint OrderPaintBidFill 
            => _orderPaintBidFill;
        public SKPaint OrderPaintAskFill 
            => _orderPaintAskFill;
        public SKPaint OrderPaintBidStroke 
            => _orderPaintBidStroke;
        public SKPaint OrderPaintAskStroke 
            => _orderPaintAskStroke;
        public SKPaint OrderPaintReduceOnlyStroke 
            => _orderPaintReduceOnlyStroke;
        public SKPaint OrderPaintNotExecutedFill 
            => _orderPaintNotExecutedFill;
        public SKPaint OrderPaintNotExecutedStroke 
            => _orderPaintNotExecutedStroke;
        public SKPaint PositionPaintLongFill 
            => _positionPaintLongFill;
        /// <summary>
        /// Returns the short-position fill under this property name.
        /// </summary>
        public SKPaint PositionPainShortFill 
            => _positionPaintShortFill;
        public SKPaint PositionPaintLongStroke 
            => _positionPaintLongStroke;
        /// <summary>
        /// Returns the short-position stroke under this property name.
        /// </summary>
        public SKPaint PositionPainShortStroke 
            => _positionPaintShortStroke;
        public SKPaint PositionPaintProfitFill 
            => _positionPaintProfitFill;
        public SKPaint PositionPaintLossFill 
            => _positionPaintLossFill;
        public SKPaint PositionPaintProfitStroke 
            => _positionPaintProfitStroke;
        public SKPaint PositionPaintLossStroke 
            => _positionPaintLossStroke;
        public SKPaint SlTpPnlBadgeProfitFill 
            => _slTpPnlBadgeProfitFill;
        public SKPaint SlTpPnlBadgeLossFill 
            => _slTpPnlBadgeLossFill;
        public SKPaint SlTpPnlBadgeProfitTextPaint 
            => _slTpPnlBadgeProfitTextPaint;
        public SKPaint SlTpPnlBadgeLossTextPaint 
            => _slTpPnlBadgeLossTextPaint;

        /// <summary>
        /// Order-book row fills.
        /// </summary>
        public SKPaint OrderBookPaintHighlightedRowFill 
            => _orderBookPaintHighlightedRowFill;
        public SKPaint OrderBookPaintBidFill 
            => _orderBookPaintBidFill;
        public SKPaint OrderBookPaintAskFill 
            => _orderBookPaintAskFill;
        public SKPaint OrderBookPaintBestBidFill 
            => _orderBookPaintBestBidFill;
        public SKPaint OrderBookPaintBestAskFill 
            => _orderBookPaintBestAskFill;
        public SKPaint OrderBookPaintBidVolumeFill 
            => _orderBookPaintBidVolumeFill;
        public SKPaint OrderBookPaintBestBidVolumeFill 
            => _orderBookPaintBestBidVolumeFill;
        public SKPaint OrderBookPaintAskVolumeFill 
            => _orderBookPaintAskVolumeFill;
        public SKPaint OrderBookPaintBestAskVolumeFill 
            => _orderBookPaintBestAskVolumeFill;
        public SKPaint OrderBookPaintLargeVolumeFill 
            => _orderBookPaintLargeVolumeFill;
        public SKPaint OrderBookPaintExtraLargeVolumeFill 
            => _orderBookPaintExtraLargeVolumeFill;

        /// <summary>
        /// Trade-tick paints.
        /// </summary>
        public SKPaint TickPaintBidFill 
            => _tickPaintBidFill;
        public SKPaint TickPaintAskFill 
            => _tickPaintAskFill;
        public SKPaint TickPaintOutlineStroke 
            => _tickPaintOutlineStroke;
        public SKPaint TickPaintOutlineBidStroke 
            => _tickPaintOutlineBidStroke;
        public SKPaint TickPaintOutlineAskStroke 
            => _tickPaintOutlineAskStroke;
        public SKPaint TickPaintLineStroke 
            => _tickPaintLineStroke;

        /// <summary>
        /// Cluster paints; the per-percent row fills come from GetPaintClusterRow instead.
        /// </summary>
        public SKPaint ClusterPaintBidFill 
            => _clusterPaintBidFill;
        public SKPaint ClusterPaintAskFill 
            => _clusterPaintAskFill;
        public SKPaint ClusterPaintBorderStroke 
            => _clusterPaintBorderStroke;
        public SKPaint ClusterPaintInfoTotalBackground 
            => _clusterPaintInfoTotalBackground;
        public SKPaint ClusterPaintInfoTotalText 
            => _clusterPaintInfoTotalText;
        public SKPaint ClusterPaintInfoBidBackground 
            => _clusterPaintInfoBidBackground;
        public SKPaint ClusterPaintInfoBidText 
            => _clusterPaintInfoBidText;
        public SKPaint ClusterPaintInfoAskBackground 
            => _clusterPaintInfoAskBackground;
        public SKPaint ClusterPaintInfoAskText 
            => _clusterPaintInfoAskText;
        public SKPaint ClusterPaintInfoDateBackground 
            => _clusterPaintInfoDateBackground;
        public SKPaint ClusterPaintInfoDateText 
            => _clusterPaintInfoDateText;
        /// <summary>
        /// Returns _clusterPainBorderStroke, which is not set in this class, unlike
        /// ClusterPaintBorderStroke, which is.
        /// </summary>
        public SKPaint ClusterPainBorderStroke 
            => _clusterPainBorderStroke;

        /// <summary>
        /// Level strokes in plain and triggered pairs.
        /// </summary>
        public SKPaint LevelPaintStroke
            => _levelPaintStroke;
        public SKPaint LevelPaintTriggeredStroke
            => _levelPaintTriggeredStroke;

        public SKPaint SignalLevelPaintStroke
            => _signalLevelPaintStroke;
        public SKPaint SignalLevelPaintTriggeredStroke
            => _signalLevelPaintTriggeredStroke;

        public SKPaint DensityLevelPaintStroke
            => _densityLevelPaintStroke;
        public SKPaint DensityLevelPaintTriggeredStroke
            => _densityLevelPaintTriggeredStroke;
        public SKPaint AutoLevelPaintStroke
            => _autoLevelPaintStroke;
        public SKPaint AutoLevelPaintTriggeredStroke
            => _autoLevelPaintTriggeredStroke;

        /// <summary>
        /// Funding-level stroke and text paints.
        /// </summary>
        public SKPaint FundingLevelPaintStroke
            => _fundingLevelPaintStroke;
        public SKPaint FundingLevelTextPaint
            => _fundingLevelTextPaint;
        #endregion
    }
}
