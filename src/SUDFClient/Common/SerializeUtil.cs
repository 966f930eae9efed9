/*
 * Wraps JsonHelper so callers convert objects to and from JSON; deserialization accepts only
 * reference types.
 */
using IXVEVO.SSF.Common;


namespace IXVEVO.SUDFClient.Common
{
    internal static class SerializeUtil
    {
        internal static string Serialize<T>(T t)
        {
            return JsonHelper.JsonSerializer<T>(t);
        }

        internal static T Deserialize<T>(string input) where T : class
        {
            return JsonHelper.JsonDeserialize<T>(input);
        }
    }
}
