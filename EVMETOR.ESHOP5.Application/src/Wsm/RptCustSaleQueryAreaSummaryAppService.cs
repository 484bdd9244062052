/*
 * Formats the profit-rate text of the customer sales by-area summary report for export. The two
 * overridden BaseReportAppService hooks take the row list and the summary row and rewrite
 * profit_per in place, from a plain number string to percent text. RptCustSaleQueryAreaSummaryDTO
 * carries the per-area quantities and amounts and keeps profit_per as a string, so it can hold
 * either form.
 */
using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryAreaSummaryAppService : BaseReportAppService<RptCustSaleQueryAreaSummaryDTO>
    {

        protected override void HandleExportDatas(List<RptCustSaleQueryAreaSummaryDTO> lst)
        {
            lst.ForEach(p =>
            {
                // decimal.Parse uses the current culture, so each row's profit_per must already
                // hold a number such as "0.2534". The "p" format multiplies by 100 and adds the
                // culture's percent sign, giving 25.34% with two percent digits.
                decimal? profit_perd = decimal.Parse(p.profit_per);
                string profit_per = ((decimal)profit_perd).ToString("p");

                p.profit_per = profit_per;
            });
        }

        protected override void HandleExportSumDatas(RptCustSaleQueryAreaSummaryDTO sum)
        {
            // Only the summary row is checked. A null or empty value returns early and leaves
            // profit_per as it was.
            if (string.IsNullOrEmpty(sum.profit_per))
            {
                return;
            }
            decimal? profit_perd = decimal.Parse(sum.profit_per);
            string profit_per = ((decimal)profit_perd).ToString("p");
            sum.profit_per = profit_per;
        }
    }
    public partial class RptCustSaleQueryAreaSummaryDTO : BaseReportDTO
    {
       
        public string area_no { get; set; }
       
        public string area_name { get; set; }
        
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }

        /// <summary>
        /// 平均费用
        /// </summary>
        public decimal? avg_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }
    }
}
