using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.Common;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进销存统计表中数据的DTO类
    /// </summary>
    public class RptPurchaseItemQueryClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品类型
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? pi_qty { get; set; }
        /// <summary>
        /// 采购退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// 采购退货金额
        /// </summary>
        public decimal? return_amt { get; set; }
        /// <summary>
        /// 赠品数量
        /// </summary>
        public decimal? give_qty { get; set; }
        /// <summary>
        /// 采购税额
        /// </summary>
        public decimal? sub_amt_tax { get; set; }
        /// <summary>
        /// 采购差价
        /// </summary>
        public decimal? plus_amt { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? sub_qty { get; set; }
        /// <summary>
        /// 采购成本
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 采购售价
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 新增品种数
        /// </summary>
        public int? new_item_qty { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? total_sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? total_sale_amt { get; set; }
        /// <summary>
        /// 利润金额
        /// </summary>
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }

    }
}
