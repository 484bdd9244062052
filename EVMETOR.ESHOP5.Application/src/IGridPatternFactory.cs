using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// GRID 样式工厂处理
    /// </summary>
    public interface IGridPatternFactory
    {
        /// <summary>
        /// 返回标记的样式处理
        /// </summary>
        /// <param name="gridFlag"></param>
        IGridPatternCollumn GridPatternCollumn(string gridFlag);
    }
}
