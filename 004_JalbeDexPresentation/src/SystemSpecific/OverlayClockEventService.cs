/*
 * Every three seconds, a thread-pool timer reads the currency pair under each overlay clock on the
 * UI thread and then decides what to announce by voice. It makes at most one priority announcement
 * per tick, for a four-hour UTC, local hour or local five-minute boundary. It also groups five-
 * and fifteen-minute funding warnings across pairs, and asks the drawing service to highlight a
 * pair shortly after its funding time passes. The fields remember what has already fired, so each
 * event fires once even when several ticks fall inside its window. The earliest target time of
 * anything announced starts the speech service's tick countdown.
 */
using System.Windows;
using System.Windows.Threading;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OverlayClocks;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.ViewModels.Main.Widgets;
using JalbeDex.Presentation.Windows;

namespace JalbeDex.Presentation.SystemSpecific;

public class OverlayClockEventService
{
    /// <summary>
    /// Width of every firing window, so a tick every three seconds normally lands inside it.
    /// </summary>
    private const double FireWindowSeconds = 5.0;

    private readonly OverlayClocksManager _manager;
    private readonly AppConfiguration _appConfiguration;
    private readonly IFundingService _fundingService;
    private readonly DrawingDataService _drawingDataService;
    private readonly OverlayClockSpeechService _speechService;
    /// <summary>
    /// Held in a field so the timer stays referenced for the service's lifetime.
    /// </summary>
    private readonly Timer _timer;
    /// <summary>
    /// 1 while OnTick runs. Works with the guard in OnTimerTick.
    /// </summary>
    private int _ticking;

    /// <summary>
    /// Local hour of the last hour boundary announced, or -1 before the first one.
    /// </summary>
    private int _lastFiredHourTransition = -1;
    private (int Hour, int Minute) _lastFired5Min = (-1, -1);
    private DateTime _lastFired4HourUtc = DateTime.MinValue;
    /// <summary>
    /// Keyed by pair and funding time, so the same pair fires again once its next funding time
    /// changes.
    /// </summary>
    private readonly HashSet<(CurrencyPairKey Key, DateTime FundingUtc)> _fundingSpoken5 = [];
    private readonly HashSet<(CurrencyPairKey Key, DateTime FundingUtc)> _fundingSpoken15 = [];
    private readonly HashSet<(CurrencyPairKey Key, DateTime FundingUtc)> _fundingHighlighted = [];

