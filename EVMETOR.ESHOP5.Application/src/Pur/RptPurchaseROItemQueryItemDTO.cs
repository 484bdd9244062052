using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 表示采退分商品查询查询内容数据类。
    /// </summary>
    public class RptPurchaseROItemQueryItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 获取或设置商品代码。
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 获取或设置商品名称。
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 获取或设置助记符。
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 获取或设置商品分类代码。
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 获取或设置商品分类名称。
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 获取或设置供应商代码。
        /// </summary>
        public string main_supcust { get; set; }

        /// <summary>
        /// 获取或设置供应商名称。
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 获取或设置税率。
        /// </summary>
        public decimal? tax { get; set; }

        /// <summary>
        /// 获取或设置采退量。
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 获取或设置采退金额。
        /// </summary>
        public decimal? return_amt { get; set; }

        /// <summary>
        /// 获取或设置发货量。
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 获取或设置发货金额。
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码01。
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码02。
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码03。
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码04。
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码05。
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 获取或设置商品扩展属性代码06。
        /// </summary>
        public string pro_code6 { get; set; }
    }
}
