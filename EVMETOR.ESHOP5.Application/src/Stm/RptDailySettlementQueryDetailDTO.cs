using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One settlement line per sheet and item; names must match the query's column names for
    /// binding.
    /// </summary>
    public class RptDailySettlementQueryDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 辅助编号
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 进(+)退(-)数量
        /// </summary>
        public decimal? Creal_qty { get; set; }
        /// <summary>
        /// 进(+)退(-)金额
        /// </summary>
        public decimal? Csub_amt { get; set; }
    }
}
