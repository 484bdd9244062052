/*
 * Builds the SQL for a purchase arrival report: approved purchase orders (trans_no 'PO') listed
 * line by line with ordered and received quantities and amounts, plus the approved receipt sheets
 * (trans_no 'PI') whose voucher_no points back at each order. GetSqlString assembles the select
 * list and a WHERE clause from the caller's filter conditions. GetParams binds a SqlParameter for
 * each placeholder that clause uses, and GetSumSqlString and GetDefaultSort supply totals columns
 * and default ordering to the base report class. Both filter methods must test each condition key
 * the same way, because every @name put into the WHERE clause needs a matching parameter.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购到货分析表-按单据-数据导出
    /// </summary>
    public class RptArrivalRateSheetAppService : BasePurchaseReportAppService<RptArrivalRateSheetDTO>
    {

        /// <summary>
        /// Totals row columns; the names must stay in line with the aliases of the main query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Only additive quantities and amounts are summed; real_rat is a per-line ratio, and
            // the text columns such as sheet numbers, dates and remarks have no meaningful total.
            return @"SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(plus_amt) AS plus_amt ,SUM(tax_amt) AS tax_amt,SUM(order_qty) AS order_qty,
                     SUM(order_amt) AS order_amt,SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt

                   ";
        }

        /// <summary>
        /// 已审核采购订单（PO）按单据与商品逐行列出订货与到货，及引用该订单的已审核采购入库单（PI）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // real_rat divides order_qty by real_qty and yields 0 when real_qty is 0, which avoids
            // division by zero. tax_amt takes the tax share out of a tax-inclusive amount:
            // real_qty 10 at valid_price 11.3 with tax 0.13 gives 113 × 0.13 / 1.13 = 13. Each
            // STUFF(... FOR XML PATH('')) joins the matching PI values into one comma list and
            // drops the leading comma. UsedByPI also matches the line's item, while pi_workdate
            // and pi_remark cover every approved PI of the order, and pi_remark skips blank memos.
            string sql = @"SELECT  d.item_no, b.item_name, b.item_subno, b.item_clsno, m.sheet_no, m.supcust_no,
                                    sup_name = (select sup_name from t_bd_supcust_info where supcust_flag='S' and t_bd_supcust_info.supcust_no = m.supcust_no),
                                    d.real_qty, d.real_qty*d.valid_price as real_amt,
                                    d.order_qty, d.order_qty*d.valid_price as order_amt,
                                    (case d.real_qty when 0 then 0 else d.order_qty/d.real_qty end) as real_rat,
                                    d.real_qty - d.order_qty as unreal_qty, (d.real_qty-d.order_qty)*d.valid_price as unreal_amt,
                                    d.real_qty * d.valid_price * d.tax / (1 + d.tax) as tax_amt,
                                    d.real_qty * (d.sale_price - d.valid_price) as plus_amt,
                                    convert(varchar(10), m.work_date, 120) as po_workdate,
                                    STUFF((select ','+ t_pm_sheet_master.sheet_no from t_pm_sheet_detail left join t_pm_sheet_master on t_pm_sheet_detail.sheet_no=t_pm_sheet_master.sheet_no
                                           where t_pm_sheet_master.trans_no='PI' and t_pm_sheet_master.approve_flag='1' and t_pm_sheet_master.voucher_no=m.sheet_no and
                                           t_pm_sheet_detail.item_no=d.item_no for xml path('')),1,1,'') as UsedByPI,
                                    STUFF((select ','+ convert(varchar(20),t_pm_sheet_master.work_date,120) from t_pm_sheet_master
                                           where t_pm_sheet_master.trans_no='PI' and t_pm_sheet_master.approve_flag='1' and t_pm_sheet_master.voucher_no=m.sheet_no for xml path('')),1,1,'') as pi_workdate,
                                    STUFF((select ','+ t_pm_sheet_master.memo from t_pm_sheet_master
                                           where t_pm_sheet_master.trans_no='PI' and t_pm_sheet_master.approve_flag='1' and t_pm_sheet_master.voucher_no=m.sheet_no
                                           and isnull(memo,'') <> '' for xml path('')),1,1,'') as pi_remark
                            FROM t_pm_sheet_detail d JOIN t_pm_sheet_master m ON d.sheet_no = m.sheet_no JOIN t_bd_item_info b ON d.item_no = b.item_no
                            {0}";
            // The fixed part limits rows to approved purchase orders; each later filter starts
            // with AND, so the clause stays valid in any combination.
            StringBuilder sqlWhere = new StringBuilder(" WHERE m.trans_no = 'PO' AND m.approve_flag='1'");
            // A condition counts only when its key is present and its trimmed text is not empty;
            // GetParams applies the same test to each key, keeping placeholders and bound
            // parameters in step.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sqlWhere.Append(" AND m.work_date >= @beginDate");
            if (has("endDate")) sqlWhere.Append(" AND m.work_date <= @endDate");
            // These LIKE filters act as prefix matches because GetParams appends % to their
            // values.
            if (has("supcust_no")) sqlWhere.Append(" AND m.supcust_no LIKE @supcust_no");
            if (has("sheet_no")) sqlWhere.Append(" AND m.sheet_no LIKE @sheet_no");
            if (has("item_no")) sqlWhere.Append(" AND d.item_no LIKE @item_no");
            if (has("item_clsno")) sqlWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            if (has("item_brand")) sqlWhere.Append(" AND b.item_brand = @item_brand");
            if (has("branch_no")) sqlWhere.Append(" AND m.branch_no LIKE @branch_no");
            // 已终止的订单（order_status 3）只在 orderStop 为非 "0" 的值时计入
            if (!has("orderStop") || conditions["orderStop"].ToObject<string>().Trim() == "0") sqlWhere.Append(" AND m.order_status <> 3");
            // Operators other than "1001" are limited to the branches GetGrantBranch returns,
            // compared on the first four characters of branch_no. An empty grant list appends 1=2,
            // so the query returns no rows instead of every branch. The returned string is placed
            // into the IN list unchanged, so it must already be a list of SQL values.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                sqlWhere.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND left(m.branch_no,4) IN(" + grantBranch + ")");
            }
            // The WHERE text replaces {0} through string.Format, so any literal brace later added
            // to the SQL must be doubled, or the call throws FormatException.
            return string.Format(sql, sqlWhere.ToString());
        }

        /// <summary>
        /// Binds filters by prefix except item_brand, which is matched by its exact value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // GetSqlString adds @beginDate whenever this key passes the same test, so the
                // parameter is added here even when the value converts to null, using an early
                // fallback date.
                DateTime startTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    startTime = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", startTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Same reasoning as for @beginDate; a far-future fallback keeps the upper bound
                // open when the value converts to null.
                DateTime lastTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // End dates from today on use the supplied time when given; past dates cover
                    // the full day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        lastTime = time.Value;
                    }
                    else
                    {
                        // A midnight end date is widened to 23:59:59 of that day, so sheets dated
                        // during that day are included.
                        lastTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", lastTime));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
        /// <summary>
        /// item_no is a column that GetSqlString selects; renaming that alias there requires
        /// changing it here too.
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Sheet rows sort by item number in ascending order unless the caller asks for another
            // order.
            return "item_no asc";
        }
    }
}
