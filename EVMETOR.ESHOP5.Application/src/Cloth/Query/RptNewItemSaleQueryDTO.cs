using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    /// <summary>
    /// Row shape without branch columns. Each property name must match the column alias of the
    /// query it is filled from. The quantities and amounts are net of returns, as in the branch
    /// report.
    /// </summary>
    public class RptNewItemSaleQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 货号
        /// </summary>
        public String item_no { get; set; }
        /// <summary>
        /// item_brandCode holds the brand code, while item_brand holds the brand name looked up
        /// from it.
        /// </summary>
        public String item_name { get; set; }
        /// <summary>
        /// 厂商货号
        /// </summary>
        public String item_subno { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public String item_brandCode { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public string color_code { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_code { get; set; }
        /// <summary>
        /// 柜台销售数量
        /// </summary>
        public decimal pos_qty { get; set; }
        /// <summary>
        /// 柜台销售金额
        /// </summary> 
        public decimal pos_amt { get; set; }
        /// <summary>
        /// 批发销售数量
        /// </summary>
        public decimal wm_qty { get; set; }
        /// <summary>
        /// 批发销售金额
        /// </summary>
        public decimal wm_amt { get; set; }
        /// <summary>
        /// 当前库存量
        /// </summary>
        public decimal stock_qty { get; set; }
    }
}
