/*
 * Two small extensions: a null-or-empty test for any ICollection, and a deep copy done as a
 * Json.NET serialize-then-deserialize round trip.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalteRix.Shared.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// 集合为 null 或没有元素
        /// </summary>
        public static bool IsNullOrZero<T>(this ICollection<T> source)
        {
            return source == null || source.Count == 0;
        }
    }

    public static class ObjectExtensions
    {
        /// <summary>
        /// 深拷贝（JSON 往返）
        /// </summary>
        public static T DeepCopy<T>(this T source)
        {
            // Only what Json.NET serializes survives the copy; a null source serializes to "null"
            // and comes back as default(T).
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
