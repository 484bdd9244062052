using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 表示采购分厂商查询查询内容数据类。
    /// </summary>
    public class RptPurchaseItemQuerySupplyDTO : BaseReportDTO
    {
        /// <summary>
        /// 获取或设置供应商代号。
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 获取或设置供应商名称。
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 获取或设置采购量。
        /// </summary>
        public decimal? pi_qty { get; set; }

        /// <summary>
        /// 获取或设置采退量。
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 获取或设置采购金额。
        /// </summary>
        public decimal? pi_amt { get; set; }

        /// <summary>
        /// 获取或设置采退金额。
        /// </summary>
        public decimal? return_amt { get; set; }

        /// <summary>
        /// 获取或设置赠品量。
        /// </summary>
        public decimal? give_qty { get; set; }

        /// <summary>
        /// 获取或设置应付金额。
        /// </summary>
        public decimal? sub_amt_tax { get; set; }

        /// <summary>
        /// 获取或设置尾差。
        /// </summary>
        public decimal? plus_amt { get; set; }

        /// <summary>
        /// 获取或设置实付量。
        /// </summary>
        public decimal? sub_qty { get; set; }

        /// <summary>
        /// 获取或设置实付金额。
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 获取或设置销售额。
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 获取或设置新品数量。
        /// </summary>
        public int? new_item_qty { get; set; }

        /// <summary>
        /// 获取或设置销售量。
        /// </summary>
        public decimal? total_sale_qty { get; set; }

        /// <summary>
        /// 获取或设置销售金额。
        /// </summary>
        public decimal? total_sale_amt { get; set; }

        /// <summary>
        /// 获取或设置毛利额。
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 获取或设置毛利率。
        /// </summary>
        public decimal? profit_rate { get; set; }
    }
}
