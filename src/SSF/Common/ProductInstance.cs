using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Splits an "address?query" product identifier, so that equivalent identifiers yield the same
    /// cache key.
    /// </summary>
    public class ProductInstance
    {
        private readonly string _originalString;
        private readonly NameValueCollection _originalQueryKeyValuePairs;
        private readonly string _address;

        public ProductInstance(string inputProductInstanceStr)
        {
            Converters.Register<ProductInstance[], StringToProductInstanceConverter>();

            if (inputProductInstanceStr == null)
                throw new ArgumentNullException(nameof(inputProductInstanceStr), @"Must provide a value.");

            if (inputProductInstanceStr == string.Empty)
                throw new ArgumentException(@"Cannot be an empty string.", nameof(inputProductInstanceStr));

            // Lowercased so that parameter names match the lowercase IncludedCacheKeys entries and
            // values sort the same regardless of case.
            _originalString = inputProductInstanceStr.ToLower();
            _address = inputProductInstanceStr.ToLower();
            _originalQueryKeyValuePairs = new NameValueCollection();

            try
            {
                var index = _originalString.IndexOf('?');
                var countQuestionMarks = _originalString.Count(x => x == '?');

                // Malformed input never throws here. With more than one '?', none, or a trailing
                // '?', the whole string stays as _address with no parameters. Example: "abc?" has
                // length 4 and index 3, and 4 < 5.
                if (countQuestionMarks > 1)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(string.Format("Product Instance: '{0}' contains {1} question marks when it should only contain 1.", _originalString, countQuestionMarks), DebugLog.IndentType.None);
                }
                else if (index == -1)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(string.Format("Product Instance: '{0}' contains no query. Are you missing a question mark?", _originalString), DebugLog.IndentType.None);
                }
                else if (_originalString.Length < index + 2)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage(string.Format("Product Instance: '{0}' contains no query after the question mark", _originalString), DebugLog.IndentType.None);
                }
                else
                {
                    _address = _originalString.Substring(0, index);
                    var queryStr = _originalString.Substring(index + 1, _originalString.Length - index - 1);
                    // Values are URL-decoded, and a repeated key has its values joined with
                    // commas, which BuildCacheKey splits apart again.
                    _originalQueryKeyValuePairs = HttpUtility.ParseQueryString(queryStr);
                }
            }
            catch (UriFormatException ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Invalid Product Instance URI: '{0}'. \n", _originalString), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage(string.Format("Threw the following exception: {0}", ex.Message), DebugLog.IndentType.None);
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Error parsing Product Instance: '{0}'", _originalString), DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage(string.Format("Threw the following exception: {0}", ex.Message), DebugLog.IndentType.None);
                }
                
            }
        }

        private bool IsParameterUsedByCache(string parameter)
        {
            return IncludedCacheKeys.Contains(parameter);
        }

        /// <summary>
        /// Only parameters in IncludedCacheKeys count, in key order, with values sorted and joined
        /// without a separator. Example: "Printer?lc=en&amp;cc=us,ca&amp;x=1" gives
        /// "-printer?cccauslcen".
        /// </summary>
        public string BuildCacheKey()
        {
            var key = "-" + _address + "?";

            var keys = _originalQueryKeyValuePairs.AllKeys.OrderBy(x => x);

            foreach (var str in keys)
            {
                if (IsParameterUsedByCache(str))
                {
                    // Because of ordering (split by ',' then re-sort)
                    // example ?cc=r3r49,r4e49,r3t34 and ?cc=r3r49,r3t34,r4e49 will map to the same cache key
                    var items = _originalQueryKeyValuePairs[str].Split(',').OrderBy(x => x).ToArray();

                    var toAdd = string.Format("{0}{1}", str, string.Join("", items));

                    key += toAdd;
                }
            }

            return key;
        }

        public override string ToString()
        { return _originalString; }


        /// <summary>
        /// HashSet uses the default case-sensitive comparer, which is why these entries must be
        /// lowercase.
        /// </summary>
        private static readonly HashSet<string> IncludedCacheKeys = new HashSet<string>
        {
            // All the values below must be lowercase
            "cc",
            "lc",
            "productname",
            "productnumber"
        };
    }
}
