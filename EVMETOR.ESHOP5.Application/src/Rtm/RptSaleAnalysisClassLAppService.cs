/*
 * Supplies the aggregate SQL fragment, the default sort and the super-administrator check used by
 * the grouped class sales report.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleAnalysisClassLAppService : BaseGroupReportAppService<RptSaleAnalysisClassLDTO>
    {
        #region 表变量
        /// <summary>
        /// Each of the nine SUMs is aliased back to its own column name, so summed rows keep the
        /// same field names as the detail rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        #endregion 表变量
        #region 表变量配置
        #endregion 表变量配置
        #region SqlParameters
        #endregion
        #region 报表排序配置
        /// <summary>
        /// Rows sort by branch_clsno first, then branch_no.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }
        #endregion 报表排序配置
        #region Query
        #endregion

        /// <summary>
        /// 超级管理员不受门店权限限制
        /// </summary>
        private bool GetIsSupperDoAnything(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Returns true only when the operator ID equals SupperOperId. The branch and area
            // arguments do not affect the result.
            return currentOperId == SupperOperId;
        }
    }

}
