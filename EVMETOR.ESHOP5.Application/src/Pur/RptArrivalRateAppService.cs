/*
 * Builds an arrival-rate report over approved purchase orders, with one row per order line showing
 * its item, supplier, and ordered versus received quantities and amounts. GetSqlString assembles
 * the row query and a WHERE clause from the optional filters in the conditions dictionary.
 * GetParams supplies the matching SQL parameters from the same dictionary. GetSumSqlString totals
 * the numeric columns of those rows, and GetDefaultSort orders them. Every placeholder appended to
 * the WHERE clause needs its parameter from GetParams under the same presence test, or the query
 * refers to an undeclared variable.
 */
using Quartz.Impl.AdoJobStore;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单到货率(按单头）
    /// </summary>
    public class RptArrivalRateAppService : BaseReportAppService<RptArrivalRateDTO>
    {
        /// <summary>
        /// Totals each quantity and amount column of the row query by its alias; real_rat is left
        /// out because a sum of per-line ratios is not a ratio.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(plus_amt) AS plus_amt,
                       SUM(tax_amt) AS tax_amt,SUM(order_qty) AS order_qty,SUM(order_amt) AS order_amt,
                       SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt
                    ";
        }

        /// <summary>
        /// 已审核采购订单（PO）按单据与商品逐行列出订货与到货，算法同到货率分商品报表
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the whole WHERE clause. real_rat divides order_qty by real_qty and is 0
            // when real_qty is 0. unreal_qty is real_qty minus order_qty as written. tax_amt
            // treats valid_price as tax-inclusive, so 10 units at 11.3 with tax 0.13 give 113 ×
            // 0.13 / 1.13 = 13.
            string sql = @"SELECT  d.item_no, b.item_name, b.item_subno, b.item_clsno, m.sheet_no, m.supcust_no,
                                    sup_name = (select sup_name from t_bd_supcust_info where supcust_flag='S' and t_bd_supcust_info.supcust_no = m.supcust_no),
                                    d.real_qty, d.real_qty*d.valid_price as real_amt,
                                    d.order_qty, d.order_qty*d.valid_price as order_amt,
                                    (case d.real_qty when 0 then 0 else d.order_qty/d.real_qty end) as real_rat,
                                    d.real_qty - d.order_qty as unreal_qty, (d.real_qty-d.order_qty)*d.valid_price as unreal_amt,
                                    d.real_qty * d.valid_price * d.tax / (1 + d.tax) as tax_amt,
                                    d.real_qty * (d.sale_price - d.valid_price) as plus_amt,
                                    m.valid_date
                            FROM t_pm_sheet_detail d JOIN t_pm_sheet_master m ON d.sheet_no = m.sheet_no JOIN t_bd_item_info b ON d.item_no = b.item_no
                            {0}";
            StringBuilder sqlWhere = new StringBuilder(" WHERE m.trans_no = 'PO' AND m.approve_flag='1'");
            // A filter counts only when its key exists and its value, read as a string and
            // trimmed, is non-empty; GetParams repeats the same test so placeholders and
            // parameters stay in step.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sqlWhere.Append(" AND m.work_date >= @beginDate");
            if (has("endDate")) sqlWhere.Append(" AND m.work_date <= @endDate");
            // The LIKE tests on supplier, sheet, item and class act as prefix matches because
            // GetParams appends % to each value.
            if (has("supcust_no")) sqlWhere.Append(" AND m.supcust_no LIKE @supcust_no");
            if (has("sheet_no")) sqlWhere.Append(" AND m.sheet_no LIKE @sheet_no");
            if (has("item_no")) sqlWhere.Append(" AND d.item_no LIKE @item_no");
            if (has("item_clsno")) sqlWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            // valid_date is compared with <=, and GetParams moves it to 23:59:59 so the whole
            // chosen day is included.
            if (has("valid_date")) sqlWhere.Append(" AND m.valid_date <= @valid_date");
            // 已终止的订单（order_status 3）只在 orderStop 为非 "0" 的值时计入
            if (!has("orderStop") || conditions["orderStop"].ToObject<string>().Trim() == "0") sqlWhere.Append(" AND m.order_status <> 3");
            // Any operator other than "1001" is restricted to the branches GetGrantBranch returns,
            // compared against the first four characters of branch_no; an empty grant list yields
            // 1=2, so no rows come back.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                sqlWhere.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND left(m.branch_no,4) IN(" + grantBranch + ")");
            }
            return string.Format(sql, sqlWhere.ToString());
        }

        protected override string GetDefaultSort()
        {
           return "item_no asc";
        }

        /// <summary>
        /// Builds one parameter for each filter that GetSqlString added, using the same
        /// key-present-and-non-empty test; orderStop gets none because it only changes the SQL
        /// text.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>() ;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                // Lower bound used when beginDate is non-empty but converts to null.
                var begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begintime != null)
                {
                    begin = (DateTime)begintime;
                }
                param.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                var end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime != null)
                {
                    // An end date of today or later is replaced by the supplied time when there is
                    // one. Otherwise the end date is moved to 23:59:59 of that day, so records
                    // from the whole day pass the <= comparison; for example, a past end date at
                    // midnight becomes that day at 23:59:59.
                    if (DateTime.Compare((DateTime)endTime, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = (DateTime)time;
                    }
                    else
                    {
                        var curDate = ((DateTime)endTime).AddHours(23).AddMinutes(59).AddSeconds(59);
                        end = (DateTime)curDate;
                    }

                }
                param.Add(new SqlParameter("@endDate", end));
            }


            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))  //供应商
            {
                // Trimmed value plus %, so "S00" becomes "S00%" and matches every supplier number
                // starting with S00.
                param.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))  //采购单号
            {
                param.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))  //款号
            {
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))  //商品类别
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("valid_date") && !string.IsNullOrEmpty(conditions["valid_date"].ToObject<string>().Trim()))   //请购日期
            {
                var validDate = conditions["valid_date"].ToObject<DateTime?>();
                if (validDate != null)
                {
                    var curDate = ((DateTime)validDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    validDate = curDate;
                }
                param.Add(new SqlParameter("@valid_date", validDate));
            }

            return param;

        }
    }
}
