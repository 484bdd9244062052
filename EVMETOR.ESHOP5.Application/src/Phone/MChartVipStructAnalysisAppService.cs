/*
 * Returns name and value chart rows from the stored procedure pr_phone_vipstruct_analysis. Query
 * builds both parameters itself and takes the exec text from GetSqlString. It runs that text
 * inside a read-uncommitted transaction, reads all rows, then commits. Any failure rolls the
 * transaction back and rethrows.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using System.Text;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Application.Rpt;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MChartVipStructAnalysisAppService : BaseChartAppService<MChartVipStructAnalysisDTO>
    {
        #region 数据查询sql

        /// <summary>
        /// 获取sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId,string currentBranchNo,string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {

            StringBuilder sbWhere = new StringBuilder();
      
            // Parameters are passed by position, @oper_id first and then @branch_no; no condition
            // or login value is written into this text.
            sbWhere.Append("exec pr_phone_vipstruct_analysis @oper_id,@branch_no ");

            return sbWhere.ToString();
        }
        #region 数据查询

        /// <summary>
        /// 根据 PagerQueryParamDTO 返回共用查询方法
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public override List<MChartVipStructAnalysisDTO> Query(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The emptiness check trims, but the value sent is untrimmed.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().ToString()));
            }
            else
            {
                // A blank or missing branch_no still sends the parameter as an empty string, so
                // the procedure receives both arguments on every call.
                parms.Add(new SqlParameter("@branch_no", ""));
            }
            parms.Add(new SqlParameter("@oper_id", currentOperId));
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // ReadUncommitted lets the read proceed without waiting on other transactions' locks,
            // at the cost of possibly seeing their uncommitted rows.
            using (DbContextTransaction trans = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    DbRawSqlQuery<MChartVipStructAnalysisDTO> list = this.Repository.Database.SqlQuery<MChartVipStructAnalysisDTO>(sql, parms.ToArray());
                    // SqlQuery is deferred, so ToList runs it here and the rows are read before
                    // the commit ends the transaction.
                    List<MChartVipStructAnalysisDTO> resultList = list.ToList<MChartVipStructAnalysisDTO>(); ;

                    trans.Commit();
                    return resultList;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }
        #endregion

        #endregion
    }


}
