using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Product fields returned to the phone app. Property names follow the database column names,
    /// and base_price is null when no price is set.
    /// </summary>
    public class PhoneGoodsDTO
    {
        /// <summary>
        ///商品编号
        /// </summary>
        public String item_no { get; set; }
        /// <summary>
        ///商品名称
        /// </summary>
        public String item_name { get; set; }
        /// <summary>
        ///自编码
        /// </summary>
        public String item_subno { get; set; }
        /// <summary>
        ///类别名称
        /// </summary>
        public String item_clsname { get; set; }
        /// <summary>
        ///品牌名称
        /// </summary>
        public String item_brandname { get; set; }
        /// <summary>
        ///主供应商
        /// </summary>
        public String main_supcust { get; set; }
        /// <summary>
        ///产地
        /// </summary>
        public String product_area { get; set; }
        /// <summary>
        ///单位编码
        /// </summary>
        public String unit_no { get; set; }
        /// <summary>
        ///规格
        /// </summary>
        public String item_size { get; set; }
        /// <summary>
        ///图片路径
        /// </summary>
        public String item_picture { get; set; }
        /// <summary>
        ///售价
        /// </summary>
        public decimal? base_price { get; set; }
        /// <summary>
        ///供应商名称
        /// </summary>
        public String main_sup_name { get; set; }
    }
}
