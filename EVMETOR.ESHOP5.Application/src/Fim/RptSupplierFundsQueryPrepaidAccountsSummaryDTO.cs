using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 厂家预付款查询汇总--数据展示层
    /// </summary>
    public class RptSupplierFundsQueryPrepaidAccountsSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 厂家编号
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 厂家名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public decimal? sheet_amt_native { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? other_amt { get; set; }


    }
}
