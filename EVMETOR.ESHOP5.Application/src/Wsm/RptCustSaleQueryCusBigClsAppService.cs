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
    /// <summary>
    /// Same customer sales summary grouped by customer class, defaulting to sup_no order; adds
    /// brand and item class filters to the area report's set.
    /// </summary>
    public partial class RptCustSaleQueryCusBigClsAppService : BaseReportAppService<RptCustSaleQueryCusClsDTO>
    {


        /// <summary>
        /// Recomputes the ratio in C# from avg_amt and sml_amt instead of parsing the SQL text, so
        /// row values are not rounded to two places first; a null or zero sml_amt gives 0%, e.g.
        /// 250/1000 gives 25.00%.
        /// </summary>
        protected override void HandleExportDatas(List<RptCustSaleQueryCusClsDTO> lst)
        {
            base.HandleExportDatas(lst);
            decimal? d1 = null;
            decimal profit_per;
            foreach (var item in lst)
            {
                // A null avg_amt with a nonzero sml_amt makes d1 null, and the branch below then
                // sets 0.
                d1 = item.sml_amt == 0 || item.sml_amt == null ? 0 : item.avg_amt / item.sml_amt;
                profit_per = 0;
                if (d1 != null)
                {
                    profit_per = (decimal)d1;
                }
                else
                {
                    profit_per = 0;
                }

                // A fixed pattern, so the sign does not follow the culture's percent format as "p"
                // does in the totals row.
                item.profit_per = profit_per.ToString("0.00%");


            }
        }

        /// <summary>
        /// Totals still parse the SQL-rounded text and use "p", so the totals row can be formatted
        /// differently from detail rows.
        /// </summary>
        protected override void HandleExportSumDatas(RptCustSaleQueryCusClsDTO sum)
        {
            if (string.IsNullOrEmpty(sum.profit_per))
            {
                return;
            }
            decimal? profit_perd = decimal.Parse(sum.profit_per);
            string profit_per = ((decimal)profit_perd).ToString("p");
            sum.profit_per = profit_per;
        }
    }
}
