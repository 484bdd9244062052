/*
 * Uses the same row type and the same sum fragment as the grouped sales-detail report, but it is
 * built on the plain, ungrouped report base.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;


using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售往来明细循环进度表(不分组)(RptSaleFlowNoGroupCustAppService)
    /// </summary>
    public partial class RptSaleFlowNoGroupCustAppService : BaseReportAppService<RptSaleFlowCustDTO>
    {
        /// <summary>
        /// 子类需要对应的函数覆盖
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The aliases match the DTO property names, so the totals fill the usual fields.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt,sum(discount_amt) as discount_amt";
        }

        /// <summary>
        /// 默认排序，用法和oder by语句相同
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are sorted by transaction date only, with no tie-breaker.
            return "oper_date";  
        }

    }
    
}
