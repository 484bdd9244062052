/*
 * Caches grid column settings read from JSON files under the application's ColumnsData folder,
 * keyed by file name without its extension. DefaultExists loads a key on first request and reports
 * whether it is cached. Clone returns a fresh list of the cached entries, and Remove drops a key
 * so the next DefaultExists reads the file again. A single static lock guards the shared
 * dictionary in every method.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application
{
    public class ColsDefaultSetting
    {
        /// <summary>
        /// Dictionary is not safe for concurrent writes, so every read and write of _dic goes
        /// through this one lock.
        /// </summary>
        private static object _locker = new object();
        private static readonly Dictionary<string, List<t_sys_grid_column_setting>> _dic = new Dictionary<string, List<t_sys_grid_column_setting>>();

        public static bool DefaultExists(string key)
        {
            // A null or blank key returns false without touching the disk or the cache.
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
            // Double-checked load: the outer check skips the file load once a key is cached, and the
            // inner check stops two threads that both missed from adding the same key twice.
            if (!ContainsKeyLocked(key))
            {
                lock (_locker)
                {
                    if (!_dic.ContainsKey(key))
                    {
                        try
                        {
                            var path = System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, "ColumnsData", key + ".json");
                            // A missing file returns false without caching anything, so every
                            // later call for that key checks the disk again.
                            if (!File.Exists(path)) return false;
                            var json = System.IO.File.ReadAllText(path, Encoding.UTF8);

                            var list = JsonConvert.DeserializeObject<List<t_sys_grid_column_setting>>(json);
                            _dic.Add(key, list);
                        }
                        catch (Exception ex)
                        {
                            // A read or parse failure is logged and swallowed, and the key stays
                            // uncached, so the check below returns false and the next call retries
                            // the load.
                            Logger.Error(string.Format("[{0}]列加载错误：", key), ex);
                        }
                    }
                }
            }

            // Re-checking instead of returning true lets the result reflect whether the load above
            // succeeded.
            return ContainsKeyLocked(key);
        }

        private static bool ContainsKeyLocked(string key)
        {
            lock (_locker)
            {
                return _dic.ContainsKey(key);
            }
        }

        /// <summary>
        /// Returns a new list on each call, so adding or removing entries does not change the
        /// cached list. An unknown key gives an empty list, not null, because Clone never loads
        /// files and DefaultExists must run first.
        /// </summary>
        public static List<t_sys_grid_column_setting> Clone(string key)
        {
            var rst = new List<t_sys_grid_column_setting>();
            lock (_locker)
            {
                if (_dic != null && _dic.Keys.Contains(key))
                {
                    rst.AddRange(_dic[key]);
                }
            }
            return rst;
        }

        /// <summary>
        /// After removal, the next DefaultExists call for this key rereads the JSON file.
        /// </summary>
        public static void Remove(string key)
        {
            lock (_locker)
            {
                if (_dic != null && _dic.Keys.Contains(key))
                {
                    _dic.Remove(key);
                }
            }
        }
    }
}
