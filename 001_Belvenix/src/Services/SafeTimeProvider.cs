/*
 * Keeps a clock that follows server time. A server timestamp is stored as an anchor together with
 * the Stopwatch reading taken at that moment, and the current time is the anchor plus the
 * Stopwatch time elapsed since. StartSyncWithServer starts a background loop only when no anchor
 * exists and no loop is running. That loop calls TryFetchServerTimeAsync until an anchor is set,
 * and UtcNowString returns an empty string until then. The anchor fields and the running flag are
 * read and written under _syncLock.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belvenix.Singleton;

namespace Belvenix.Services
{
    public static class SafeTimeProvider
    {
        private static readonly object _syncLock = new object();
        
        // Anchor points
        private static DateTime? _anchorUtc = null;
        /// <summary>
        /// Raw Stopwatch.GetTimestamp units, measured against Stopwatch.Frequency rather than
        /// DateTime ticks.
        /// </summary>
        private static long _anchorStopwatchTicks = 0;
        
        /// <summary>
        /// True while a background loop exists, so overlapping StartSyncWithServer calls do not
        /// start a second loop.
        /// </summary>
        private static bool _isSyncRunning = false;

        /// <summary>
        /// Indicates whether the time has been successfully synchronized with the server.
        /// </summary>
        public static bool IsSynchronized
        {
            get
            {
                lock (_syncLock)
                {
                    return _anchorUtc.HasValue;
                }
            }
        }

        /// <summary>
        /// Gets the current time in UTC, immune to system clock manipulation.
        /// </summary>
        public static string UtcNowString
        {
            get
            {
                lock (_syncLock)
                {
                    if (_anchorUtc.HasValue)
                    {
                        // Use stopwatch to calculate the precise elapsed time since the server sync
                        long currentStopwatchTicks = Stopwatch.GetTimestamp();
                        // The Stopwatch counter keeps advancing regardless of changes to the
                        // system clock, so user clock changes do not shift the result.
                        long elapsedTicks = currentStopwatchTicks - _anchorStopwatchTicks;

                        // Convert stopwatch ticks properly to seconds using its exact frequency
                        double elapsedSeconds = (double)elapsedTicks / Stopwatch.Frequency;

                        // Add the elapsed duration to the server's anchor UTC time
                        var preciseUtcTime = _anchorUtc.Value.AddSeconds(elapsedSeconds);
                        
                        // Whole seconds with no zone suffix; the fractional part is dropped by the
                        // format.
                        return preciseUtcTime.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    return "";
                }
            }
        }

        /// <summary>
        /// Sets the initial synchronization anchor point.
        /// </summary>
        public static void SetAnchorTime(DateTime serverUtc)
        {
            lock (_syncLock)
            {
                // A Local or Unspecified value is converted, with Unspecified treated as local
                // time by ToUniversalTime, so the stored anchor is UTC.
                _anchorUtc = serverUtc.Kind == DateTimeKind.Utc ? serverUtc : serverUtc.ToUniversalTime();
                _anchorStopwatchTicks = Stopwatch.GetTimestamp();
            }
        }

        /// <summary>
        /// Starts a background asynchronous process to fetch server time continuously until successful.
        /// </summary>
        public static void StartSyncWithServer(int retryIntervalSeconds = 30)
        {
            lock (_syncLock)
            {
                // Does nothing once an anchor exists or while another loop runs; the check and the
                // flag set happen under one lock.
                if (_anchorUtc.HasValue || _isSyncRunning)
                {
                    return;
                }
                _isSyncRunning = true;
            }

            // Fire-and-forget task. TryFetchServerTimeAsync catches its own exceptions, so the
            // loop keeps retrying rather than failing.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Re-checks IsSynchronized on each pass, so an anchor set elsewhere through
                    // SetAnchorTime also ends the loop.
                    while (!IsSynchronized)
                    {
                        bool success = await TryFetchServerTimeAsync();
                        if (success)
                        {
                            break;
                        }
                        
                        await Task.Delay(TimeSpan.FromSeconds(retryIntervalSeconds));
                    }
                }
                finally
                {
                    // Clearing the flag in finally lets a later StartSyncWithServer run again even
                    // if the loop ends abnormally.
                    lock (_syncLock)
                    {
                        _isSyncRunning = false;
                    }
                }
            });
        }

        private static async Task<bool> TryFetchServerTimeAsync()
        {
            try
            {
                // Each attempt is cancelled after 3 seconds, and the cancellation exception is
                // caught below as a failed attempt.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3)))
                {
                    var response = await SingletonNetwork.Instance.GetAsync("/api/server-time/", cts.Token);
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        string rawDate = await response.Content.ReadAsStringAsync();
                        // Dates stay the server's text, so its offset and format reach the parse below.
                        var jsonObj = JsonConvert.DeserializeObject<JObject>(rawDate, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                        string timeString = jsonObj["server_time"]?.ToString();

                        if (!string.IsNullOrEmpty(timeString))
                        {
                            // AssumeUniversal treats a string without an offset as UTC, and
                            // AdjustToUniversal converts one with an offset. For example,
                            // "12:00:00+03:30" becomes 08:30 UTC.
                            if (DateTime.TryParse(timeString, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsedUtc))
                            {
                                SetAnchorTime(parsedUtc);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("SafeTimeProvider:TryFetchServerTime", ex);
            }

            // False covers a non-success status, a missing or empty server_time, an unparsable
            // value or any exception; the caller waits and retries.
            return false;
        }
    }
}
