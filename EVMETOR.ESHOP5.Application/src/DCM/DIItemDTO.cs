using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// An item as offered for picking on a DI document, with member price, origin and class name.
    /// </summary>
    public class DIItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 会员价
        /// </summary>
        public Nullable<decimal> sale_price { get; set; }

        /// <summary>
        /// 产区
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string item_clsname { get; set; }
    }
}
