using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One row per item category with stock totals; the nullable amounts allow a sum over no rows
    /// to be null.
    /// </summary>
    public class RptStockQueryClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 分类代码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 大码库存数量
        /// </summary>
        public decimal? large_qty { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? stock_amt { get; set; }
        /// <summary>
        /// 进货金额
        /// </summary>
        public decimal? jcstock_amt { get; set; }
        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? jcstock_qty { get; set; }
        /// <summary>
        /// 在途数量
        /// </summary>
        public decimal? on_the_way_qty { get; set; }

        /// <summary>
        /// 总库存数量
        /// </summary>
        public decimal? sum_stock_qty { get; set; }
        /// <summary>
        /// 无税金额
        /// </summary>
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 库存吊牌价金额
        /// </summary>
        public decimal? stpos_amt { get; set; }
        /// <summary>
        /// 库存进货平均单价
        /// </summary>
        public decimal? stock_cost_per { get; set; }
        /// <summary>
        /// 库存零售平均单价
        /// </summary>
        public decimal? stock_sale_per { get; set; }
    }
}
