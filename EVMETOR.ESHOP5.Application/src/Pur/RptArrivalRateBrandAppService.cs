/*
 * Builds an arrival-rate report for approved purchase orders grouped by item brand, summing the
 * ordered and received quantities and amounts of order lines whose item carries that brand.
 * GetSqlString returns the grouped query with a WHERE clause made of the join conditions and the
 * optional filters. GetParams supplies a parameter for each filter under the same presence test.
 * GetSumSqlString totals the numeric columns and GetDefaultSort orders by brand. The two filter
 * lists must stay in step, because each @name in the SQL needs its parameter.
 */
using Quartz.Impl.AdoJobStore;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptArrivalRateBrandAppService : BasePurchaseReportAppService<RptArrivalRateBrandDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The SELECT sits inside parentheses after an SQL line comment, which ends at its
            // newline and does not affect the query. Per brand, real_rat is summed order_qty
            // divided by summed real_qty, and 0 when that sum is 0. unreal_qty is real_qty minus
            // order_qty as written. tax_amt takes valid_price as tax-inclusive, so 10 units at
            // 11.3 with tax 0.13 give 13.
            string sql1 = @"  --mainWith AS
                                    (
                                   SELECT   a.item_brand, 
                                            brand_name = dbo.fn_get_brand_name(a.item_brand),
                                            sum(t_pm_sheet_detail.real_qty) as real_qty,  
                                            sum(t_pm_sheet_detail.real_qty*t_pm_sheet_detail.valid_price) as real_amt,
                                            sum(t_pm_sheet_detail.order_qty) as order_qty,
                                            (case sum(t_pm_sheet_detail.real_qty) when 0 then 0
                                            else (sum(t_pm_sheet_detail.order_qty))/
                                            sum(t_pm_sheet_detail.real_qty)end) as real_rat,
                                            sum(t_pm_sheet_detail.order_qty*t_pm_sheet_detail.valid_price) as order_amt,
                                            sum(t_pm_sheet_detail.real_qty - t_pm_sheet_detail.order_qty) as unreal_qty, sum((t_pm_sheet_detail.real_qty-t_pm_sheet_detail.order_qty)*t_pm_sheet_detail.valid_price) as unreal_amt,--未到货金额
                                            sum(t_pm_sheet_detail.real_qty * t_pm_sheet_detail.valid_price * t_pm_sheet_detail.tax / (1 + t_pm_sheet_detail.tax)) as tax_amt, 
                                            sum(t_pm_sheet_detail.real_qty * (t_pm_sheet_detail.sale_price - t_pm_sheet_detail.valid_price)) as plus_amt
                                            FROM  t_bd_item_info a,  
                                              t_pm_sheet_detail,   
                                            t_pm_sheet_master
                                    {0}

                                    Group by   a.item_brand

                                    )

                           ";

            StringBuilder sb = new StringBuilder();
            // The tables are comma-joined, so these conditions are what link detail to master and
            // item; without them every row would pair with every other. They start with AND
            // because the clause is later prefixed with WHERE 1=1.
            sb.Append(@" AND ( t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no ) 
                             and ( a.item_no = t_pm_sheet_detail.item_no )  
                             and  ( t_pm_sheet_master.trans_no = 'PO') 
                             AND  ( t_pm_sheet_master.approve_flag='1')

                          ");
            //附加条件 begin
            //采购日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(@"  AND t_pm_sheet_master.work_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND t_pm_sheet_master.work_date <= @endDate ");
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand, item, sheet and branch filters are prefix matches because GetParams
                // appends % to each value.
                sb.Append(" AND a.item_brand LIKE @item_brand");
            }

            //款号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_pm_sheet_detail.item_no LIKE @item_no");
            }

            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_pm_sheet_master.sheet_no LIKE @sheet_no");
            }

            // A missing, empty or "0" orderStop excludes orders whose order_status is 3; any other
            // value keeps them.
            if (!conditions.Keys.Contains("orderStop") ||
            string.IsNullOrEmpty(conditions["orderStop"].ToObject<string>().Trim()) || conditions["orderStop"].ToObject<string>().Trim() == "0")
            {
                sb.Append(@" and t_pm_sheet_master.order_status <> 3  ");  //停用的订单不统计
            }

            //账号所属部门的相关条件


            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This branch filter and the granted-branch restriction below both apply together.
                sb.Append(" AND t_pm_sheet_master.branch_no like @branch_no");
            }

            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operators other than "1001" are limited to branches whose first four characters
            // appear in the granted list; an empty list appends 1=2, so no brand rows are
            // returned.
            if (currentOperId != "1001")
            {
                if (!String.IsNullOrEmpty(grantBranch))
                {
                    sb.Append(" AND left(t_pm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            //附加条件 end


            string condition = sb.Length > 0 ? string.Format(@" WHERE 1=1 {0}", sb.ToString()) : "";
            // {0} sits before GROUP BY, so the filters apply to detail lines before they are
            // summed per brand.
            string sql = string.Format(sql1, condition);
            return sql;
        }

        /// <summary>
        /// Sums the per-brand rows into one total; real_rat is absent because ratios do not add.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(plus_amt) AS plus_amt ,SUM(tax_amt) AS tax_amt,SUM(order_qty) AS order_qty,
                     SUM(order_amt) AS order_amt,SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt

                   ";
        }

        /// <summary>
        /// Every parameter mirrors a filter added by GetSqlString under the same
        /// key-present-and-non-empty test.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used only when beginDate is non-empty but converts to null.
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
                    // An end date of today or later becomes the supplied time when there is one;
                    // otherwise it is extended to 23:59:59 of that day, so the whole end day is
                    // included.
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



            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }



            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return param;
        }

        /// <summary>
        /// item_brand is one of the row aliases, so it can serve as the sort column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }
    }
}
