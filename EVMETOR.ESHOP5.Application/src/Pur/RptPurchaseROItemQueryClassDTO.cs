using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 表示采退分类别查询查询内容数据类。
    /// </summary>
    public class RptPurchaseROItemQueryClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 获取或设置商品分类代码。
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 获取或设置商品代码。
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 获取或设置商品分类名称。
        /// </summary>
        public string item_clsname { get; set; }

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
    }
}
