using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 手机报表基类：子类给出 SQL、参数、默认排序与合计列；条件 pageIndex/pageSize 分页
    /// </summary>
    public class BasePhoneReportAppService<TReportDTO> : BaseAppService where TReportDTO : BasePhoneReportDTO, new()
    {
        protected virtual string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return null;
        }

        /// <summary>查询参数（默认：日期范围与门店前缀）</summary>
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            return CreateDateBranchParams(conditions, null);
        }

        protected virtual string GetDefaultSort()
        {
            return null;
        }

        protected virtual string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>生成报表数据的存储过程（无则为空）</summary>
        protected virtual string GetSPSqlString()
        {
            return null;
        }

        protected virtual List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId,
            string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            return new List<SqlParameter>();
        }

        public virtual int QueryDayRange { get { return SysSettingSrv.ReportQueryDayRange(); } }

        /// <summary>
        /// 查询：按默认排序编行号，条件含 pageIndex（从 1 起）与 pageSize 时只取该页
        /// </summary>
        public virtual List<TReportDTO> Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            List<SqlParameter> parameters = GetParams(conditions) ?? new List<SqlParameter>();
            string pageWhere = string.Empty;
            int? pageIndex = ConditionInt(conditions, "pageIndex");
            int? pageSize = ConditionInt(conditions, "pageSize");
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                pageWhere = " AND rn BETWEEN @__beginPosition AND @__endPosition";
                parameters.Add(new SqlParameter("@__beginPosition", (pageIndex.Value - 1) * pageSize.Value + 1));
                parameters.Add(new SqlParameter("@__endPosition", pageIndex.Value * pageSize.Value));
            }
            string defaultSort = GetDefaultSort();
            string sqlStr = string.Format("WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1}) AS rn, * FROM det) SELECT * FROM ret WHERE 1=1 {2} ORDER BY rn",
                sql, string.IsNullOrWhiteSpace(defaultSort) ? "(SELECT 0)" : defaultSort, pageWhere);
            return Repository.Database.SqlQuery<TReportDTO>(sqlStr, parameters.ToArray()).ToList();
        }

        /// <summary>
        /// 合计行与总行数
        /// </summary>
        public virtual PhoneReportSumDTO<TReportDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var result = new PhoneReportSumDTO<TReportDTO>();
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string sumSql = GetSumSqlString();
            DataTable dt = QueryDataTable(string.Format("WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det",
                sql, string.IsNullOrEmpty(sumSql) ? string.Empty : "," + sumSql), GetParams(conditions));
            if (dt.Rows.Count > 0)
            {
                result.total = SIConverter.TryInt(dt.Rows[0]["total"]);
                SyncPropertyValue(result.row, dt.Rows[0]);
            }
            result.row.level = 0;
            result.time = DateTime.Now;
            return result;
        }

        /// <summary>
        /// 运行存储过程生成报表数据
        /// </summary>
        public virtual void create(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, DateTime time)
        {
            string sp = GetSPSqlString();
            if (string.IsNullOrEmpty(sp))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            List<SqlParameter> parameters = GetSPParams(conditions, time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo) ?? new List<SqlParameter>();
            Repository.Database.ExecuteSqlCommand(sp, parameters.Cast<object>().ToArray());
        }

        private static int? ConditionInt(Dictionary<string, JToken> conditions, string key)
        {
            string value = ConditionString(conditions, key);
            int result;
            return int.TryParse(value, out result) ? result : (int?)null;
        }
    }
}
