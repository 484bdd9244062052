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
    /// 分组小计报表基类：明细按 GetOrderByFields 排序，每组（GetGroupByFields 的各级前缀）之后插入小计行。
    /// 行映射（键为显示行号 1..n）的值为明细行的 rn（int）或小计行（TReportDTO）。
    /// </summary>
    public class BaseGroupReportAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>分组字段，由外到内</summary>
        protected virtual List<string> GetGroupByFields()
        {
            return new List<string>();
        }

        /// <summary>明细排序字段</summary>
        protected virtual List<string> GetOrderByFields()
        {
            return GetGroupByFields();
        }

        /// <summary>小计行中取值的分组字段（默认与分组字段相同）</summary>
        protected virtual List<string> GetSelectGroupByFields()
        {
            return GetGroupByFields();
        }

        /// <summary>小计列：列名 → 聚合表达式</summary>
        protected virtual Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>();
        }

        /// <summary>
        /// 生成行映射及总合计（total 为映射的行数）
        /// </summary>
        public virtual Dictionary<int, object> CreateReportMapping(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, out ReportSumDTO<TReportDTO> reportSum)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            List<string> groups = GetGroupByFields() ?? new List<string>();
            List<string> orders = GetOrderByFields() ?? new List<string>();
            string orderBy = orders.Count > 0 ? string.Join(",", orders) : OrderBy(null, true);
            string filter = FilterWhere(conditions);
            string sums = string.Join(",", GetSumDictionary().Select(e => string.Format("{0} AS {1}", e.Value.Expression, e.Key)));

            // 明细行号及其分组值
            DataTable detail = QueryDataTable(string.Format("WITH det AS({0}) SELECT ROW_NUMBER() OVER(ORDER BY {1}) AS rn{2} FROM det WHERE 1=1 {3} ORDER BY rn",
                sql, orderBy, groups.Count > 0 ? "," + string.Join(",", groups) : string.Empty, filter), GetParams(conditions, null));

            // 各级小计：键为该级及以上的分组值
            var levels = new List<Dictionary<string, TReportDTO>>();
            List<string> selectFields = GetSelectGroupByFields() ?? groups;
            for (int i = 1; i <= groups.Count; i++)
            {
                List<string> keys = groups.Take(i).ToList();
                string select = string.Join(",", keys.Union(selectFields.Take(i)));
                DataTable dt = QueryDataTable(string.Format("WITH det AS({0}) SELECT {1}{2} FROM det WHERE 1=1 {3} GROUP BY {1}",
                    sql, select, string.IsNullOrEmpty(sums) ? string.Empty : "," + sums, filter), GetParams(conditions, null));
                var level = new Dictionary<string, TReportDTO>();
                foreach (DataRow dr in dt.Rows)
                {
                    var row = new TReportDTO();
                    SyncPropertyValue(row, dr);
                    row.level = i;
                    level[GroupKey(dr, keys)] = row;
                }
                levels.Add(level);
            }

            var mapping = new Dictionary<int, object>();
            int index = 1;
            DataRow previous = null;
            foreach (DataRow dr in detail.Rows)
            {
                if (previous != null)
                {
                    int changed = FirstChangedLevel(previous, dr, groups);
                    for (int i = groups.Count; i >= changed && changed > 0; i--)
                    {
                        AddSubtotal(mapping, ref index, levels[i - 1], GroupKey(previous, groups.Take(i).ToList()));
                    }
                }
                mapping.Add(index++, SIConverter.TryInt(dr["rn"]));
                previous = dr;
            }
            if (previous != null)
            {
                for (int i = groups.Count; i >= 1; i--)
                {
                    AddSubtotal(mapping, ref index, levels[i - 1], GroupKey(previous, groups.Take(i).ToList()));
                }
            }

            reportSum = new ReportSumDTO<TReportDTO>();
            DataTable total = QueryDataTable(string.Format("WITH det AS({0}) SELECT COUNT(1) AS total{1} FROM det WHERE 1=1 {2}",
                sql, string.IsNullOrEmpty(sums) ? string.Empty : "," + sums, filter), GetParams(conditions, null));
            if (total.Rows.Count > 0)
            {
                SyncPropertyValue(reportSum.row, total.Rows[0]);
            }
            reportSum.row.level = 0;
            reportSum.total = mapping.Count;
            reportSum.time = DateTime.Now;
            return mapping;
        }

        /// <summary>
        /// 按行映射取一页（pageIndex 从 1 起），明细行的 rn 改为显示行号
        /// </summary>
        public virtual List<TReportDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var result = new List<TReportDTO>();
            if (mapping == null)
            {
                return result;
            }
            List<KeyValuePair<int, object>> page = mapping.OrderBy(e => e.Key).ToList();
            int? begin = null;
            int? end = null;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                page = page.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList();
                begin = page.Select(e => e.Value).OfType<int>().Cast<int?>().FirstOrDefault();
                end = page.Select(e => e.Value).OfType<int>().Cast<int?>().LastOrDefault();
            }
            List<TReportDTO> details = begin.HasValue || !pageIndex.HasValue
                ? Query(begin, end, null, true, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time)
                : new List<TReportDTO>();
            Dictionary<long, TReportDTO> byRn = details.GroupBy(e => e.rn).ToDictionary(g => g.Key, g => g.First());
            foreach (var pair in page)
            {
                if (pair.Value is int)
                {
                    TReportDTO item;
                    if (byRn.TryGetValue((int)pair.Value, out item))
                    {
                        item.rn = pair.Key;
                        result.Add(item);
                    }
                }
                else
                {
                    var subtotal = (TReportDTO)pair.Value;
                    subtotal.rn = pair.Key;
                    result.Add(subtotal);
                }
            }
            return result;
        }

        /// <summary>
        /// 按行映射导出全部行及总合计
        /// </summary>
        public virtual bool Export(Dictionary<int, object> mapping, ReportSumDTO<TReportDTO> reportSum, List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, out string filePath, out string error)
        {
            filePath = string.Empty;
            error = string.Empty;
            try
            {
                List<TReportDTO> rows = Query(mapping, null, null, null, true, conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                    isAreaLogin, currentAreaNo, reportSum == null ? null : reportSum.time);
                HandleExportDatas(rows);
                if (reportSum != null && reportSum.row != null)
                {
                    HandleExportSumDatas(reportSum.row);
                    rows.Add(reportSum.row);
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

        private static void AddSubtotal(Dictionary<int, object> mapping, ref int index, Dictionary<string, TReportDTO> level, string key)
        {
            TReportDTO row;
            if (level.TryGetValue(key, out row))
            {
                mapping.Add(index++, row);
            }
        }

        /// <summary>两行第一个不同的分组级别（1 起），都相同为 0</summary>
        private static int FirstChangedLevel(DataRow a, DataRow b, List<string> groups)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                if (!Equals(a[groups[i]], b[groups[i]]))
                {
                    return i + 1;
                }
            }
            return 0;
        }

        private static string GroupKey(DataRow dr, List<string> fields)
        {
            return string.Join("\u0001", fields.Select(f => Convert.ToString(dr[f])));
        }
    }
}
