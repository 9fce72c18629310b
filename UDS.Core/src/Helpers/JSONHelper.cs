/*
 * Serializes to JSON and drops null properties by default; CreateOperation relies on this to leave
 * out a missing cashier.
 */
using Newtonsoft.Json;

namespace UDS.Core.Helpers
{
    public static class JSONHelper
    {
        public static string Serialize<T>(T obj, bool NullValueHandlingIgnore = true) where T : class
        {
            var nv = NullValueHandlingIgnore ? NullValueHandling.Ignore : NullValueHandling.Include;
            var jss = new JsonSerializerSettings
            {
                NullValueHandling = nv
            };

            return JsonConvert.SerializeObject(obj, jss);
        }
    }
}
