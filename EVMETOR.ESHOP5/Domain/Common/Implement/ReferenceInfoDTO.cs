using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// 单据录入时商品的参考信息：价格、库存、在途等
    /// </summary>
    public class ReferenceInfoDTO
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string main_supcust { get; set; }
        /// <summary>参考进价</summary>
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        /// <summary>最低售价</summary>
        public decimal? sale_min_price { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? last_price { get; set; }
        public decimal? top_price { get; set; }
        public decimal? bottom_price { get; set; }
        public decimal? high_in_price { get; set; }
        public decimal? low_in_price { get; set; }
        /// <summary>本店库存</summary>
        public decimal? stock_qty { get; set; }
        /// <summary>其它门店(调出方)库存</summary>
        public decimal? other_stock { get; set; }
        /// <summary>订货未交数量</summary>
        public decimal? uncollected { get; set; }
        /// <summary>近一周销量</summary>
        public decimal? week_sale { get; set; }
        /// <summary>是否附带各门店库存</summary>
        public bool isOtherStore { get; set; }
        /// <summary>各门店库存</summary>
        public List<t_im_branch_stock> StoreStock { get; set; }
        /// <summary>历史价格</summary>
        public object HistoryPrice { get; set; }
        /// <summary>其它参考项</summary>
        public Dictionary<string, object> ReferenceInfo { get; set; }

        public ReferenceInfoDTO()
        {
            StoreStock = new List<t_im_branch_stock>();
            ReferenceInfo = new Dictionary<string, object>();
        }
    }
}
