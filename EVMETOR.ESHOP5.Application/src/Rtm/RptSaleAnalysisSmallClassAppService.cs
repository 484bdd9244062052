/*
 * Gives the store small-class sales analysis its aggregate SELECT list, an empty extra-ordering
 * list and a default sort of branch class then branch, for
 * BaseGroupReportAppService<RptSaleAnalysisClassDTO>.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析表(门店小类)-全部分页合计PS
    /// </summary>
    public partial class RptSaleAnalysisSmallClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Each of the thirteen measures is summed and aliased to its own column name.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSql = @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,
                        sum(not_tax_amt) as not_tax_amt,sum(tax_amt) as tax_amt,sum(chg_amt) as chg_amt,sum(real_amt) as real_amt";
            return sumSql;
        }

        protected override List<string> GetOrderByFields()
        {
            List<string> lstOrderBy = new List<string>();
            return lstOrderBy;
        }

        /// <summary>
        /// Branch class first, then branch, as a comma-separated list.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }


    }
}
