/*
 * An item DTO that adds retail and displayed price, tax rate, place, package ratio, and class and
 * brand names to BaseItemDTO. None of its properties carries a JsonConverter attribute, although
 * Newtonsoft.Json is imported.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 商品DTO
    /// </summary>
    public class RTItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 页面显示价格
        /// </summary>
        public decimal? page_show_price { get; set; }

        public decimal? tax_rate { get; set; }

        public string place_no { get; set; }

        public string place_name { get; set; }

        //包装比
        public int? package_ratio { get; set; }

        //分类名称
        public string item_clsname { get; set; }

        //品牌名称
        public string item_brandname { get; set; }

    }
}
