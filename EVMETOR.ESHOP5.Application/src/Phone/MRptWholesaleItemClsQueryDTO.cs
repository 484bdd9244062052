using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 批发商品类别统计DTO
    /// </summary>
    public class MRptWholesaleItemClsQueryDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal item_number { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal item_amount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal item_price { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_subno { get; set; }     
        /// <summary>
        /// Per-item rows belonging to this category summary; the summary's own item fields mirror
        /// those in MRptWholesaleItemdata.
        /// </summary>
        public List<MRptWholesaleItemdata> item_data { get; set; }
    }

    /// <summary>
    /// One item line inside a wholesale category summary; carries the same fields as the summary
    /// row so both can be bound alike.
    /// </summary>
    public class MRptWholesaleItemdata
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal item_number { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal item_amount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal item_price { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_subno { get; set; }

    
    }
}
