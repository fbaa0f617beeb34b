/*
 * Queues clock announcements, plain text phrases and prerendered MP3 clips and plays them one at a
 * time, using Edge TTS players or NAudio `WaveOutEvent` outputs. Enqueue methods add to a priority
 * queue or a regular queue, and the first enqueue starts `ProcessSpeakQueueAsync`. That loop
 * drains priority items first and turns each item into a `PreparedPlayback`. While that item
 * plays, it already prepares the next item it peeks. `PropertyChanged` handlers on both
 * configuration sections drop queued work and cut playback when a voice changes or a Screener
 * speak option turns off. Previews and tick sounds bypass the queue, and `Shutdown` sets a flag
 * that every later entry point checks.
 */
using Edge_tts_sharp.Model;
using Edge_tts_sharp.Utils;
using Microsoft.Extensions.Logging;
using NAudio.Wave;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OverlayClocks;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.Presentation.SystemSpecific
{
    // Edge TTS for localized clock announcements, custom sound loops, and UI preview paths — deduped on a single worker thread.
    public class OverlayClockSpeechService
    {
        /// <summary>
        /// Base marker for queue entries. The two sealed subclasses are told apart by type checks,
        /// and instances are matched by reference because neither overrides `Equals`.
        /// </summary>
        private abstract class QueuedSpeakItem
        {
            protected QueuedSpeakItem() { }
        }

        /// <summary>
        /// Clock announcement entry. Its event type decides, at prepare time via `GetVoiceMode`,
        /// whether the text is spoken or a configured sound file plays instead.
        /// </summary>
        private sealed class QueuedClockEventItem : QueuedSpeakItem
        {
            public QueuedClockEventItem(OverlayClockEventType eventType, string text)
            {
                EventType = eventType;
                Text = text;
            }

            public OverlayClockEventType EventType { get; }
            public string Text { get; }
        }

        /// <summary>
        /// Screener-style entry. Only this type is removed by `ClearPlainTtsFromQueueAndPrefetch`,
        /// checked by the coalesce duplicate guard and flagged as interruptible during playback.
        /// </summary>
        private sealed class QueuedPlainTtsItem : QueuedSpeakItem
        {
            /// <summary>
            /// `EnqueuePlainTts` passes text already trimmed and a voice that is either trimmed or
            /// null.
            /// </summary>
            public QueuedPlainTtsItem(string text, string? voiceName, byte[]? mp3Bytes = null, int volume = 100)
            {
                Text = text;
                VoiceName = voiceName;
                Mp3Bytes = mp3Bytes;
                Volume = volume;
            }

            public string Text { get; }

            // Falls back to the clock TTS voice when null.
            public string? VoiceName { get; }

            // Prerendered MP3 clip — when set, playback goes through `PlayQueuedMp3BytesAsync` instead of Edge-TTS.
            public byte[]? Mp3Bytes { get; }

            // Custom-byte-clip playback volume (0–100). Ignored for Edge-TTS-rendered text.
            public int Volume { get; }
        }

        private readonly OverlayClocksConfiguration _config;
        private readonly ScreenerGenericConfiguration _screenerConfig;
        private readonly ILogger<OverlayClockSpeechService> _logger;
        /// <summary>
        /// Guards `_currentEdgePlayer`, which registration, completion and cancellation all write.
        /// </summary>
        private readonly object _edgePlayerLock = new();
        /// <summary>
        /// Guards both queues, `_speakQueueProcessing` and the prefetch fields. Methods with a
        /// `Locked` suffix expect it to be held already.
        /// </summary>
        private readonly object _speakQueueLock = new();
        /// <summary>
        /// Dequeued before `_speakQueue`. Only `SpeakPriorityTransition` feeds it.
        /// </summary>
        private readonly Queue<QueuedSpeakItem> _prioritySpeakQueue = new();
        private readonly Queue<QueuedSpeakItem> _speakQueue = new();
        /// <summary>
        /// Volatile so the timer callback, configuration handlers and the async loop can read it
        /// without taking the lock.
        /// </summary>
        private volatile bool _shutdown;
        /// <summary>
        /// True only while the loop plays a `QueuedPlainTtsItem`. `ScreenerConfig_PropertyChanged`
        /// reads it to decide whether to stop the Edge clip.
        /// </summary>
        private volatile bool _activePlaybackIsPlainTts;
        private AudioPlayer? _currentEdgePlayer;
        /// <summary>
        /// Player, reader, memory stream, handler and completion source of the active custom or MP3
        /// clip. `StopAndDisposeCurrentCustomPlayback` detaches and disposes them as one set.
        /// </summary>
        private WaveOutEvent? _currentCustomPlayer;
        private WaveStream? _currentCustomReader;
        private MemoryStream? _currentCustomMemoryStream;
        /// <summary>
        /// Kept so a forced stop can unsubscribe the handler before calling `Stop`.
        /// </summary>
        private EventHandler<StoppedEventArgs>? _activeCustomSoundHandler;
        /// <summary>
        /// Completed either by the `PlaybackStopped` handler or by a forced stop. Completing it is
        /// what lets the awaiting queue loop continue.
        /// </summary>
        private TaskCompletionSource? _activeCustomSoundTcs;
        /// <summary>
        /// Set by whichever enqueue starts the loop and cleared only when the loop finds both
        /// queues empty. This keeps at most one loop running.
        /// </summary>
        private bool _speakQueueProcessing;
        /// <summary>
        /// Preparation of the next queue item, started while the current item plays.
        /// </summary>
        private Task<PreparedPlayback?>? _prefetchTask;
        /// <summary>
        /// This flag and `_prefetchItem` record which queue instance `_prefetchTask` was started
        /// for. Matching compares against that exact instance.
        /// </summary>
        private bool _hasPrefetchItem;
        private QueuedSpeakItem? _prefetchItem;
        /// <summary>
        /// Target time of the tick countdown. The timer stops itself once `UtcNow` reaches it.
        /// </summary>
        private DateTime? _tickCountdownEventUtc;
        private Timer? _tickTimer;

        /// <summary>
        /// Keeps both configuration sections and subscribes to their change events. `Shutdown`
        /// removes both subscriptions.
        /// </summary>
        public OverlayClockSpeechService(AppConfiguration appConfiguration, ILogger<OverlayClockSpeechService> logger)
        {
            _config = appConfiguration.OverlayClocksConfiguration;
            _screenerConfig = appConfiguration.ScreenerGenericConfiguration;
            _logger = logger;
            // Picker writes to `OverlayClocksConfiguration`; re-echo when the user changes the global voice.
            _config.PropertyChanged += Config_PropertyChanged;
            // Screener speak toggles flip on `ScreenerGenericConfiguration`; the same configuration instance owns `TtsVoiceName`, so subscribe here too.
            _screenerConfig.PropertyChanged += ScreenerConfig_PropertyChanged;
        }

        // Hard gates the worker thread and refuses new queue input.
        public void Shutdown()
        {
            // The flag is set inside the queue lock, so no enqueue can pass its shutdown check and
            // then add an item after the clear. A second call returns early.
            lock (_speakQueueLock)
            {
                if (_shutdown)
                {
                    return;
                }
                // A running loop checks this flag first at its next lock and then exits.
                _shutdown = true;
                _prioritySpeakQueue.Clear();
                _speakQueue.Clear();
                // Marks the queue idle. The running loop also sees `_shutdown` and returns on its
                // own.
                _speakQueueProcessing = false;
                var prefetch = _prefetchTask;
                _prefetchTask = null;
                _hasPrefetchItem = false;
                if (prefetch is not null)
                {
                    // Not awaited. The prepared result, if any, is disposed when its task
                    // finishes.
                    ForgetPreparedTask(prefetch);
                }
            }
            _config.PropertyChanged -= Config_PropertyChanged;
            _screenerConfig.PropertyChanged -= ScreenerConfig_PropertyChanged;
            // Stops the tick timer, then cuts any Edge or custom clip still playing.
            StopTickCountdown();
            StopAllPlayback();
        }

        // Voice change invalidates queued and pre-fetched items and stops current playback, so the next `Speak` always reflects the new voice.
        private void Config_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // An event can still arrive after the flag is set but before the handler is
            // unsubscribed.
            if (_shutdown)
            {
                return;
            }
            if (e.PropertyName != nameof(OverlayClocksConfiguration.TtsVoiceName))
            {
                return;
            }
            // The queue is emptied before playback is cut. When the current clip stops, the loop
            // finds no item prepared with the old voice and goes idle.
            ClearSpeakQueueAndPrefetch();
            StopAllPlayback();
        }

        // Drops pending plain-TTS jobs when a Screener speak toggle goes false and cuts a plain-TTS clip that is currently playing.
        private void ScreenerConfig_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_shutdown)
            {
                return;
            }
            // The Screener section also carries a `TtsVoiceName`, and a change there is handled
            // exactly like a clock voice change.
            if (e.PropertyName == nameof(ScreenerGenericConfiguration.TtsVoiceName))
            {
                ClearSpeakQueueAndPrefetch();
                StopAllPlayback();
                return;
            }
            // Only a toggle that has just become false matters. Turning an option on leaves the
            // queue untouched.
            if (IsScreenerSpeakOptionNowOff(e.PropertyName))
            {
                ClearPlainTtsFromQueueAndPrefetch();
                // Only the Edge player is stopped here, and only when the active item is a plain
                // item. A clock announcement keeps playing.
                if (_activePlaybackIsPlainTts)
                {
                    CancelCurrentEdgePlayback();
                }
            }
        }

        /// <summary>
        /// True only for the three Screener speak properties, and only when the new value is false.
        /// Example: `SpeakOnRuleAlerts` set to false gives true, while any other property name
        /// gives false.
        /// </summary>
        private bool IsScreenerSpeakOptionNowOff(string? propertyName)
        {
            return propertyName switch
            {
                nameof(ScreenerGenericConfiguration.SpeakOnDensityNearby) => !_screenerConfig.SpeakOnDensityNearby,
                nameof(ScreenerGenericConfiguration.SpeakOnRuleAlerts) => !_screenerConfig.SpeakOnRuleAlerts,
                nameof(ScreenerGenericConfiguration.SpeakOnNewDensity) => !_screenerConfig.SpeakOnNewDensity,
                _ => false
            };
        }

        // Removes queued plain-TTS (Screener punctuation phrases) without affecting clock overlay announcements.
        private void ClearPlainTtsFromQueueAndPrefetch()
        {
            lock (_speakQueueLock)
            {
                // `Queue<T>` cannot remove by predicate, so each queue is drained into a temporary
                // queue and refilled. Clock items keep their relative order.
                if (_prioritySpeakQueue.Count > 0 || _speakQueue.Count > 0)
                {
                    var keptPriority = new Queue<QueuedSpeakItem>();
                    while (_prioritySpeakQueue.Count > 0)
                    {
                        var item = _prioritySpeakQueue.Dequeue();
                        if (item is not QueuedPlainTtsItem)
                        {
                            keptPriority.Enqueue(item);
                        }
                    }
                    while (keptPriority.Count > 0)
                    {
                        _prioritySpeakQueue.Enqueue(keptPriority.Dequeue());
                    }

                    var kept = new Queue<QueuedSpeakItem>();
                    while (_speakQueue.Count > 0)
                    {
                        var item = _speakQueue.Dequeue();
                        if (item is not QueuedPlainTtsItem)
                        {
                            kept.Enqueue(item);
                        }
                    }
                    while (kept.Count > 0)
                    {
                        _speakQueue.Enqueue(kept.Dequeue());
                    }
                }

                // The prefetch is dropped only when it was built for a plain item. A prefetched
                // clock item stays valid.
                if (_hasPrefetchItem && _prefetchItem is QueuedPlainTtsItem)
                {
                    var prefetch = _prefetchTask;
                    _prefetchTask = null;
                    _hasPrefetchItem = false;
                    _prefetchItem = null;
                    if (prefetch is not null)
                    {
                        ForgetPreparedTask(prefetch);
                    }
                }
            }
        }

        // Drops every queued TTS/custom-sound job and discards the prepared pre-fetch. Called on voice change and before previews.
        private void ClearSpeakQueueAndPrefetch()
        {
            // Unlike `ClearPlainTtsFromQueueAndPrefetch`, this also drops clock announcements in
            // both queues.
            lock (_speakQueueLock)
            {
                _prioritySpeakQueue.Clear();
                _speakQueue.Clear();
                var prefetch = _prefetchTask;
                _prefetchTask = null;
                _hasPrefetchItem = false;
                if (prefetch is not null)
                {
                    ForgetPreparedTask(prefetch);
                }
            }
        }

        /// <summary>
        /// Awaits a preparation nobody will play, only to dispose its result so a synthesized Edge
        /// player is released. Any exception from the preparation is swallowed. Callers start it
        /// without awaiting.
        /// </summary>
        private static async Task ForgetPreparedTask(Task<PreparedPlayback?> task)
        {
            try
            {
                var prepared = await task.ConfigureAwait(false);
                prepared?.Dispose();
            }
            catch
            {
                // Task was cancelled via shutdown or was still in flight; ignore.
            }
        }

        /// <summary>
        /// Stops the Edge player first, then the custom clip. Either may already be idle.
        /// </summary>
        private void StopAllPlayback()
        {
            CancelCurrentEdgePlayback();
            StopAndDisposeCurrentCustomPlayback();
        }

        private void CancelCurrentEdgePlayback()
        {
            lock (_edgePlayerLock)
            {
                // `Stop` may throw if the player already finished. The reference is cleared either
                // way.
                try { _currentEdgePlayer?.Stop(); } catch { }
                _currentEdgePlayer = null;
            }
        }

        /// <summary>
        /// Regular-queue clock announcement. Whether it is spoken or played as a sound file is
        /// decided later, in `PreparePlaybackAsync`.
        /// </summary>
        public void Speak(OverlayClockEventType eventType, string textForTts)
        {
            EnqueueAndMaybeStart(new QueuedClockEventItem(eventType, textForTts));
        }

        // Priority enqueue for the three transition clock events (`HourTransition`,
        // `FiveMinTransition`, `FourHourTransition`) — jumps ahead of the regular queue and
        // discards a prefetch built against the previous head.
        public void SpeakPriorityTransition(OverlayClockEventType eventType, string textForTts)
        {
            // Any other event type is rejected, so the priority queue only ever holds transition
            // announcements.
            if (eventType is not (OverlayClockEventType.HourTransition
                               or OverlayClockEventType.FiveMinTransition
                               or OverlayClockEventType.FourHourTransition))
            {
                throw new ArgumentOutOfRangeException(nameof(eventType));
            }
            EnqueuePriorityAndMaybeStart(new QueuedClockEventItem(eventType, textForTts));
        }

        // `voiceName` null = clock `TtsVoiceName`. `mp3Bytes` non-null = prerendered clip. `volume` 0–100 for custom clips only.
        public void EnqueuePlainTts(string text, string? plainTtsVoiceName = null, byte[]? mp3Bytes = null, int volume = 100, bool coalesce = false)
        {
            // Blank text is dropped silently, even when `mp3Bytes` is supplied.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // A blank voice becomes null, so "" and "  " coalesce with null and fall back to the
            // clock voice at prepare time.
            var trimmedVoice = string.IsNullOrWhiteSpace(plainTtsVoiceName) ? null : plainTtsVoiceName.Trim();
            var trimmedText = text.Trim();
            var queued = new QueuedPlainTtsItem(trimmedText, trimmedVoice, mp3Bytes, volume);
            // The decision to start the loop is made inside the lock, but the loop is started
            // after the lock is released.
            var shouldStartProcessor = false;
            lock (_speakQueueLock)
            {
                if (_shutdown)
                {
                    return;
                }
                // Collapse per-symbol bursts into one announcement.
                if (coalesce && IsSamePlainTtsAlreadyQueuedLocked(trimmedText, trimmedVoice))
                {
                    return;
                }
                // Plain items always join the regular queue, behind any pending priority
                // transitions.
                _speakQueue.Enqueue(queued);
                if (!_speakQueueProcessing)
                {
                    _speakQueueProcessing = true;
                    shouldStartProcessor = true;
                }
            }
            if (shouldStartProcessor)
            {
                // The returned task is discarded. The caller does not wait for playback, and the
                // loop runs until both queues are empty.
                _ = ProcessSpeakQueueAsync();
            }
        }

        // Plain-TTS twin of the queue's duplicate guard; prefetched items count as in-flight.
        private bool IsSamePlainTtsAlreadyQueuedLocked(string text, string? voice)
        {
            // Match on trimmed text and voice using ordinal, case-sensitive `==`. Bytes and volume
            // are not compared. Example: with ("BTC", null) queued, `EnqueuePlainTts("BTC ", "",
            // coalesce: true)` normalises to ("BTC", null) and is dropped.
            foreach (var item in _prioritySpeakQueue)
            {
                if (item is QueuedPlainTtsItem queuedInPriority && queuedInPriority.Text == text && queuedInPriority.VoiceName == voice)
                {
                    return true;
                }
            }
            foreach (var item in _speakQueue)
            {
                if (item is QueuedPlainTtsItem queuedPlain && queuedPlain.Text == text && queuedPlain.VoiceName == voice)
                {
                    return true;
                }
            }
            if (_hasPrefetchItem && _prefetchItem is QueuedPlainTtsItem prefetchedPlain
                && prefetchedPlain.Text == text && prefetchedPlain.VoiceName == voice)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same lock, shutdown check and processing-flag claim as `EnqueuePlainTts`, without
        /// duplicate detection.
        /// </summary>
        private void EnqueueAndMaybeStart(QueuedSpeakItem item)
        {
            var shouldStartProcessor = false;
            lock (_speakQueueLock)
            {
                if (_shutdown)
                {
                    return;
                }
                _speakQueue.Enqueue(item);
                if (!_speakQueueProcessing)
                {
                    _speakQueueProcessing = true;
                    shouldStartProcessor = true;
                }
            }
            if (shouldStartProcessor)
            {
                _ = ProcessSpeakQueueAsync();
            }
        }

        private void EnqueuePriorityAndMaybeStart(QueuedSpeakItem item)
        {
            var shouldStartProcessor = false;
            lock (_speakQueueLock)
            {
                if (_shutdown)
                {
                    return;
                }
                _prioritySpeakQueue.Enqueue(item);
                // Checked after the enqueue. If the priority queue was empty, the new item becomes
                // the head and a prefetch built for a regular item no longer matches.
                InvalidatePrefetchIfNextPeekMismatch();
                if (!_speakQueueProcessing)
                {
                    _speakQueueProcessing = true;
                    shouldStartProcessor = true;
                }
            }
            if (shouldStartProcessor)
            {
                _ = ProcessSpeakQueueAsync();
            }
        }

        // Caller holds `_speakQueueLock`.
        private QueuedSpeakItem? PeekNextLocked()
        {
            // Mirrors the dequeue order of the loop, so the prefetch targets the item that will be
            // dequeued next unless a priority item arrives first.
            if (_prioritySpeakQueue.Count > 0)
            {
                return _prioritySpeakQueue.Peek();
            }
            if (_speakQueue.Count > 0)
            {
                return _speakQueue.Peek();
            }
            return null;
        }

        // Adding a priority clock item can change the peek, which invalidates the prior pre-fetch. Caller holds `_speakQueueLock`.
        private void InvalidatePrefetchIfNextPeekMismatch()
        {
            // Nothing to compare when no prefetch is pending.
            if (_prefetchTask is null || !_hasPrefetchItem || _prefetchItem is null)
            {
                return;
            }
            var nextPeek = PeekNextLocked();
            // `Equals` resolves to reference equality here. Example: a prefetch was built for
            // regular item A, then priority item T arrives. Peek now returns T, so A's preparation
            // is forgotten and A is prepared again when dequeued.
            if (!Equals(nextPeek, _prefetchItem))
            {
                var prefetch = _prefetchTask;
                _prefetchTask = null;
                _hasPrefetchItem = false;
                _prefetchItem = null;
                if (prefetch is not null)
                {
                    ForgetPreparedTask(prefetch);
                }
            }
        }

        // Pre-fetch overlaps synth of the next item with current playback while still serializing `Play()` calls. Cancels in-flight prefetch on shutdown, voice change, or when the head-of-line we just dequeued doesn't match what was prepared ahead.
        private async Task ProcessSpeakQueueAsync()
        {
            // Each pass dequeues an item and claims a matching prefetch under the lock. It then
            // prepares outside the lock, starts the next prefetch under the lock, and finally
            // plays and disposes.
            while (true)
            {
                Task<PreparedPlayback?>? preparedForThisSlot;
                QueuedSpeakItem? itemToSpeak;
                lock (_speakQueueLock)
                {
                    // This is the only exit. The processing flag is cleared in the same lock as
                    // the emptiness check, so any later enqueue starts a fresh loop.
                    if (_shutdown || (_prioritySpeakQueue.Count == 0 && _speakQueue.Count == 0))
                    {
                        _speakQueueProcessing = false;
                        if (_prefetchTask is not null)
                        {
                            var pending = _prefetchTask;
                            _prefetchTask = null;
                            _hasPrefetchItem = false;
                            // Discard unawaited pre-fetched playbacks when loop exits idle.
                            ForgetPreparedTask(pending);
                        }
                        return;
                    }

                    // Priority transitions always go before regular items.
                    itemToSpeak = _prioritySpeakQueue.Count > 0
                        ? _prioritySpeakQueue.Dequeue()
                        : _speakQueue.Dequeue();
                    preparedForThisSlot = null;
                    if (_prefetchTask is not null)
                    {
                        // The prefetched item is the peeked queue instance, so reference equality pairs it with the item just dequeued. Stale prefetches are discarded.
                        if (_hasPrefetchItem && _prefetchItem is not null && _prefetchItem.Equals(itemToSpeak))
                        {
                            // The prepared task now belongs to this slot. Clearing the field keeps
                            // it from also being forgotten by another path.
                            preparedForThisSlot = _prefetchTask;
                            _prefetchTask = null;
                            _hasPrefetchItem = false;
                        }
                        else
                        {
                            var pending = _prefetchTask;
                            _prefetchTask = null;
                            _hasPrefetchItem = false;
                            ForgetPreparedTask(pending);
                        }
                    }
                }

                PreparedPlayback? prepared;
                try
                {
                    // The `??` retry runs only when the prefetched task yields null. An exception
                    // from either await lands in the catch below, and that item is skipped.
                    prepared = preparedForThisSlot is not null
                        ? await preparedForThisSlot.ConfigureAwait(false) ?? await PreparePlaybackAsync(itemToSpeak).ConfigureAwait(false)
                        : await PreparePlaybackAsync(itemToSpeak).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "TTS queue prepare failed");
                    prepared = null;
                }

                // The next prefetch starts after the current item is ready but before it plays.
                // Only one preparation runs ahead at a time, keyed to the exact instance the next
                // dequeue will compare.
                lock (_speakQueueLock)
                {
                    if (!_shutdown)
                    {
                        var nextPeek = PeekNextLocked();
                        if (nextPeek is not null)
                        {
                            // Start synth for the next slot while the current item plays so back‑to‑back lines don't stall on synthesis.
                            _prefetchItem = nextPeek;
                            _hasPrefetchItem = true;
                            _prefetchTask = PreparePlaybackAsync(nextPeek);
                        }
                    }
                }

                // Only plain items can be cut by the Screener toggles. Clock announcements play to
                // the end.
                var interruptsCurrentClip = itemToSpeak is QueuedPlainTtsItem;
                try
                {
                    // Tracked so `ScreenerConfig_PropertyChanged` can interrupt the active bubble when the user toggles Screener "speak" off mid-clip.
                    _activePlaybackIsPlainTts = interruptsCurrentClip;
                    // A null preparation, or shutdown during preparation, skips playback but still
                    // runs the finally.
                    if (prepared is not null && !_shutdown)
                    {
                        // Awaits until the clip ends or is stopped, so two queue items never play
                        // at once.
                        await prepared.PlayAsync(this).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Queued playback failed");
                }
                finally
                {
                    _activePlaybackIsPlainTts = false;
                    // Disposing a `PreparedTtsPlayback` stops and releases its Edge player. The
                    // file and byte variants keep the base no-op `Dispose`.
                    prepared?.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns a queue entry into a ready-to-play object. Clock events not in Tts mode become a
        /// sound-file playback resolved later. Clock events in Tts mode, and plain items without
        /// bytes, are synthesized now with Edge TTS. Plain items with bytes simply wrap the bytes.
        /// </summary>
        private async Task<PreparedPlayback?> PreparePlaybackAsync(QueuedSpeakItem item)
        {
            if (item is QueuedClockEventItem clockEvent)
            {
                var eventType = clockEvent.EventType;
                if (GetVoiceMode(eventType) != OverlayClockVoiceMode.Tts)
                {
                    // No file is opened here. Path and volume are read from configuration at play
                    // time, so edits made between queueing and playing take effect.
                    return new PreparedCustomPlayback(this, eventType);
                }
                // Clock announcements pass no preferred voice, so the clock `TtsVoiceName`
                // applies. A null player yields a playback that plays nothing.
                var player = await EdgeTtsSpeechHelper.CreatePlayerAsync(clockEvent.Text, null, _config.TtsVoiceName, _logger).ConfigureAwait(false);
                return new PreparedTtsPlayback(player);
            }

            if (item is QueuedPlainTtsItem plain)
            {
                // Prerendered bytes feed `PlayQueuedMp3BytesAsync` straight; Edge TTS is the fallback when bytes are missing.
                if (plain.Mp3Bytes is { Length: > 0 })
                {
                    return new PreparedBytesPlayback(plain.Mp3Bytes, plain.Volume);
                }
                var player = await EdgeTtsSpeechHelper.CreatePlayerAsync(plain.Text, plain.VoiceName, _config.TtsVoiceName, _logger).ConfigureAwait(false);
                return new PreparedTtsPlayback(player);
            }

            // Reached only by a `QueuedSpeakItem` subtype without a branch here. The loop catches
            // the exception, logs it and skips the item.
            throw new InvalidOperationException("Unknown queued speak item: " + item.GetType().Name);
        }

        /// <summary>
        /// `PlayAsync` completes when playback ends or is cut. The loop and `ForgetPreparedTask`
        /// call `Dispose` after use or when discarding.
        /// </summary>
        private abstract class PreparedPlayback : IDisposable
        {
            public abstract Task PlayAsync(OverlayClockSpeechService host);
            public virtual void Dispose() { }
        }

        private sealed class PreparedTtsPlayback : PreparedPlayback
        {
            private readonly AudioPlayer? _player;

            public PreparedTtsPlayback(AudioPlayer? player)
            {
                _player = player;
            }

            public override Task PlayAsync(OverlayClockSpeechService host) => host.PlayEdgePlayerAsync(_player);

            /// <summary>
            /// Also runs when a prefetched item is discarded unplayed, which releases the
            /// synthesized player.
            /// </summary>
            public override void Dispose() => TryReleaseEdgeTtsPlayer(_player);
        }

        /// <summary>
        /// Holds only the event type. The sound file and volume are looked up when it plays.
        /// </summary>
        private sealed class PreparedCustomPlayback : PreparedPlayback
        {
            private readonly OverlayClockSpeechService _host;
            private readonly OverlayClockEventType _eventType;

            public PreparedCustomPlayback(OverlayClockSpeechService host, OverlayClockEventType eventType)
            {
                _host = host;
                _eventType = eventType;
            }

            public override Task PlayAsync(OverlayClockSpeechService host) => _host.PlayQueuedCustomSoundAsync(_eventType);
        }

        /// <summary>
        /// Keeps a reference to the caller's array. Volume is applied later on the output device.
        /// </summary>
        private sealed class PreparedBytesPlayback : PreparedPlayback
        {
            private readonly byte[] _mp3;
            private readonly int _volume;

            public PreparedBytesPlayback(byte[] mp3, int volume)
            {
                _mp3 = mp3;
                _volume = volume;
            }

            public override Task PlayAsync(OverlayClockSpeechService host) => host.PlayQueuedMp3BytesAsync(_mp3, _volume);
        }

        /// <summary>
        /// `Stop`, then `Dispose` if the player type supports it, each in its own empty catch so
        /// release never throws.
        /// </summary>
        private static void TryReleaseEdgeTtsPlayer(AudioPlayer? player)
        {
            if (player is null)
            {
                return;
            }
            try { player.Stop(); } catch { }
            if (player is IDisposable disposable)
            {
                try { disposable.Dispose(); } catch { }
            }
        }

        // Registers `_currentEdgePlayer` before `PlayAsync` so `StopAllPlayback` can cancel a still-running Edge clip.
        private async Task PlayEdgePlayerAsync(AudioPlayer? player)
        {
            if (player is null)
            {
                return;
            }
            // Hard-cut the previous playback first so back-to-back queue items don't stack two players.
            StopAllPlayback();
            // Registration comes after `StopAllPlayback`, so the stop that clears the previous
            // clip cannot target this player.
            lock (_edgePlayerLock)
            {
                _currentEdgePlayer = player;
            }
            try
            {
                await player.PlayAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the queue moves on to the next item.
                _logger.LogWarning(ex, "Edge TTS PlayAsync failed");
            }
            finally
            {
                lock (_edgePlayerLock)
                {
                    // Cancellation may already have cleared the field, or a preview may have
                    // registered a newer player. Only this player's own entry is removed.
                    if (ReferenceEquals(_currentEdgePlayer, player))
                    {
                        _currentEdgePlayer = null;
                    }
                }
            }
        }

        // Same pattern as TTS — registers the player in `_currentCustomPlayer` before the awaitable WAV completes, so `StopAllPlayback` can interrupt it.
        private Task PlayQueuedCustomSoundAsync(OverlayClockEventType eventType)
        {
            // Cuts both an Edge clip and the previous custom clip before opening the file.
            StopAllPlayback();
            var (path, volume) = GetCustomSound(eventType);
            return PlayCustomSoundFileAsync(path, volume);
        }

        /// <summary>
        /// Only the five listed event types have configurable modes. Any other type is always
        /// spoken.
        /// </summary>
        private OverlayClockVoiceMode GetVoiceMode(OverlayClockEventType eventType)
        {
            return eventType switch
            {
                //Transition events
                OverlayClockEventType.HourTransition => _config.VoiceModeHourTransition,
                OverlayClockEventType.FiveMinTransition => _config.VoiceModeFiveMinTransition,
                OverlayClockEventType.FourHourTransition => _config.VoiceModeFourHourTransition,

                //Funding events
                OverlayClockEventType.FiveMinBeforeFunding => _config.VoiceModeFiveMinBeforeFunding,
                OverlayClockEventType.FifteenMinBeforeFunding => _config.VoiceModeFifteenMinBeforeFunding,
                _ => OverlayClockVoiceMode.Tts,
            };
        }

        /// <summary>
        /// Unlisted events get an empty path, which `PlayCustomSoundFileAsync` treats as missing
        /// and completes at once. The 80 volume is then never used.
        /// </summary>
        private (string Path, int Volume) GetCustomSound(OverlayClockEventType eventType)
        {
            return eventType switch
            {
                OverlayClockEventType.HourTransition => (_config.SoundFilePathHourTransition, _config.SoundVolumeHourTransition),
                OverlayClockEventType.FiveMinTransition => (_config.SoundFilePathFiveMinTransition, _config.SoundVolumeFiveMinTransition),
                OverlayClockEventType.FourHourTransition => (_config.SoundFilePathFourHourTransition, _config.SoundVolumeFourHourTransition),
                OverlayClockEventType.FiveMinBeforeFunding => (_config.SoundFilePathFiveMinBeforeFunding, _config.SoundVolumeFiveMinBeforeFunding),
                OverlayClockEventType.FifteenMinBeforeFunding => (_config.SoundFilePathFifteenMinBeforeFunding, _config.SoundVolumeFifteenMinBeforeFunding),
                _ => (string.Empty, 80),
            };
        }

        // Preview of the clock TTS voice.
        public void PlayTtsExample(string text)
        {
            // Passes no preferred voice, so the clock voice is heard. The task is discarded and
            // the caller returns immediately.
            if (_shutdown || string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            _ = PlaySingleTtsAsync(text, null);
        }

        public void PlayPlainTtsPreview(string text, string? preferredVoiceName)
        {
            if (_shutdown || string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // Uses the same blank-to-null rule as `EnqueuePlainTts`, so an empty picker value
            // previews the clock voice.
            var trimmedVoice = string.IsNullOrWhiteSpace(preferredVoiceName) ? null : preferredVoiceName.Trim();
            _ = PlaySingleTtsAsync(text, trimmedVoice);
        }

        // Speaks through `preferredVoiceName` when given, otherwise the clock `TtsVoiceName`.
        private async Task PlaySingleTtsAsync(string text, string? preferredVoiceName)
        {
            if (_shutdown)
            {
                return;
            }
            // Preview must not leave a queued Screener phrase (etc.) starting right after these lines: clear backlog + discard pending prefetch.
            ClearSpeakQueueAndPrefetch();
            // Preview interrupts any in-flight queue playback; an explicit "speak this now" request uses the speaker.
            StopAllPlayback();
            // Shutdown may happen during synthesis. In that case the player is released without
            // playing.
            var player = await EdgeTtsSpeechHelper.CreatePlayerAsync(text, preferredVoiceName, _config.TtsVoiceName, _logger).ConfigureAwait(false);
            if (player is null || _shutdown)
            {
                TryReleaseEdgeTtsPlayer(player);
                return;
            }
            try
            {
                await PlayEdgePlayerAsync(player).ConfigureAwait(false);
            }
            finally
            {
                // `PlayEdgePlayerAsync` does not release the player itself, so it is released here
                // once playback ends or is cut.
                TryReleaseEdgeTtsPlayer(player);
            }
        }

        /// <summary>
        /// Static pass-through to the helper, so it is usable without an instance.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<eVoice> GetFilteredVoices() => EdgeTtsSpeechHelper.GetFilteredVoices();

        public void PlayPreview(OverlayClockEventType eventType)
        {
            if (_shutdown)
            {
                return;
            }
            // Same rationale as `PlaySingleTtsAsync` (custom sound preview).
            ClearSpeakQueueAndPrefetch();
            StopAllPlayback();
            // Plays the configured sound for the event even when that event's voice mode is Tts.
            var (path, volume) = GetCustomSound(eventType);
            _ = PlayCustomSoundFileAsync(path, volume);

        }

        public void PlayTickSound()
        {
            if (_shutdown)
            {
                return;
            }
            // The configured tick file is used only if it exists on disk. Otherwise a bundled
            // `Sounds/clock_tick.wav` beside the executable is used, and if neither exists nothing
            // plays.
            var path = !string.IsNullOrWhiteSpace(_config.TickSoundFilePath) && File.Exists(_config.TickSoundFilePath)
                ? _config.TickSoundFilePath
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds", "clock_tick.wav");
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                // Each tick gets its own reader and output, outside the tracked custom-playback
                // fields, so `StopAllPlayback` does not cut ticks and ticks can overlap. Example:
                // `TickSoundVolume` 50 gives 0.5, and 150 is clamped to 1.
                var reader = new AudioFileReader(path);
                reader.Volume = Math.Clamp(_config.TickSoundVolume / 100f, 0f, 1f);
                var player = new WaveOutEvent();
                player.Init(reader);
                // The tick's player and reader are disposed when that tick finishes playing.
                player.PlaybackStopped += (_, _) =>
                {
                    try { player.Dispose(); reader.Dispose(); } catch { }
                };
                player.Play();
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Overlay clock tick sound failed");
            }
        }

        public void PlayTickPreview() => PlayTickSound();

        /// <summary>
        /// Replaces any running countdown. With `TickEverySecondUntilEvent` off, it only stops the
        /// old one. Example: an event 5.5 s away ticks at about 1, 2, 3, 4 and 5 s, and the
        /// callback at 6 s sees the time has passed and stops the timer.
        /// </summary>
        public void StartTickCountdown(DateTime eventTimeUtc)
        {
            StopTickCountdown();
            if (!_config.TickEverySecondUntilEvent)
            {
                return;
            }
            _tickCountdownEventUtc = eventTimeUtc;
            _tickTimer = new Timer(_ =>
            {
                if (_shutdown)
                {
                    return;
                }
                if (_tickCountdownEventUtc is null)
                {
                    return;
                }
                // Compared with `UtcNow`, so callers are expected to pass UTC. `DateTime.Kind` is
                // not checked.
                if (DateTime.UtcNow >= _tickCountdownEventUtc.Value)
                {
                    StopTickCountdown();
                    return;
                }
                try
                {
                    PlayTickSound();
                }
                catch
                {
                    // Overlay event-driven loop will keep running; only the tick interval suffers.
                }
            }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Can be called from the timer's own callback. Repeated calls do nothing more, because
        /// both fields end up null and `Dispose` is guarded.
        /// </summary>
        public void StopTickCountdown()
        {
            _tickCountdownEventUtc = null;
            try { _tickTimer?.Dispose(); } catch { }
            _tickTimer = null;
        }

        // Returns the task only when audio playback actually completes (or immediately if the file is missing).
        private Task PlayCustomSoundFileAsync(string path, int volume)
        {
            // A blank or missing path completes at once, so a custom-mode event without a file is
            // effectively skipped by the queue.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return Task.CompletedTask;
            }
            // Evict prior sound + reader before re-triggering; preview panel plays repeatedly.
            StopAndDisposeCurrentCustomPlayback();
            // Continuations run asynchronously, so completing this from NAudio's `PlaybackStopped`
            // callback does not run the queue loop inline on that thread.
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _activeCustomSoundTcs = tcs;
            try
            {
                var reader = new AudioFileReader(path);
                reader.Volume = Math.Clamp(volume / 100f, 0f, 1f);
                var player = new WaveOutEvent();
                player.Init(reader);
                // Declared before it is assigned so the lambda can unsubscribe itself.
                EventHandler<StoppedEventArgs>? handler = null;
                handler = (_, e) =>
                {
                    try { player.PlaybackStopped -= handler; } catch { }
                    // Shared fields are cleared only if they still belong to this clip, because a
                    // newer clip may already have replaced them.
                    if (ReferenceEquals(_activeCustomSoundTcs, tcs))
                    {
                        _activeCustomSoundTcs = null;
                        _activeCustomSoundHandler = null;
                    }
                    try { player.Dispose(); reader.Dispose(); } catch { }
                    if (ReferenceEquals(_currentCustomPlayer, player))
                    {
                        _currentCustomPlayer = null;
                        _currentCustomReader = null;
                    }
                    // A playback error faults the task. The queue loop logs it at debug level and
                    // continues.
                    if (e.Exception is not null)
                    {
                        tcs.TrySetException(e.Exception);
                    }
                    else
                    {
                        tcs.TrySetResult();
                    }
                };
                // Fields are set before `Play`, so a stop issued right after can find and cut this
                // clip.
                _activeCustomSoundHandler = handler;
                player.PlaybackStopped += handler;
                _currentCustomReader = reader;
                _currentCustomPlayer = player;
                player.Play();
            }
            catch (Exception ex)
            {
                if (ReferenceEquals(_activeCustomSoundTcs, tcs))
                {
                    _activeCustomSoundTcs = null;
                    _activeCustomSoundHandler = null;
                }
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }

        // Tears down current `WaveOutEvent` before kicking off another custom clip. Required before preview retriggers; completes the awaited background task too.
        // Also disposes `_currentCustomMemoryStream` backing a prerendered MP3 clip.
        private void StopAndDisposeCurrentCustomPlayback()
        {
            // Every field is snapshotted and nulled before anything is stopped. The handler is
            // unsubscribed before `Stop`, so it cannot run against the fields a new clip will set.
            var prevTcs = _activeCustomSoundTcs;
            var prevHandler = _activeCustomSoundHandler;
            var prevPlayer = _currentCustomPlayer;
            var prevReader = _currentCustomReader;
            var prevStream = _currentCustomMemoryStream;
            _activeCustomSoundTcs = null;
            _activeCustomSoundHandler = null;
            _currentCustomPlayer = null;
            _currentCustomReader = null;
            _currentCustomMemoryStream = null;
            if (prevHandler is not null && prevPlayer is not null)
            {
                try { prevPlayer.PlaybackStopped -= prevHandler; } catch { }
            }
            // The awaited task completes normally, not faulted or cancelled, so an interrupted
            // clip looks finished to the loop.
            prevTcs?.TrySetResult();
            if (prevPlayer is not null)
            {
                try { prevPlayer.Stop(); prevPlayer.Dispose(); } catch { }
            }
            if (prevReader is not null)
            {
                try { prevReader.Dispose(); } catch { }
            }
            if (prevStream is not null)
            {
                try { prevStream.Dispose(); } catch { }
            }
        }

        // Prerendered clips enter via `EnqueuePlainTts(mp3Bytes:)` and play as an `Mp3FileReader` over a `MemoryStream` + `WaveOutEvent`, mirroring `PlayCustomSoundFileAsync` but honoring the existing `_currentCustomPlayer` teardown.
        private Task PlayQueuedMp3BytesAsync(byte[] mp3, int volume)
        {
            // Only reachable with an empty array through a direct call, since
            // `PreparePlaybackAsync` passes only non-empty bytes.
            if (mp3.Length == 0)
            {
                return Task.CompletedTask;
            }
            // `StopAllPlayback` rather than a custom-only stop, so a running Edge clip is cut too.
            StopAllPlayback();
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _activeCustomSoundTcs = tcs;
            MemoryStream? ms = null;
            Mp3FileReader? reader = null;
            WaveOutEvent? player = null;
            try
            {
                // The read-only stream wraps the array without copying it, and `Mp3FileReader`
                // reads frames from it.
                ms = new MemoryStream(mp3, writable: false);
                reader = new Mp3FileReader(ms);
                player = new WaveOutEvent();
                player.Init(reader);
                // Volume is set on the output device here, while file clips set it on
                // `AudioFileReader`. The scale is the same 0–1 range, for example 40 becomes 0.4.
                player.Volume = Math.Clamp(volume / 100f, 0f, 1f);
                EventHandler<StoppedEventArgs>? handler = null;
                // Non-nullable copies of the nullable locals, for the handler to capture.
                var msRef = ms;
                var readerRef = reader;
                var playerRef = player;
                handler = (_, e) =>
                {
                    try { playerRef.PlaybackStopped -= handler; } catch { }
                    if (ReferenceEquals(_activeCustomSoundTcs, tcs))
                    {
                        _activeCustomSoundTcs = null;
                        _activeCustomSoundHandler = null;
                    }
                    try { playerRef.Dispose(); } catch { }
                    try { readerRef.Dispose(); } catch { }
                    try { msRef.Dispose(); } catch { }
                    if (ReferenceEquals(_currentCustomPlayer, playerRef))
                    {
                        _currentCustomPlayer = null;
                        _currentCustomReader = null;
                        _currentCustomMemoryStream = null;
                    }
                    if (e.Exception is not null)
                    {
                        tcs.TrySetException(e.Exception);
                    }
                    else
                    {
                        tcs.TrySetResult();
                    }
                };
                _activeCustomSoundHandler = handler;
                player.PlaybackStopped += handler;
                _currentCustomReader = reader;
                // The memory stream is tracked too, so a forced stop disposes it together with the
                // reader and player.
                _currentCustomMemoryStream = ms;
                _currentCustomPlayer = player;
                player.Play();
            }
            catch (Exception ex)
            {
                if (ReferenceEquals(_activeCustomSoundTcs, tcs))
                {
                    _activeCustomSoundTcs = null;
                    _activeCustomSoundHandler = null;
                }
                // Whatever was created before the failure is disposed, then the returned task is
                // faulted.
                try { player?.Dispose(); } catch { }
                try { reader?.Dispose(); } catch { }
                try { ms?.Dispose(); } catch { }
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }
    }
}
