/*
 * Builds the purchase-return report per supplier and item. GetSqlString fills GetROWhere's clause
 * into the row query, GetParams supplies the parameters from the request conditions, and
 * GetSumSqlString totals the result. Besides sign-flipped quantities and amounts, each row carries
 * the tax share of its return amount. Rows sort by supcust_no by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 表示采退分供应商查询应用程序服务类。
    /// </summary>
    public class RptPurchaseROItemQuerySupplyAppService : BasePurchaseReportAppService<RptPurchaseROItemQuerySupplyDTO>
    {

        /// <summary>
        /// 获取用于汇总查询的 SQL 语句。
        /// </summary>
        /// <returns>返回一个 <see cref="String"/> 值，表示汇总查询的 SQL 语句。</returns>
        protected override string GetSumSqlString()
        {
            // Totals only the return and send columns; tax_ro_amt is not summed here, so it has no
            // total in the summary.
            string sql = @"SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt    
                   ";

            return sql;
        }

        /// <summary>
        /// 获取实体报表Sql语句：已审核采购退货单按供应商与商品汇总，数量金额取正；tax_ro_amt 为退货金额所含税额
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The supplier name comes from the first matching row flagged 'S' and is NULL when
            // none matches. tax_ro_amt pulls the tax out of a tax-inclusive amount: real_qty -2 at
            // valid_price 113 with tax 0.13 gives -226 × 0.13 / 1.13 = -26, reported as 26, so tax
            // is read as a fraction, not a percent. Grouping by supplier, item and class gives one
            // row per supplier-item pair.
            string sql = @"SELECT t_pm_sheet_master.supcust_no,
                                    sup_name=(select top 1 sup_name from t_bd_supcust_info where supcust_flag='S' and supcust_no=t_pm_sheet_master.supcust_no),
                                    t_bd_item_info.item_no, t_bd_item_info.item_clsno,
                                    item_clsname=(select top 1 item_clsname from t_bd_item_cls where item_clsno=t_bd_item_info.item_clsno),
                                    sum(t_pm_sheet_detail.real_qty)*-1 as return_qty,
                                    sum(t_pm_sheet_detail.real_qty * valid_price)*-1 as return_amt,
                                    sum(t_pm_sheet_detail.send_qty)*-1 as send_qty,
                                    sum(t_pm_sheet_detail.send_qty * valid_price)*-1 as send_amt,
                                    sum(t_pm_sheet_detail.real_qty * valid_price * t_pm_sheet_detail.tax / (1 + t_pm_sheet_detail.tax))*-1 as tax_ro_amt
                            FROM t_bd_item_info, t_pm_sheet_detail, t_pm_sheet_master
                            {0}
                            group by t_pm_sheet_master.supcust_no, t_bd_item_info.item_no, t_bd_item_info.item_clsno";
            // The SQL holds no other braces, so only {0} is replaced. The inserted where text must
            // supply the join between the three tables.
            return string.Format(sql, GetROWhere(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// 获取用于默认排序的字段名。
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Must be a column the row query returns, and supcust_no is its first.
            return "supcust_no";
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

            // A missing or blank key adds no parameter; a present date uses the value given.
            if (conditions.ContainsKey("beginDate") && String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()) == false)
            {
                Nullable<DateTime> beginDate = conditions["beginDate"].ToObject<Nullable<DateTime>>();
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
                // This fallback is kept only if the token converts to no date.
                DateTime endValue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a time given, uses that time. Otherwise
                    // the end date is pushed 23 h 59 min 59 s forward, turning a midnight date
                    // into the last second of that day.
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
                // Code filters are trimmed and end with %, as a prefix pattern for LIKE: ' S01 '
                // becomes 'S01%'.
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
