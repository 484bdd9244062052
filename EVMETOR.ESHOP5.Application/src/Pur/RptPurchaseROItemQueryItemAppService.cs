/*
 * Builds the purchase-return report per item and supplier. GetSqlString produces the row query
 * with the filter clause from GetROWhere inserted into it, GetParams turns the request conditions
 * into SQL parameters, and GetSumSqlString gives the totals over the resulting columns. Quantities
 * and amounts are negated so returns show as positive figures, and item extension codes are
 * replaced by their display names. Rows are sorted by item_no by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{

    /// <summary>
    /// 表示采退分商品查询应用程序服务类。
    /// </summary>
    public class RptPurchaseROItemQueryItemAppService : BasePurchaseReportAppService<RptPurchaseROItemQueryItemDTO>
    {

        /// <summary>
        /// 获取用于汇总查询的 SQL 语句。
        /// </summary>
        /// <returns>返回一个 <see cref="String"/> 值，表示汇总查询的 SQL 语句。</returns>
        protected override string GetSumSqlString()
        {
            // Totals the four sign-flipped columns under their own aliases, so the summary row
            // fits RptPurchaseROItemQueryItemDTO.
            string sql = @" SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                      SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt
                    ";

            return sql;
        }

        /// <summary>
        /// 获取实体报表Sql语句：已审核采购退货单按商品与供应商汇总，数量金额取正（同品牌、类别退货报表）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Grouping by item and supplier yields one row per pair, so an item returned to two
            // suppliers appears twice. The three tables are listed with no join, so the joining
            // must come from the clause placed at {0}. max picks one tax rate for the group. Each
            // sum is multiplied by -1: detail rows with real_qty -3 and -2 at valid_price 10 give
            // sums -5 and -50, which are reported as 5 and 50. The pro_code columns are grouped
            // because the name lookups refer to them.
            string sql = @"SELECT t_bd_item_info.item_no, t_bd_item_info.item_name, t_bd_item_info.item_subno, t_bd_item_info.item_clsno,
                                    item_clsname=(select top 1 item_clsname from t_bd_item_cls where item_clsno=t_bd_item_info.item_clsno),
                                    t_pm_sheet_master.supcust_no AS main_supcust,
                                    sup_name=(select top 1 sup_name from t_bd_supcust_info where supcust_flag='S' and supcust_no=t_pm_sheet_master.supcust_no),
                                    max(t_pm_sheet_detail.tax) AS tax,
                                    sum(t_pm_sheet_detail.real_qty)*-1 as return_qty,
                                    sum(t_pm_sheet_detail.real_qty * valid_price)*-1 as return_amt,
                                    sum(t_pm_sheet_detail.send_qty)*-1 as send_qty,
                                    sum(t_pm_sheet_detail.send_qty * valid_price)*-1 as send_amt,
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=t_bd_item_info.pro_code1) as pro_code1,
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=t_bd_item_info.pro_code2) as pro_code2,
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=t_bd_item_info.pro_code3) as pro_code3,
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=t_bd_item_info.pro_code4) as pro_code4,
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=t_bd_item_info.pro_code5) as pro_code5,
                                    (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=t_bd_item_info.pro_code6) as pro_code6
                            FROM t_bd_item_info, t_pm_sheet_detail, t_pm_sheet_master
                            {0}
                            group by t_bd_item_info.item_no, t_bd_item_info.item_name, t_bd_item_info.item_subno, t_bd_item_info.item_clsno, t_pm_sheet_master.supcust_no,
                                     t_bd_item_info.pro_code1, t_bd_item_info.pro_code2, t_bd_item_info.pro_code3, t_bd_item_info.pro_code4, t_bd_item_info.pro_code5, t_bd_item_info.pro_code6";
            // string.Format treats braces as placeholders, so any literal brace added to the SQL
            // above must be doubled.
            return string.Format(sql, GetROWhere(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// 获取用于默认排序的字段名。
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Must name a column of the row query, and item_no is one of its outputs.
            return "item_no";
        }

        /// <summary>
        /// 获取用于查询的参数集合。
        /// </summary>
        /// <param name="conditions">表示 SQL 条件的值。</param>
        /// <param name="time"></param>
        /// <returns>返回一个 <see cref="List{SqlParameter}"/> 值，表示用于查询的参数集合。</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, Nullable<DateTime> time)
        {
            List<SqlParameter> values = new List<SqlParameter>();

            // A key that is missing or blank after trimming adds no parameter, so the list's
            // length varies with the request.
            if (conditions.ContainsKey("beginDate") && String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()) == false)
            {
                Nullable<DateTime> beginDate = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                // This fallback is kept only if the token converts to no date.
                DateTime beginValue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginValue = beginDate.Value;
                }
                values.Add(new SqlParameter("@beginDate", beginValue));
            }

            if (conditions.ContainsKey("endDate") && String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()) == false)
            {
                Nullable<DateTime> endDate = conditions["endDate"].ToObject<Nullable<DateTime>>();
                DateTime endValue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with time given, is capped at time. An
                    // earlier date, or any end date when time is null, is pushed forward by
                    // 23:59:59, so a midnight end date covers its whole day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endValue = time.Value;
                    }
                    else
                    {
                        endValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                values.Add(new SqlParameter("@endDate", endValue));
            }

            if (conditions.ContainsKey("supcust_no") && String.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()) == false)
            {
                // The value is trimmed and given a trailing %, so 'A01' becomes 'A01%', a prefix
                // pattern when compared with LIKE. The other code filters below follow the same
                // shape.
                values.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && String.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }

            // The list is empty when the request sets none of these conditions.
            return values;
        }
    }

}