    public OverlayClockEventService(
        OverlayClocksManager manager,
        AppConfiguration appConfiguration,
        IFundingService fundingService,
        DrawingDataService drawingDataService,
        OverlayClockSpeechService speechService)
    {
        _manager = manager;
        _appConfiguration = appConfiguration;
        _fundingService = fundingService;
        _drawingDataService = drawingDataService;
        _speechService = speechService;
        _timer = new Timer(_ => OnTimerTick(), null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
    }

    private void OnTimerTick()
    {
        // A tick that starts while the previous one is still running is skipped.
        if (Interlocked.Exchange(ref _ticking, 1) == 1)
            return;

        try
        {
            OnTick();
        }
        finally
        {
            Volatile.Write(ref _ticking, 0);
        }
    }

    private void OnTick()
    {
        List<(OverlayClockWindow Window, CurrencyPair? Pair)>? clockPairs = null;
        // Invoke blocks until the UI thread has refreshed the labels and read the pairs. If there
        // is no Application, clockPairs stays null and the tick ends.
        Application.Current?.Dispatcher.Invoke(() =>
        {
            _manager.UpdatePairsUnderClocks();
            clockPairs = _manager.GetClocks()
                .Select(c => (c.Window, Pair: _manager.GetPairUnderClock(c.Window)))
                .ToList();
        });

        if (clockPairs == null || clockPairs.Count == 0)
            return;

        var config = _appConfiguration.OverlayClocksConfiguration;
        var tz = _appConfiguration.TimeConfiguration.TimeZone;
        var nowUtc = DateTime.UtcNow;
        var nowLocal = ExchangeUtils.FromUtc(nowUtc, tz);

        // A configured value of zero is treated as 3 seconds.
        var beforeSeconds = config.SecondsBeforeEvent == 0 ? 3 : config.SecondsBeforeEvent;

        // Local 14:37:20 floors to 14:35 and adds five minutes, giving 14:40, so secondsTo5Min is
        // 160. At 23:57 the result rolls over to 00:00 of the next day.
        var fiveMinNextLocal = new DateTime(nowLocal.Year, nowLocal.Month, nowLocal.Day,
            nowLocal.Hour, (nowLocal.Minute / 5) * 5, 0).AddMinutes(5);

        var secondsTo5Min = (fiveMinNextLocal - nowLocal).TotalSeconds;

        var hourTransitionLocal = new DateTime(
            nowLocal.Year,
            nowLocal.Month,
            nowLocal.Day,
            nowLocal.Hour,
            0,
            0).AddHours(1);

        var secondsToHourTransition = (hourTransitionLocal - nowLocal).TotalSeconds;

        // Four-hour boundaries fall on UTC hours 0, 4, 8 and so on. For example, 09:30 UTC gives
        // 08:00 + 4 = 12:00.
        var fourHourTransitionUtc = new DateTime(
            nowUtc.Year,
            nowUtc.Month,
            nowUtc.Day,
            (nowUtc.Hour / 4) * 4,
            0,
            0,
            DateTimeKind.Utc).AddHours(4);

        var secondsTo4HourTransition = (fourHourTransitionUtc - nowUtc).TotalSeconds;

        // True in the half-open range (beforeSeconds - 5, beforeSeconds]. With beforeSeconds 10,
        // it is true from 10 seconds before the boundary down to just over 5.
        bool InJumpWindow(double secondsUntil) =>
            secondsUntil <= beforeSeconds && secondsUntil > beforeSeconds - FireWindowSeconds;

        // The last-fired comparison stops a second tick inside the same window from repeating the
        // announcement.
        var fire5MinTransition = config.SpeakOnFiveMinTransition
            && InJumpWindow(secondsTo5Min)
            && (_lastFired5Min.Hour != fiveMinNextLocal.Hour || _lastFired5Min.Minute != fiveMinNextLocal.Minute);

        var fireHourTransition = config.SpeakOnHourTransition
            && InJumpWindow(secondsToHourTransition)
            && _lastFiredHourTransition != hourTransitionLocal.Hour;

        var fire4HourTransition = config.SpeakOnFourHourTransition
            && InJumpWindow(secondsTo4HourTransition)
            && _lastFired4HourUtc != fourHourTransitionUtc;

        var priorityJumpNexts = new List<DateTime>();

        // Four-hour takes precedence over hour, and hour over five-minute. The winner also records
        // the smaller boundaries as fired, so a later tick in the same window does not announce
        // them separately.
        if (fire4HourTransition)
        {
            _lastFired4HourUtc = fourHourTransitionUtc;
            _lastFiredHourTransition = hourTransitionLocal.Hour;
            _lastFired5Min = (fiveMinNextLocal.Hour, fiveMinNextLocal.Minute);
            _speechService.SpeakPriorityTransition(
                OverlayClockEventType.FourHourTransition,
                GetSpokenText(
                    config.SpokenTextFourHourTransition,
                    "Four-hour transition",
                    "Переход четырех часов"));
            priorityJumpNexts.Add(fourHourTransitionUtc);
        }
        else if (fireHourTransition)
        {
            _lastFiredHourTransition = hourTransitionLocal.Hour;
            _lastFired5Min = (fiveMinNextLocal.Hour, fiveMinNextLocal.Minute);
            _speechService.SpeakPriorityTransition(
                OverlayClockEventType.HourTransition,
                GetSpokenText(
                    config.SpokenTextHourTransition,
                    "Hour transition",
                    "Переход часа"));
            // Countdown targets are UTC, so local boundaries are converted back with the
            // configured time zone.
            priorityJumpNexts.Add(TimeZoneInfo.ConvertTimeToUtc(hourTransitionLocal, tz));
        }
        else if (fire5MinTransition)
        {
            _lastFired5Min = (fiveMinNextLocal.Hour, fiveMinNextLocal.Minute);
            _speechService.SpeakPriorityTransition(
                OverlayClockEventType.FiveMinTransition,
                GetSpokenText(
                    config.SpokenTextFiveMinTransition,
                    "Five-minute transition",
                    "Переход пяти минут"));
            priorityJumpNexts.Add(TimeZoneInfo.ConvertTimeToUtc(fiveMinNextLocal, tz));
        }

        var speak5MinLabels = new List<string>();
        var fundingCountdownNexts5Min = new List<DateTime>();
        var speak15MinLabels = new List<string>();
        var fundingCountdownNexts15Min = new List<DateTime>();

        // Pairs are spoken in base+quote order, ignoring case. Null pairs sort last and are then
        // skipped.
        foreach (var (_, pair) in clockPairs
            .OrderBy(x => PairSortKey(x.Pair), StringComparer.OrdinalIgnoreCase))
        {
            if (pair is null)
                continue;

            var funding = _fundingService.GetFunding(pair);

            if (funding is null)
                continue;

            var fundingNext = funding.NextFundingTimeUtc;
            var key = pair.ToCurrencyPairKey;
            var timeUntil = fundingNext - nowUtc;
            var totalSecondsToFunding = timeUntil.TotalSeconds;

            // 300 seconds is five minutes, so the check matches when 295 < seconds to funding ≤
            // 305.
            var countdownCutoffSeconds = 300;

            if (config.SpeakOnFiveMinBeforeFunding
                && totalSecondsToFunding <= countdownCutoffSeconds + FireWindowSeconds
                && totalSecondsToFunding > countdownCutoffSeconds - FireWindowSeconds
                && !_fundingSpoken5.Contains((key, fundingNext)))
            {
                // Recorded even when the rate filter rejects the pair, so it is not rechecked on
                // later ticks in the window.
                _fundingSpoken5.Add((key, fundingNext));

                if (ShouldPlayFundingVoice(config, funding))
                {
                    speak5MinLabels.Add($"{pair.BaseAsset} {pair.QuoteAsset}");
                    fundingCountdownNexts5Min.Add(
                        GetFundingTickCountdownEndUtc(fundingNext, nowUtc, beforeSeconds));
                }
            }

            // 900 seconds is fifteen minutes, so the window is 895 < seconds ≤ 905.
            var countdown15CutoffSeconds = 900;

            if (config.SpeakOnFifteenMinBeforeFunding
                && totalSecondsToFunding <= countdown15CutoffSeconds + FireWindowSeconds
                && totalSecondsToFunding > countdown15CutoffSeconds - FireWindowSeconds
                && !_fundingSpoken15.Contains((key, fundingNext)))
            {
                _fundingSpoken15.Add((key, fundingNext));

                if (ShouldPlayFundingVoice(config, funding))
                {
                    speak15MinLabels.Add($"{pair.BaseAsset} {pair.QuoteAsset}");
                    fundingCountdownNexts15Min.Add(
                        GetFundingTickCountdownEndUtc(fundingNext, nowUtc, beforeSeconds));
                }
            }

            // Fires once per pair and funding time, when funding passed between 30 seconds and 2
            // minutes ago.
            if (timeUntil.TotalMinutes < -0.5
                && timeUntil.TotalMinutes > -2.0
                && !_fundingHighlighted.Contains((key, fundingNext)))
            {
                _fundingHighlighted.Add((key, fundingNext));
                var pairToHighlight = pair;

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    _drawingDataService.NotifyFundingTriggered(pairToHighlight);
                });
            }
        }

