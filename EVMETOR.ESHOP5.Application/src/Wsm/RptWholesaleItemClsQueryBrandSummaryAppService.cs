/*
 * Report service for wholesale figures summarised by item brand. It lists twelve quantity and
 * amount columns to total, each aliased to a matching property of
 * RptWholesaleItemClsQueryBrandSummaryDTO, and it sorts by item_brand. Its query-parameter region
 * holds no code.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleItemClsQueryBrandSummaryAppService : BaseReportAppService<RptWholesaleItemClsQueryBrandSummaryDTO>
    {
        #region 产生SQL语句
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";

        }
        protected override string GetDefaultSort()
        {
            return @"item_brand asc";
        }
        #endregion

        #region 查询参数
        #endregion
    }
}
