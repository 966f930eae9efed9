/*
 * Turns a query string into a filled parameter object of type T and tracks a scan's progress in
 * one shared cache entry for each controller subclass. Both constructors parse the query string at
 * once. Later calls use the entry stored under Key. Subclasses write progress with ResetResults
 * and SetResults. Results and IsScanInProgress read it back, and Results also closes out a scan
 * whose result has gone stale.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Web;
using IXVEVO.SSF.Util;

namespace IXVEVO.SSF.Common
{
    public abstract class Controller<T> : ISoftwareController, IController where T : class, new()
    {
        /// <summary>
        /// A generic type's static constructor runs once for each closed type T. Register skips a
        /// type whose converter is already set, so later runs add nothing. These registrations let
        /// ParseParams convert query text into string[] and ProductInstance[] properties.
        /// </summary>
        static Controller()
        {
            Converters.Register<string[], StringToArrayConverter>();
            Converters.Register<ProductInstance[], StringToProductInstanceConverter>();
        }

        public HttpListenerRequest Request { get; private set; }

        protected readonly ICache<ScanResult> Cache;
        /// <summary>
        /// Five minutes: Results treats an unfinished result older than this as abandoned.
        /// </summary>
        protected TimeSpan MaxTimeBetweenResults = new TimeSpan(0, 0, 5, 0);
        /// <summary>
        /// ParseParams fills this. Properties absent from the query keep the values that new T()
        /// gave them.
        /// </summary>
        protected readonly T Param = new T();

        protected Controller(string queryString, ICache<ScanResult> cache, HttpListenerRequest request)
        {
            Cache = cache;
            ParseParams(queryString);
            Request = request;
        }

        protected Controller(string queryString, ICache<ScanResult> cache, HttpListenerRequest request,  TimeSpan maxTimeBetweenResults)
        {
            Request = request;
            MaxTimeBetweenResults = maxTimeBetweenResults;
            Cache = cache;
            ParseParams(queryString);
        }

        public virtual object DefaultAction()
        {
            throw new HttpException(404, "No default action.");
        }

        /// <summary>
        /// Prefixing the concrete type's full name keeps subclasses that return equal GetKey values
        /// in separate cache entries.
        /// </summary>
        public string Key { get { return GetType().FullName + GetKey(); } }

        /// <summary>
        /// Any cache status other than Success yields a placeholder with Progress -2 that is not
        /// stored. This lets callers tell "no scan yet" apart from a real result.
        /// </summary>
        private ScanResult GetResults()
        {
            ScanResult results;
            switch (Cache.TryGetValue(Key, out results))
            {
                case CacheValueStatus.Success:
                {
                    return results;
                }
                default:
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format(
                            "Failed to get Results() for class {0}. Perhaps a scan hasn't been called yet?",
                            GetType().FullName));
                    }
                    return new ScanResult
                    {
                        ResultDate = new DateTime(1970, 01, 01),
                        Progress = -2,
                        Result = null
                    };
                }
            }
        }

        public ScanResult Results()
        {
            ScanResult result = GetResults();
            // Only results of a scan that has started and not finished are aged. Example: a result
            // with Progress 40 dated 10:00 and read at 10:06 is older than five minutes, so it is
            // set to 100 with an error message and read again. A result with Progress -2 or 100 is
            // returned as is.
            if (result.Progress >= 0 && result.Progress < 100)
            {
                if (DateTime.UtcNow.Subtract(result.ResultDate) > MaxTimeBetweenResults)
                {
                    SetResults(100, DateTime.UtcNow, new ListOf<string>("Age of result exceeded the allowable age implying that the scan crashed. Please try scanning again."));
                    result = Results();
                }
            }

            return result;
        }

        protected abstract string GetKey();
        public abstract void Run();

        /// <summary>
        /// Sets Progress back to 0 without the increasing check that SetResults uses, so a new scan
        /// can replace a finished one. A missing entry is added, and other statuses are ignored.
        /// </summary>
        protected void ResetResults(DateTime newDate, object newResults)
        {
            var results = new ScanResult
            {
                ResultDate = newDate,
                Progress = 0,
                Result = newResults
            };

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(string.Format(
                    "Attempting to reset results for class {0}: Progress=0, New Date = {1}, New Result={2}",
                    GetType().FullName, newDate, newResults));
            }

            var resetResult = Cache.TrySetValue(Key, results);
            switch (resetResult)
            {
                case CacheValueStatus.KeyNotFound:
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format(
                            "Failed to set existing results for class {0}: Progress=0, New Date={1}, New Result={2}.\n Adding new entry to the cache instead",
                            GetType().FullName, newDate, newResults));
                    }

                    Cache.Add(Key, results, DateTime.UtcNow);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes through TrySetValueIncreasing. When the cache reports ValueDecreased, the call
        /// only logs and adds nothing.
        /// </summary>
        protected void SetResults(int newProgress, DateTime newDate, object newResults)
        {
            var results = new ScanResult
            {
                ResultDate = newDate,
                Progress = newProgress,
                Result = newResults
            };

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(string.Format(
               "Attempting to set results for class {0}: Progress={1}, New Date = {2}, New Result={3}",
                   GetType().FullName, newProgress, newDate, newResults));
            }

            var setResult = Cache.TrySetValueIncreasing(Key, results);
            switch (setResult)
            {
                case CacheValueStatus.KeyNotFound:
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format(
                            "Failed to set existing results for class {0}: Progress={1}, New Date={2}, New Result={3}.\n Adding new entry to the cache instead",
                            GetType().FullName, newProgress, newDate, newResults));
                    }

                    Cache.Add(Key, results, DateTime.UtcNow);
                    break;
                }
                case CacheValueStatus.ValueDecreased:
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format(
                            "Failed to set existing results for class {0}: Progress={1}, New Date={2}, New Result={3}.\n Attempted to set a lower progress",
                            GetType().FullName, newProgress, newDate, newResults));
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Returns true only when 0 &lt;= Progress &lt; 100. A missing entry or a finished scan
        /// gives false. The status from TryGetValue is ignored; only whether a value came back
        /// counts.
        /// </summary>
        protected bool IsScanInProgress()
        {
            ScanResult value;
            Cache.TryGetValue(Key, out value);
            if (value != null)
            {
                var scanInProgress = value.Progress < 100;
                var scanHasStarted = 0 <= value.Progress;

                return scanInProgress && scanHasStarted;
            }
            return false;

        }

        /// <summary>
        /// Looks up each public property of T by name in the parsed query. NameValueCollection.Get
        /// returns a repeated key as one comma-joined string.
        /// </summary>
        private void ParseParams(string queryString)
        {
            NameValueCollection qs = HttpUtility.ParseQueryString(queryString);
            foreach (var prop in typeof(T).GetProperties())
            {
                string queryStringValue = qs.Get(prop.Name);
                bool isOptional = prop.GetCustomAttributes(typeof(OptionalParameterAttribute), false).Length > 0;
                if (queryStringValue != null)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(prop.PropertyType);
                    // A property whose type has no string converter is skipped and keeps its
                    // default value.
                    if (!converter.CanConvertFrom(typeof(string)))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage(string.Format("Unable to convert '{0}' to {1}", queryStringValue, prop.PropertyType));
                        }
                        continue;
                    }
                    // Text the converter cannot parse throws here, and the exception escapes the
                    // constructor.
                    object value = converter.ConvertFromInvariantString(queryStringValue);
                    prop.SetValue(Param, value, null);
                }
                else if (!isOptional)
                {
                    // A required property missing from the query is only logged, and construction
                    // continues with its default value.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format("Missing parameter '{0}' in query string.", prop.Name));
                    }
                }
            }
        }
    }
}
