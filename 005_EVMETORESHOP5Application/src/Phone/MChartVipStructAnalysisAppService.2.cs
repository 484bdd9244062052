using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 会员结构分析
    /// </summary>
    public class MChartVipStructAnalysisAppService : BaseChartAppService<MChartVipStructAnalysisDTO>
    {
        #region 实现基类抽象方法

        /// <summary>
        /// 生成查询的SQL语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前操作员门店</param>
        /// <param name="currentBranchTradeType">当前操作员门店的业态</param>
        /// <param name="isAreaLogin">是否区域总部登录</param>
        /// <param name="currentAreaNo">当前操作员区域</param>
        /// <returns>查询的SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // The procedure gets the operator and the branch. These names must match the
            // parameters that Query adds.
            sql.Append(@"exec pr_phone_vipstruct_analysis @oper_id,@branch_no ");

            return sql.ToString();
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前操作员门店</param>
        /// <param name="currentBranchTradeType">当前操作员门店的业态</param>
        /// <param name="isAreaLogin">是否区域总部登录</param>
        /// <param name="currentAreaNo">当前操作员区域</param>
        /// <returns>集合</returns>
        public override List<MChartVipStructAnalysisDTO> Query(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            #region 查询传入参数
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // A missing or blank branch is still sent, as an empty string, because the statement
            // always refers to @branch_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToString()));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branch_no", ""));
            }

            sqlParams.Add(new SqlParameter("@oper_id", currentOperId));

            #endregion

            string strSql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(strSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Reads run under ReadUncommitted. ToList is called before Commit because SqlQuery is
            // lazy, so enumerating after the commit would run outside this transaction.
            using (DbContextTransaction dbTran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    DbRawSqlQuery<MChartVipStructAnalysisDTO> valList = this.Repository.Database.SqlQuery<MChartVipStructAnalysisDTO>(strSql, sqlParams.ToArray());

                    List<MChartVipStructAnalysisDTO> result = valList.ToList();

                    dbTran.Commit();

                    return result;
                }
                catch (Exception ex)
                {
                    // On any failure the transaction is rolled back before the exception is
                    // rethrown.
                    dbTran.Rollback();
                    throw ex;
                }
            }
        }

        #endregion
    }
}
