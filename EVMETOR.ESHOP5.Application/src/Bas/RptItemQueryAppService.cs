/*
 * Builds and runs the item report queries over the item, barcode, color and size tables. Query
 * wraps SQL from GetSqlString in a CTE that numbers rows for sorting, filtering and paging.
 * ExportBarcode builds its own parameterized barcode SELECT from the request conditions and hands
 * the rows to createExcel. Both methods read inside a ReadUncommitted transaction and return a
 * fully materialized list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 商品查询
    /// </summary>
    public partial class RptItemQueryAppService : BaseReportAppService<RptItemQueryDTO>
    {
        /// <summary>
        /// 设置默认的排序条件
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Query falls back to this column when the caller gives no sort, or one that fails the
            // pattern check.
            return "item_no";
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        public List<RptItemQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time, bool? isExport = false)
        {
            // The base SQL and its parameters come from the condition dictionary; the final
            // statement below only adds sorting, filtering and row-range clauses around them.
            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, isExport);
            var parameters = GetParams(conditions, time);

            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The optional free-text filter goes through SafeFilter before it is concatenated
                // into the statement as raw SQL.
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sql))
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);

            var s = defaultSort;

            // Only letters, digits, underscore, whitespace, commas and dots are accepted, so
            // "item_no desc, item_name" passes. "item_no;--" fails and the default column is used
            // instead.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$"))
            {
                s = sort;
            }
            // The filter sits in the WHERE of ret, and WHERE runs before ROW_NUMBER, so rn counts
            // only filtered rows. The direction is added only when sort is non-empty, so an empty
            // sort gives SQL Server's default ascending order. Paging bounds are inclusive:
            // beginPosition 21 and endPosition 40 return rows 21 through 40.
            var sqlQuery = string.Format(@"WITH det AS({0}),
			ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} )
			SELECT * FROM ret WHERE 1=1 {4} {5}",
                              sql,  //查询sql
                              s, //排序列
                              (!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : ""), //升降序
                              !string.IsNullOrEmpty(filter) ? $"AND {filter}" : "",   //过滤条件
                              beginPosition.HasValue ? $" AND rn >= {beginPosition.Value}" : "",
                              endPosition.HasValue ? $" AND rn <= {endPosition.Value}" : "");
           
            // The read runs under ReadUncommitted, so it can see uncommitted rows from other
            // transactions. Commit only closes the transaction.
            using (var tran = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var data = Repository.Database.SqlQuery<RptItemQueryDTO>(sqlQuery, parameters.ToArray());
                    // ToList forces the query to run before the commit, while the transaction is
                    // still open.
                    var result = data.ToList();
                    tran.Commit();
                    return result;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 导出条码数据
        /// </summary>
        public bool ExportBarcode(List<ExcelColumn> columns, Dictionary<string, JToken> conditions,
            ref string filePath, ref string error)
        {
            try
            {
                List<RptItemQueryDTO> mData = new List<RptItemQueryDTO>();
                List<SqlParameter> paramets = new List<SqlParameter>();
                // A missing key becomes an empty string, and the matching WHERE clause below is
                // skipped.
                var item_clsno = conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "";
                var item_brand = conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "";
                var item_no = conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "";
                var supcust_no = conditions.ContainsKey("supcust_no") ? conditions["supcust_no"].ToObject<string>() : "";
                var item_subno = conditions.ContainsKey("item_subno") ? conditions["item_subno"].ToObject<string>() : "";
                var sale_operator = conditions.ContainsKey("sale_operator") ? conditions["sale_operator"].ToObject<string>() : "";
                var item_rem = conditions.ContainsKey("item_rem") ? conditions["item_rem"].ToObject<string>() : "";
                var sale_price = conditions.ContainsKey("sale_price") ? conditions["sale_price"].ToObject<string>() : "";
                var item_barcode = conditions.ContainsKey("item_barcode") ? conditions["item_barcode"].ToObject<string>() : "";
                var color_id = conditions.ContainsKey("color_id") ? conditions["color_id"].ToObject<string>() : "";
                var size_id = conditions.ContainsKey("size_id") ? conditions["size_id"].ToObject<string>() : "";
                var year_no = conditions.ContainsKey("year_no") ? conditions["year_no"].ToObject<string>() : "";
                var season_id = conditions.ContainsKey("season_id") ? conditions["season_id"].ToObject<string>() : "";
                StringBuilder sql = new StringBuilder();
                // The aliases place item data into other DTO fields: unit_id holds the item
                // number, item_no holds the barcode, and item_unit holds color name plus size
                // name. Every other DTO property stays unset.
                sql.Append("SELECT t.item_no as unit_id,t.item_name as unit_name,b.item_barcode as item_no,c.color_name + s.size_name as item_unit, ");
                // For item "Shirt", color "Red" and size "M", memo is "Shirt[RedM]".
                sql.Append("t.item_name + '[' + c.color_name + s.size_name + ']' as memo ");
                sql.Append("FROM t_bd_item_info t ");
                sql.Append("left join t_bd_item_barcode b on b.item_no = t.item_no ");
                sql.Append("left join t_bd_size_code s on s.size_id = b.size_id ");
                sql.Append("left join t_bd_color_code c on c.color_id = b.color_id ");
                // The always-true condition lets every optional clause below start with AND.
                sql.Append("WHERE 'a'='a' ");

                if (!string.IsNullOrEmpty(item_no))
                {
                    // Values are used as LIKE patterns as given, without added wildcards, so this
                    // is an exact match unless the caller supplies % or _.
                    sql.Append(" AND t.item_no like @item_no ");
                    paramets.Add(new SqlParameter("@item_no", item_no));
                }

                if (!string.IsNullOrEmpty(item_subno))
                {
                    sql.Append(" AND t.item_subno like @item_subno ");
                    paramets.Add(new SqlParameter("@item_subno", item_subno));
                }
                if (!string.IsNullOrEmpty(item_clsno))
                {
                    sql.Append(" AND t.item_clsno like @item_clsno ");
                    paramets.Add(new SqlParameter("@item_clsno", item_clsno));
                }
                if (!string.IsNullOrEmpty(item_brand))
                {
                    sql.Append(" AND t.item_brand like @item_brand ");
                    paramets.Add(new SqlParameter("@item_brand", item_brand));
                }
                if (!string.IsNullOrEmpty(item_rem))
                {
                    // isnull turns a NULL remark into an empty string, so a pattern of "%" also
                    // matches items with no remark.
                    sql.Append(" AND  (isnull(t.item_rem,'') like @item_rem)");
                    paramets.Add(new SqlParameter("@item_rem", item_rem));
                }
                if (!string.IsNullOrEmpty(supcust_no))
                {
                    sql.Append(" AND t.main_supcust like @main_supcust ");
                    paramets.Add(new SqlParameter("@main_supcust", supcust_no));
                }
                if (!string.IsNullOrEmpty(item_barcode))
                {
                    sql.Append(" AND b.item_barcode like @item_barcode ");
                    paramets.Add(new SqlParameter("@item_barcode", item_barcode));
                }
                if (!string.IsNullOrEmpty(color_id))
                {
                    sql.Append(" AND b.color_id like @color_id ");
                    paramets.Add(new SqlParameter("@color_id", color_id));
                }
                if (!string.IsNullOrEmpty(size_id))
                {
                    sql.Append(" AND b.size_id like @size_id ");
                    paramets.Add(new SqlParameter("@size_id", size_id));
                }
                if (!string.IsNullOrEmpty(year_no))
                {
                    sql.Append(" AND isnull(t.year_no,'') like @year_no ");
                    paramets.Add(new SqlParameter("@year_no", year_no));
                }
                if (!string.IsNullOrEmpty(season_id))
                {
                    sql.Append(" AND isnull(t.season_no,'') like @season_no ");
                    paramets.Add(new SqlParameter("@season_no", season_id));
                }
                if (!string.IsNullOrEmpty(sale_price))
                {
                    // The operator is spliced into the SQL text, so it must exactly match one
                    // entry in this list. The price itself is always bound as a parameter.
                    var allowedOperators = new[] { "=", ">", "<", ">=", "<=", "<>", "!=" };
                    var priceOperator = (sale_operator ?? "").Trim();
                    decimal salePriceValue;
                    // If the operator is not in the list or the price does not parse, the price
                    // filter is dropped without an error. For example, ">=" with "99.5" produces
                    // "t.sale_price >= @sale_price" with the value 99.5.
                    if (allowedOperators.Contains(priceOperator) && decimal.TryParse(sale_price.Trim(), out salePriceValue))
                    {
                        sql.Append(" and t.sale_price " + priceOperator + " @sale_price ");
                        paramets.Add(new SqlParameter("@sale_price", salePriceValue));
                    }
                }
                // A flag is on only when its value, after trimming, is exactly "1".
                var isSupermarketMode = conditions.ContainsKey("IsSupermarketMode") ? conditions["IsSupermarketMode"].ToObject<string>().Trim() == "1" : false;
                var isProjectRole = conditions.ContainsKey("IsProjectRole") ? conditions["IsProjectRole"].ToObject<string>().Trim() == "1" : false;
                var operId = conditions.ContainsKey("operId") ? conditions["operId"].ToObject<string>().Trim() : "";

                if (isSupermarketMode)
                {
                    if (isProjectRole)
                    {
                        // Items are limited to the operator's granted classes, matched on the
                        // first two characters of the class code. Class "0103" matches a grant
                        // whose data_no is "01".
                        sql.Append(" and exists (select 1 from t_sys_oper_data_grant where data_type='0' and data_grant='1' and  left(t.item_clsno,2)=t_sys_oper_data_grant.data_no  and oper_id=@oper_id)");
                        paramets.Add(new SqlParameter("@oper_id", operId));
                    }
                }

                using (var tran = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        // ToList inside the transaction runs the query before the commit.
                        var data = Repository.Database.SqlQuery<RptItemQueryDTO>(sql.ToString(), paramets.ToArray());
                        mData = data.ToList();
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }

                // No matching rows means no file is created, and the message goes back through
                // error.
                if (mData.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                var formatterDic = CreateExcelColumnFormatterDic();
                var styleDic = CreateExcelColumnStyleDic();
                // Columns are written in orderIndex order, whatever order the caller passed them
                // in.
                List<ExcelColumn> newColumns = columns.OrderBy(e => e.orderIndex).ToList();

                // filePath is set only on this success path. On every failure, the method returns
                // false with error set.
                filePath = createExcel(mData, newColumns, formatterDic, styleDic, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

    }
}
