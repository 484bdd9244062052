/*
 * Builds the wholesale summary report, one row per approved wholesale sheet of type SO or RI, with
 * its customer name, work date, net quantity and net amount. GetSqlString puts optional date,
 * branch and customer filters plus operator-based branch restrictions into the template's single
 * placeholder. GetParams creates the parameters for the optional filters under the same
 * present-and-non-blank test, so text and parameters stay in step. GetDefaultSort names sheet_no
 * as the default order.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 商品批发汇总查询
    /// </summary>
    public class RptWholesaleItemClsQuerySheetSummaryMAppservice : BasePhoneReportAppService<RptWholesaleItemClsQuerySheetSummaryMDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Detail lines first pass through t_bd_item_combsplit: where an item has a split row
            // whose combined item has combine_sta 4, quantity is divided and price multiplied by
            // that row's item_qty, e.g. 12 units at 2 with item_qty 6 become 2 at 12, keeping the
            // amount at 24; without such a row both stay unchanged. SO lines count positive and RI
            // lines negative. supcust_name takes one name from t_bd_supcust_info with flag C for
            // the sheet's customer.
            string tpl = @"
                             
             SELECT   c.sheet_no, convert(varchar(10),c.work_date,120) as work_date,
                                supcust_name=( SELECT top 1 sup_name FROM t_bd_supcust_info WHERE  c.supcust_no=supcust_no and  supcust_flag='C'),
                               sum(case c.trans_no when 'SO' then b.real_qty else b.real_qty*-1 end) as real_qty,---销售数量  
		                        sum(case c.trans_no when 'SO' then b.real_qty * b.valid_price  else b.real_qty * b.valid_price*-1 end ) as sub_amt  --销售金额	   
                             FROM  
            (
            select  w.real_qty/ISNULL(( select top 1 t.item_qty 
            from t_bd_item_combsplit t 
            left join t_bd_item_info i on t.comb_item_no = i.item_no 
            where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty,
            w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,
            w.sheet_no
            from t_wm_sheet_detail w
            ) b, t_wm_sheet_master c 
             WHERE 1=1  AND b.sheet_no = c.sheet_no  AND  (c.trans_no = 'SO' or c.trans_no = 'RI')  AND c.approve_flag='1'             
            {0}
              group by c.sheet_no,c.voucher_no,c.branch_no,c.branch_no,c.oper_id,c.oper_date,
                                           c.confirm_man,c.work_date,c.supcust_no,c.memo
                          ";

            StringBuilder sbCondition = new StringBuilder();
            // Only keys with a non-blank value add a clause; GetParams uses the same test, so each
            // @name here has a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND c.branch_no like @branch_no");
            // isnull turns a missing customer number into an empty string for LIKE; the parameter
            // carries no %, so it matches the exact value unless the value itself holds wildcards.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND (isnull(c.supcust_no,'') like @sup_no)");

            // The granted branch text goes into the SQL text itself, not as a parameter, and is
            // compared with the first four characters of c.branch_no.
            string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction. Other operators at a branch see, if it is
            // a branch header, the branches under it plus itself when its trade_type is 1,
            // otherwise only their own branch; with no granted branches the clause 1=2 returns
            // nothing.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbCondition.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoStr + " or (trade_type = '1' and branch_no =" + branchNoStr + ") )");
                        }
                        else
                        {
                            sbCondition.Append(" AND left(c.branch_no,4)=" + branchNoStr);
                        }
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //省公司管理员 
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        // Area login at 0000 is limited to the granted branches, excluding any
                        // with trade_type 1.
                        sbCondition.Append(" AND left(c.branch_no,4) IN(" + branchNoStr + ")");
                        sbCondition.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        // Plain 0000 login sees every branch except those with a header other than
                        // 0000 or trade_type 1; branchNoStr only decides between this clause and
                        // 1=2.
                        sbCondition.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }
                }
            }

            // The built conditions fill the single {0} placeholder ahead of the GROUP BY.
            string sql = string.Format(tpl, sbCondition);

            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that converts to no value falls back to the start of 1900, which
                // sets no practical lower limit.
                DateTime? dtBeginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginTime.HasValue)
                    beginDate = dtBeginTime.Value;
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEndTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // A midnight end date is extended to 23:59:59 of that day so the whole day's
                // sheets are included; an end with a time is used as given, and one that converts
                // to no value falls back to year 9999.
                if (dtEndTime.HasValue)
                    endDate = dtEndTime.Value.TimeOfDay == TimeSpan.Zero ? dtEndTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59) : dtEndTime.Value;
                paramList.Add(new SqlParameter("@endDate", endDate));
            }
            // The appended % makes the branch filter a prefix match.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            return paramList;
        }

        /// <summary>
        /// Sorts by sheet number.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no";
        }
    }
}
