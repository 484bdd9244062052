using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// 单据选择商品的商品目录
    /// </summary>
    public interface IItemService
    {
        /// <summary>
        /// 分页查询商品：type 为 "cls" 时按类别 id(含下级)、"brand" 按品牌、"sup" 按主供应商过滤，
        /// itemNo 按编码、自编码或名称模糊匹配；total 返回总条数
        /// </summary>
        List<JObject> GetItems(string type, string id, Dictionary<string, object> queryParams, string operId, string itemNo,
            int? pageIndex, int? pageSize, ref int total);
    }
}
