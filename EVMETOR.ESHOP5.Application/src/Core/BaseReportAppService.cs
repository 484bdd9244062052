using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 报表应用服务基类。子类给出查询 SQL（GetSqlString）、参数（GetParams）、默认排序与合计列；
    /// 基类按 ROW_NUMBER 行号分页、排序、求合计、导出。需要预先生成数据的报表给出存储过程（GetSPSqlString）。
    /// </summary>
    public class BaseReportAppService<TReportDTO> : BaseGridAppService where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>各报表最近一次生成数据的时间（键：报表类型|门店）</summary>
        private static readonly ConcurrentDictionary<string, DateTime> CreateTimes = new ConcurrentDictionary<string, DateTime>();

        private static readonly Regex SortPattern = new Regex(@"^[\w\.\[\], ]+$");

        /// <summary>语句中的参数名（@name，不含 @@ 全局变量）</summary>
        private static readonly Regex SqlParameterPattern = new Regex(@"(?<![@\w])@[A-Za-z_]\w*");

        #region 子类提供

        /// <summary>查询 SQL（不含排序）</summary>
        protected virtual string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return null;
        }

        /// <summary>
        /// 查询参数：默认为日期范围 @beginDate/@endDate（截止日为今天且给出 time 时截止到 time）和门店前缀 @branch_no
        /// </summary>
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            return CreateDateBranchParams(conditions, time);
        }

        /// <summary>合计列（SELECT 列表片段，如 SUM(sale_qty) AS sale_qty）</summary>
        protected virtual string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>按操作员权限调整报表列（默认不变）</summary>
        public virtual void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
        }

        /// <summary>默认排序（ORDER BY 片段）</summary>
        protected virtual string GetDefaultSort()
        {
            return null;
        }

        /// <summary>生成报表数据的存储过程（无则为空）</summary>
        protected virtual string GetSPSqlString()
        {
            return null;
        }

        /// <summary>存储过程参数，time 为生成时间</summary>
        protected virtual List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId,
            string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            return new List<SqlParameter>();
        }

        /// <summary>查询结果的后处理（如计算占比）</summary>
        public virtual void DtbHanddler(List<TReportDTO> ret, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
        }

        /// <summary>导出前转换显示值</summary>
        protected virtual void HandleExportDatas(List<TReportDTO> lst)
        {
        }

        /// <summary>导出前转换合计行的显示值</summary>
        protected virtual void HandleExportSumDatas(TReportDTO sum)
        {
        }

        #endregion

        /// <summary>限定查询天数</summary>
        public virtual int QueryDayRange { get { return SysSettingSrv.ReportQueryDayRange(); } }

        /// <summary>
        /// 分页查询：beginPosition/endPosition 为 1 起的行号范围（含两端），为空时不限。
        /// 排序为指定列（否则默认排序），条件 filter 为附加的过滤表达式。
        /// </summary>
        public virtual List<TReportDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            List<SqlParameter> parameters = GetParams(conditions, time) ?? new List<SqlParameter>();
            string pageWhere = string.Empty;
            if (beginPosition.HasValue)
            {
                pageWhere += " AND rn >= @__beginPosition";
                parameters.Add(new SqlParameter("@__beginPosition", beginPosition.Value));
            }
            if (endPosition.HasValue)
            {
                pageWhere += " AND rn <= @__endPosition";
                parameters.Add(new SqlParameter("@__endPosition", endPosition.Value));
            }
            string sqlStr = string.Format(
                "WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1}) AS rn, * FROM det WHERE 1=1 {2}) SELECT * FROM ret WHERE 1=1 {3} ORDER BY rn",
                sql, OrderBy(sort, asc), FilterWhere(conditions), pageWhere);
            List<TReportDTO> list = Repository.Database.SqlQuery<TReportDTO>(sqlStr, parameters.ToArray()).ToList();
            DtbHanddler(list, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return list;
        }

        /// <summary>
        /// 合计：总行数与合计行（level 0），time 为合计的时间
        /// </summary>
        public virtual ReportSumDTO<TReportDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var result = new ReportSumDTO<TReportDTO>();
            DataTable dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                result.total = SIConverter.TryInt(dr["total"]);
                SyncPropertyValue(result.row, dr);
            }
            result.row.level = 0;
            result.time = DateTime.Now;
            return result;
        }

        /// <summary>
        /// 合计查询：一行，列 total 为行数，其余为 GetSumSqlString 的合计列
        /// </summary>
        protected DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string sumSql = GetSumSqlString();
            string sqlStr = string.Format("WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2}",
                sql, string.IsNullOrEmpty(sumSql) ? string.Empty : "," + sumSql, FilterWhere(conditions));
            return QueryDataTable(sqlStr, GetParams(conditions, null));
        }

        /// <summary>
        /// 导出全部行（含合计行）到 Excel
        /// </summary>
        public virtual bool Export(string sort, bool asc, ReportSumDTO<TReportDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,
            ref string filePath, ref string error)
        {
            try
            {
                List<TReportDTO> rows = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                    isAreaLogin, currentAreaNo, sum == null ? null : sum.time);
                HandleExportDatas(rows);
                if (sum != null && sum.row != null)
                {
                    HandleExportSumDatas(sum.row);
                    rows.Add(sum.row);
                }
                filePath = createExcel(rows, columns, CreateExcelColumnFormatterDic(), CreateExcelColumnStyleDic(), conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 运行存储过程生成报表数据，并记下生成时间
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
            // 存储过程的分页与合计参数（@sumFlag、@beginPosition、@endPosition 等）只有报表自己的查询给出：生成时为 NULL（全部行）
            foreach (string name in SqlParameterPattern.Matches(sp).Cast<Match>().Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
            {
                if (!parameters.Any(p => string.Equals("@" + p.ParameterName.TrimStart('@'), name, StringComparison.OrdinalIgnoreCase)))
                {
                    parameters.Add(new SqlParameter(name, DBNull.Value));
                }
            }
            Repository.Database.ExecuteSqlCommand(sp, parameters.Cast<object>().ToArray());
            string rptType = ConditionString(conditions, "rptType");
            CreateTimes[CreateKey(string.IsNullOrEmpty(rptType) ? GetType().Name : rptType, currentBranchNo)] = time;
        }

        /// <summary>
        /// 报表数据最近一次生成的时间（未生成过为空串）
        /// </summary>
        public virtual string GetCreateNewDate(string rptType, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            DateTime time;
            return CreateTimes.TryGetValue(CreateKey(rptType, currentBranchNo), out time) ? time.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty;
        }

        /// <summary>
        /// 启用“盘点期间检查”时，有未审核的盘点单则不可查看
        /// </summary>
        public virtual bool CheckIsPeekSheeting()
        {
            return !IsCheckPeekSheeting || !Repository.t_im_check_master.Any(m => m.approve_flag == ApproveFlag.NotApproved);
        }

        #region 内部

        /// <summary>
        /// 报表的授权门店（同基类，默认 notChild）：isContainRunHo 时含加盟总部经营的门店，expandArea 时区域登录展开为区域内的全部门店，
        /// 两者都不去掉加盟总部及其下属的门店。按名给出 isNeedHead 的调用取基类的重载，本方法经它调用（可被重写的）基类方法。
        /// </summary>
        protected string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool notChild = true,
            bool isContainRunHo = false, bool expandArea = false)
        {
            return GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, isNeedHead: false, notChild: notChild && !isContainRunHo && !expandArea);
        }

        /// <summary>
        /// 排序：合法的指定列加方向，否则默认排序，都没有时按原顺序
        /// </summary>
        protected string OrderBy(string sort, bool asc)
        {
            if (!string.IsNullOrEmpty(sort) && SortPattern.IsMatch(sort))
            {
                return string.Format("{0} {1}", sort, asc ? "ASC" : "DESC");
            }
            string defaultSort = GetDefaultSort();
            return string.IsNullOrWhiteSpace(defaultSort) ? "(SELECT 0)" : defaultSort;
        }

        /// <summary>条件 filter（前台的过滤表达式）</summary>
        protected static string FilterWhere(Dictionary<string, JToken> conditions)
        {
            string filter = SafeFilter(ConditionString(conditions, "filter"));
            return string.IsNullOrEmpty(filter) ? string.Empty : string.Format("AND {0}", filter);
        }

        private static string CreateKey(string rptType, string branchNo)
        {
            return string.Format("{0}|{1}", rptType, branchNo);
        }

        #endregion
    }
}