        // All pairs due on this tick are joined into one message, e.g. "Five minutes to funding,
        // BTC USDT, ETH USDT".
        if (speak5MinLabels.Count > 0)
        {
            var countdownMsg = GetSpokenText(
                config.SpokenTextFiveMinBeforeFunding,
                "Five minutes to funding, {0}",
                "До фандинга пять минут, {0}");

            // A custom text without {0} is spoken without the pair names.
            _speechService.Speak(
                OverlayClockEventType.FiveMinBeforeFunding,
                string.Format(countdownMsg, string.Join(", ", speak5MinLabels)));

            // The earliest countdown end among the pairs just announced.
            priorityJumpNexts.Add(fundingCountdownNexts5Min.Min());
        }

        if (speak15MinLabels.Count > 0)
        {
            var countdownMsg = GetSpokenText(
                config.SpokenTextFifteenMinBeforeFunding,
                "Fifteen minutes to funding, {0}",
                "До фандинга пятнадцать минут, {0}");

            _speechService.Speak(
                OverlayClockEventType.FifteenMinBeforeFunding,
                string.Format(countdownMsg, string.Join(", ", speak15MinLabels)));

            priorityJumpNexts.Add(fundingCountdownNexts15Min.Min());
        }

        if (priorityJumpNexts.Count > 0)
        {
            // One countdown per tick, aimed at the earliest target collected from transitions and
            // funding warnings.
            _speechService.StartTickCountdown(priorityJumpNexts.Min());
        }

