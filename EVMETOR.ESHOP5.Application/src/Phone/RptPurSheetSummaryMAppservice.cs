/*
 * Builds a phone purchase report that lists approved sheets whose trans_no is PI or RO, one row
 * per sheet with its date, supplier name, net quantity and net amount. GetSqlString fills the {0}
 * slot of the SQL text with filters for date, branch and supplier, plus a branch-access clause
 * chosen from the operator and branch codes. GetParams supplies the matching @ parameters under
 * the same key tests, so the two methods must stay in step. GetDefaultSort orders rows newest
 * first, and RptPurSheetSummaryMDTO receives the selected columns by name.
 */
using System.Collections.Generic;
using System.Data.SqlClient;


using Newtonsoft.Json.Linq;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    ///  手机报表查询   采购流水表
    /// </summary>
    public class RptPurSheetSummaryMAppservice : BasePhoneReportAppService<RptPurSheetSummaryMDTO>
    {
        /// <summary>
        /// 生成SqlText
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The derived table b rescales each detail line by the item_qty of the first split row
            // whose combined item has combine_sta '4', or by 1 when there is none. It divides the
            // quantity by that value and multiplies the price by it, so the amount does not
            // change: 12 units at 2 with item_qty 6 become 2 units at 12, still 24. PI lines count
            // as positive and RO lines as negative. The supplier name comes from the first
            // t_bd_supcust_info row with supcust_flag 'S'.
            string sqlText = @"
                             
             SELECT   c.sheet_no, convert(varchar(10),c.work_date,120) as work_date,
                                supcust_name=( SELECT top 1 sup_name FROM t_bd_supcust_info WHERE  c.supcust_no=supcust_no and  supcust_flag='S'),
                               sum(case c.trans_no when 'PI' then b.real_qty else b.real_qty*-1 end) as real_qty,---采购数量  
		                        sum(case c.trans_no when 'PI' then b.real_qty * b.valid_price  else b.real_qty * b.valid_price*-1 end ) as sub_amt  --采购金额	   
                             FROM  
            (
            select  w.real_qty/ISNULL(( select top 1 t.item_qty 
            from t_bd_item_combsplit t 
            left join t_bd_item_info i on t.comb_item_no = i.item_no 
            where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty,
            w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,
            w.sheet_no
            from t_pm_sheet_detail w WITH (NOLOCK)
            ) b, t_pm_sheet_master c WITH (NOLOCK)
             WHERE 1=1  AND b.sheet_no = c.sheet_no  AND  (c.trans_no = 'PI' or c.trans_no = 'RO')  AND c.approve_flag='1'             
            {0}
              group by c.sheet_no,c.voucher_no,c.branch_no,c.branch_no,c.oper_id,c.oper_date,
                                           c.confirm_man,c.work_date,c.supcust_no,c.memo
                          ";



            // 拼条件
            StringBuilder sbWhere = new StringBuilder();
            // Each clause is added under exactly the test GetParams uses to add its parameter. If
            // the two drift apart, the query names a parameter that is not supplied, or a
            // parameter is supplied that the query never uses.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.work_date <= @endDate ");
            }

            // GetParams appends % to the branch code, so this matches every branch whose code
            // starts with it.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.branch_no like @branch_no");
            }

            // isnull turns a missing supplier into an empty string before the match. GetParams
            // adds no wildcard here, so the whole code is compared unless the caller sends %
            // itself.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (isnull(c.supcust_no,'') like @supcust_no)");
            }

            //权限判断
            string result = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no access clause at all. For any other operator, an empty result
            // from GetGrantBranch leads to 1=2, which matches no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        if (IsBranchHeader(currentBranchNo))//如果为分店账号则查询多门店数据
                        {
                            // result is spliced into the SQL text as is, not passed as a
                            // parameter, so it must arrive as a ready SQL literal. A row passes
                            // when the first four characters of its branch_no name a branch whose
                            // branch_header is result, or name result itself when that branch has
                            // trade_type 1.
                            sbWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + result + " or (trade_type = '1' and branch_no =" + result + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(c.branch_no,4)=" + result);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");  //无任何权限
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Under area login, result is used as the list inside IN, and branches
                        // with trade_type 1 are then removed from it.
                        sbWhere.Append(" AND left(c.branch_no,4) IN(" + result + ")");
                        sbWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2"); //没有任何权限
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(result))//总公司账号
                    {
                        // Here result only decides between this clause and 1=2; its value is not
                        // used. A row is dropped when its branch is listed with a header other
                        // than 0000 or with trade_type 1.
                        sbWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2"); //没有任何权限
                    }
                }
            }

            //拼接sql语句
            string strSql = string.Format(sqlText, sbWhere);

            return strSql;
        }


        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token does not convert to a date, the fixed early date set below stays,
                // so the lower bound admits every row.
                DateTime? reqDate1 = conditions["beginDate"].ToObject<DateTime?>();
                DateTime hBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (reqDate1 != null)
                {
                    hBeginDate = (DateTime)reqDate1;
                }
                sqlParams.Add(new SqlParameter() { ParameterName = "@beginDate", Value = hBeginDate });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? reqDate2 = conditions["endDate"].ToObject<DateTime?>();
                // The fallback here is a far-future date, so in practice there is no upper bound.
                DateTime hEndDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (reqDate2 != null)
                {
                    // Unlike the other reports, the date is not clamped to now. A date-only end
                    // becomes 23:59:59 of that day; a value with a time part is used as sent.
                    hEndDate = ((DateTime)reqDate2).TimeOfDay == TimeSpan.Zero ? ((DateTime)reqDate2).AddHours(23).AddMinutes(59).AddSeconds(59) : (DateTime)reqDate2;
                }
                sqlParams.Add(new SqlParameter() { ParameterName = "@endDate", Value = hEndDate });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The code is trimmed and given a trailing %, so 0001 becomes 0001% for the LIKE
                // prefix match.
                sqlParams.Add(new SqlParameter() { ParameterName = "@branch_no", Value = conditions["branch_no"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter() { ParameterName = "@supcust_no", Value = conditions["supcust_no"].ToObject<string>().Trim() });
            }

            return sqlParams;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // work_date is selected as a ten-character yyyy-mm-dd string (style 120), so sorting
            // it as text gives the same order as sorting by date.
            return "work_date desc"; //排序
        }
    }

    /// <summary>
    /// Row shape of the report. Each property name matches a column alias in the SQL, and the sums
    /// are decimal? so that a NULL from the database can be held.
    /// </summary>
    public class RptPurSheetSummaryMDTO : BasePhoneReportDTO
    {
        public string sheet_no { get; set; }

        public string supcust_name { get; set; }

        public string work_date { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? sub_amt { get; set; }

    }
}
