using System.Runtime.Caching;

namespace EVMETOR.ESHOP5.Infrastructure.Cache
{
    /// <summary>
    /// 缓存接口
    /// </summary>
    public interface ICache
    {
        object Get(string key);

        void Remove(string key);
    }

    /// <summary>
    /// 进程内缓存（System.Runtime.Caching.MemoryCache.Default）
    /// </summary>
    public class Cache : ICache
    {
        public object Get(string key)
        {
            return MemoryCache.Default.Get(key);
        }

        public void Remove(string key)
        {
            MemoryCache.Default.Remove(key);
        }
    }
}