        // Pruning runs during the first 30 seconds of each local hour and drops entries whose
        // funding time is over two hours past.
        if (nowLocal.Minute == 0 && nowLocal.Second < 30)
        {
            var cutoff = nowUtc.AddHours(-2);
            _fundingSpoken5.RemoveWhere(x => x.FundingUtc < cutoff);
            _fundingSpoken15.RemoveWhere(x => x.FundingUtc < cutoff);
            _fundingHighlighted.RemoveWhere(x => x.FundingUtc < cutoff);
        }
    }

    private static string PairSortKey(CurrencyPair? pair) =>
        pair is not null ? pair.BaseAsset + pair.QuoteAsset : "\uFFFF";

    /// <summary>
    /// Trimmed custom text wins. Otherwise the Russian default is used for Russian and the English
    /// default for any other language.
    /// </summary>
    private static string GetSpokenText(string? custom, string defaultEn, string defaultRu)
    {
        if (!string.IsNullOrWhiteSpace(custom))
            return custom.Trim();

        return L.Instance.CurrentLanguage == Language.Russian
            ? defaultRu
            : defaultEn;
    }

    /// <summary>
    /// With the filter on, a rate of -0.00075 becomes 0.075%, which passes a threshold of 0.05.
    /// With the filter off, every pair passes.
    /// </summary>
    private static bool ShouldPlayFundingVoice(
        OverlayClocksConfiguration config,
        ApplicationCore.Primitives.Models.Funding.FundingData funding)
    {
        if (!config.FundingVoiceMinRateEnabled)
            return true;

        var ratePercent = Math.Abs(funding.Rate) * 100m;
        return ratePercent >= config.FundingVoiceMinRatePercent;
    }

    /// <summary>
    /// Now 12:00:00, beforeSeconds 3 and funding 12:05:00 give 12:00:03. If funding is sooner than
    /// that, the countdown ends at funding.
    /// </summary>
    private static DateTime GetFundingTickCountdownEndUtc(DateTime fundingUtc, DateTime nowUtc, int beforeSeconds)
    {
        var beforeFundingUtc = nowUtc.AddSeconds(beforeSeconds);

        return fundingUtc <= beforeFundingUtc ? fundingUtc : beforeFundingUtc;
    }
}
