/*
 * Runs the salesperson plan report in two steps inside one read-uncommitted transaction. First a
 * stored procedure computes one person's achievement for a year and month and fills the report
 * data. Then the SQL from GetSqlString reads that data back. Any failure rolls back the
 * procedure's work and rethrows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class MRptSaleManPlanAnalysisAppservice : BasePhoneReportAppService<MRptSaleManPlanAnalysissDTO>
    {
        /// <summary>
        /// 根据查询条件获取查询记录列表
        /// </summary>
        /// <param name="conditions">查询条件集合</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前操作员所在分店</param>
        /// <param name="currentBranchTradeType">当前门店楼层类型</param>
        /// <param name="isAreaLogin">是否区域管理员登录</param>
        /// <param name="currentAreaNo">当前区域编号</param>
        /// <returns>查询结果集合</returns>
        public override List<MRptSaleManPlanAnalysissDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlQuery = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);//查询语句
            // oper_id is added after GetSqlString, so only the parameter lists see it.
            // Dictionary.Add throws if the caller already supplied an oper_id key.
            conditions.Add("oper_id", currentOperId);
            List<SqlParameter> sqlQueryParam = this.GetParams(conditions); //查询参数

            // The procedure and the report query each get their own list from GetParams. Between
            // them they need @sale_id, @year, @month and @oper_id.
            List<SqlParameter> sqlParams = this.GetParams(conditions);
            string sqlCommand = "exec pr_sale_man_plan_compute_one @sale_id,@year,@month,@oper_id";
            if (string.IsNullOrEmpty(sqlQuery))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            using (var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    //计算该员工的达成情况 并填充报表数据
                    this.Repository.Database.ExecuteSqlCommand(sqlCommand, sqlParams.ToArray());

                    //查询报表内容
                    DbRawSqlQuery<MRptSaleManPlanAnalysissDTO> result = this.Repository.Database.SqlQuery<MRptSaleManPlanAnalysissDTO>(sqlQuery, sqlQueryParam.ToArray());
                    // SqlQuery is deferred, so ToList runs the query before Commit, while it is
                    // still inside the transaction.
                    List<MRptSaleManPlanAnalysissDTO> ret = result.ToList();
                    tran.Commit();
                    return ret;
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    throw e;
                }
            }
        }


        /// <summary>
        /// No default sort column is returned.
        /// </summary>
        protected override string GetDefaultSort()
        {
            string defaultSort = string.Empty;
            return defaultSort;
        }
    }
}
