using System;
using System.Collections.Concurrent;

namespace EVMETOR.Common
{
    /// <summary>
    /// 进程内缓存：按键存取对象，过期后取不到
    /// </summary>
    public static class CacheHelper
    {
        private static readonly ConcurrentDictionary<string, Tuple<object, DateTime>> _cache = new ConcurrentDictionary<string, Tuple<object, DateTime>>();

        /// <summary>
        /// 取缓存，不存在或已过期返回 null
        /// </summary>
        public static object Get(string key)
        {
            Tuple<object, DateTime> item;
            if (_cache.TryGetValue(key, out item))
            {
                if (item.Item2 > DateTime.Now)
                {
                    return item.Item1;
                }
                _cache.TryRemove(key, out item);
            }
            return null;
        }

        /// <summary>
        /// 加入缓存，seconds 秒后过期
        /// </summary>
        public static void Insert(string key, object value, int seconds)
        {
            _cache[key] = Tuple.Create(value, DateTime.Now.AddSeconds(seconds));
        }
    }
}
