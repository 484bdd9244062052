using System;
using System.Linq;
using System.Runtime.Caching;

namespace EVMETOR.ESHOP5.Application.Core.Cache
{
    /// <summary>
    /// 缓存类别（缓存项的键为 类别 + 对象编号）
    /// </summary>
    public static class CacheKeys
    {
        /// <summary>物料档案（InnerItemInfo，按商品编号）</summary>
        public const string ITEM_INFO_KEY = "ITEM_INFO_";
    }

    /// <summary>
    /// 从进程内缓存取对象，未命中时从数据库读取并放入缓存
    /// </summary>
    public static class CacheExtensions
    {
        /// <summary>缓存项有效时间：档案修改后最迟在此时间后读到新值</summary>
        private static readonly TimeSpan Expiration = TimeSpan.FromMinutes(10);

        /// <summary>
        /// 按编号 key 取 cacheKey 类别的对象；数据库中没有时返回 default(T)
        /// </summary>
        public static T GetObjectByCache<T>(this string key, string cacheKey) where T : class
        {
            string name = cacheKey + key;
            T obj = new EVMETOR.ESHOP5.Infrastructure.Cache.Cache().Get(name) as T;
            if (obj == null)
            {
                obj = Load(key, cacheKey) as T;
                if (obj != null)
                {
                    MemoryCache.Default.Set(name, obj, DateTimeOffset.Now.Add(Expiration));
                }
            }
            return obj;
        }

        private static object Load(string key, string cacheKey)
        {
            switch (cacheKey)
            {
                case CacheKeys.ITEM_INFO_KEY:
                    return new ItemLoader().Load(key);
                default:
                    throw new ArgumentException("未知的缓存类别：" + cacheKey, "cacheKey");
            }
        }

        /// <summary>按单据查询商品的同一查询读取物料档案</summary>
        private class ItemLoader : BaseAppService
        {
            public InnerItemInfo Load(string itemNo)
            {
                return GetAllQueryableItems(null, null).FirstOrDefault(i => i.item_no == itemNo);
            }
        }
    }
}
