using System.Collections.Generic;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 验收单明细导入实体
    /// </summary>
    public class ImportDetailModel
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 验收数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 送货数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 对应订单带税单价-进价
        /// </summary>
        public decimal? price { get; set; }
    }

    /// <summary>
    /// IEqualityComparer接口提供了用于指定和比较自定义类型相等性的方法。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StandardModelCompare<T> : IEqualityComparer<T> where T : BaseItemDTO
    {

        /// <summary>
        /// Two items match when their item_no strings are equal, compared ordinally and
        /// case-sensitively; prices and quantities are ignored.
        /// </summary>
        public bool Equals(T x, T y)
        {
            return x.item_no == y.item_no;
        }

        /// <summary>
        /// Distinct and HashSet call Equals only for items whose hash codes match, so this hash
        /// must agree with Equals.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
