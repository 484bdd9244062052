/*
 * Builds the SQL and the parameters for a report of payment-flow rows, joined to branch and
 * operator names, with payment and sale-type codes turned into labels. GetSqlString picks one of
 * two base queries by the other filter, appends one clause per filled-in filter that names an
 * @parameter, then appends branch-permission clauses. GetParams creates those same parameters
 * under identical key tests, so the two methods have to change together. Rows whose flow number
 * appears in t_vip_certbags_flow are excluded in both query forms. GetSumSqlString and
 * GetDefaultSort supply the totals expression and the default ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 
    /// 异常付款方式明细表
    /// 
    /// </summary>
    public class RptPayFlowNotTradeAppService : BaseReportAppService<RptPayFlowNotTradeDTO>
    {
        /// <summary>
        /// Returns finished query text. Clauses gathered in whereStr are formatted into the {0}
        /// slot at the end of whichever base query was chosen. Only parameter names appear in the
        /// text; their values come from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Default query. The leading 1=1 lets every appended clause begin with AND. For
            // pay_name, MOY gets the fixed cash receipts and payments label; any other code looks
            // up its name among payment methods with pay_flag '1', so an unflagged code shows
            // NULL. The scalar subquery has no TOP, so it needs at most one flagged row per
            // pay_way. sell_way codes C, B and D become gift, return and change labels; anything
            // else, NULL included, is labelled as a sale.
            string SqlStr = @"SELECT 
         t_rm_payflow.branch_no,
         t_bd_branch_info.branch_name,
         t_rm_payflow.flow_no,   
         t_rm_payflow.sale_amount,
         t_rm_payflow.pay_amount,   
         t_rm_payflow.oper_date,   
         t_rm_payflow.oper_id,
         t_sys_operator.oper_name,
		 pay_name = (case  pay_way when 'MOY' then '现金收支' else (select pay_name from t_bd_payment_info where pay_flag = '1' and pay_way = t_rm_payflow.pay_way ) end ),
         sell_way =( case sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) , 
         t_rm_payflow.memo
        FROM  t_rm_payflow 
        left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_payflow.branch_no
        left join t_sys_operator on t_sys_operator.oper_id=t_rm_payflow.oper_id
        where 1=1 and not exists (select 8 from t_vip_certbags_flow where t_rm_payflow.flow_no=t_vip_certbags_flow.flow_no) {0}";
            // Collects optional filter clauses. Each clause starts with a space and AND, so any
            // combination of them can follow either base query.
            StringBuilder whereStr = new StringBuilder();
            //other 异常条件（other为ALL不带条件，另外结果需要新增付款方式名称列）
            if (conditions.ContainsKey("other") && !string.IsNullOrEmpty(conditions["other"].ToObject<string>().Trim()))
            {
                //异常条件
                if (conditions["other"].ToObject<string>().Trim() == "other")
                {
                    // Exception mode keeps only payment rows whose flow number has no sale flow,
                    // whose pay_way is not a flagged payment method, and whose flow number is not
                    // a stored-value card top-up in t_rm_vip_savelist. Because these pay ways are
                    // never flagged, the name lookup drops the pay_flag test and takes TOP(1), so
                    // a code listed more than once still yields one name. The closed condition
                    // group lets the appended clauses start with AND.
                    SqlStr = @"select 
        t_rm_payflow.branch_no,
         t_bd_branch_info.branch_name,
         t_rm_payflow.flow_no,   
         t_rm_payflow.sale_amount,
         t_rm_payflow.pay_amount,   
         t_rm_payflow.oper_date,   
         t_rm_payflow.oper_id,
         t_sys_operator.oper_name,
		 pay_name = (case  pay_way when 'MOY' then '现金收支' else (select top(1) pay_name from t_bd_payment_info where  pay_way = t_rm_payflow.pay_way ) end ),
         sell_way =( case sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) , 
         t_rm_payflow.memo
         from t_rm_payflow 
         left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_payflow.branch_no
         left join t_sys_operator on t_sys_operator.oper_id=t_rm_payflow.oper_id
         where 
         (flow_no not in 
         (select flow_no from t_rm_saleflow)
         and pay_way not in (
         select pay_way from t_bd_payment_info where pay_flag='1' 
         )
         and flow_no not in 
         (
         select flow_no from t_rm_vip_savelist where oper_des='储值卡充值'
         )  )  
         and not exists (select 8 from t_vip_certbags_flow where t_rm_payflow.flow_no=t_vip_certbags_flow.flow_no) 
        {0}";
                }
                else
                {
                    // Any other non-blank value, ALL included, keeps the default query and limits
                    // it to flagged payment methods plus MOY. A missing or blank other key adds no
                    // payment-method restriction.
                    whereStr.Append(" AND ((t_rm_payflow.pay_way in (select pay_way from t_bd_payment_info where pay_flag = '1')) OR (t_rm_payflow.pay_way = 'MOY')) ");
                }
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive; GetParams has already widened a midnight end
                // date to 23:59:59.
                whereStr.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND t_rm_payflow.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // The single @vip_no parameter is used twice, matching either the card number or
                // the card id by prefix.
                whereStr.Append(" AND (t_rm_payflow.card_no LIKE @vip_no OR t_rm_payflow.card_id LIKE @vip_no)");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND t_rm_payflow.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way and pay_way are exact matches, which is why their parameters carry no %
                // wildcard.
                whereStr.Append(" AND t_rm_payflow.sell_way = @sell_way");
            }
            //付款方式
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND t_rm_payflow.pay_way = @pay_way");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This filter works through the left-joined branch table. A payment row with no
                // matching branch has a NULL class, so it drops out once this filter is set.
                whereStr.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            //机号
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Takes characters 5 to 8 of the flow number (the till number, as the other pay-flow
                // reports read it) and matches them by prefix against the machine number.
                whereStr.Append(" AND RIGHT(LEFT(t_rm_payflow.flow_no,8),4) LIKE @pos_no");
            }
            //支付卡号
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                // Prefix match on the card used for payment, with the pattern built in GetParams.
                whereStr.Append(" AND t_rm_payflow.pay_card LIKE @pay_card");
            }

            // The literal operator id tested below and any operator the grant service marks as
            // super-granted skip every branch restriction. Everyone else gets exactly one of the
            // clauses below, chosen by login branch and area flag.
            bool superGrant_flag = _grantSrv.SuperGrant_flag(currentOperId);
            // The returned text is spliced straight into the SQL, so it has to fit the clause it
            // lands in: a single value after = for a branch login, a comma list inside IN(...) for
            // an area login. An empty string means no granted branches.
            string grantStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001" && superGrant_flag == false)
            {
                //非总店
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        //单点
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees rows whose first four branch characters belong
                            // to any branch it heads, plus its own code when that branch has
                            // trade_type '1'.
                            whereStr.Append(" AND left(t_rm_payflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantStr + " or (trade_type = '1' and branch_no =" + grantStr + ") )");
                        }
                        else
                        {
                            // Other branch logins see only rows whose first four branch characters
                            // equal the granted code, so longer codes sharing those characters are
                            // included.
                            whereStr.Append(" AND left(t_rm_payflow.branch_no,4)=" + grantStr);
                        }
                    }
                    else
                    {
                        // With no granted branch, 1=2 is never true, so the report returns no rows
                        // at all rather than every row.
                        whereStr.Append(" AND 1=2");
                    }
                }
                //分部登录
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        // An area login is limited to the granted list, and the next clause
                        // removes trade_type '1' branches even when they are in that list.
                        whereStr.Append(" AND left(t_rm_payflow.branch_no,4) IN(" + grantStr + ")");
                        //查询条件禁止事务所
                        whereStr.Append(" AND left(t_rm_payflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
                //总部
                else if (currentBranchNo == "0000")
                {
                    // Reached only for a 0000 login without area login. grantStr is checked for
                    // emptiness but not inserted; rows stay unless their branch is under a header
                    // other than 0000 or has trade_type '1'. Branch codes absent from
                    // t_bd_branch_info are kept.
                    if (!string.IsNullOrEmpty(grantStr))
                    {
                        whereStr.Append(" AND left(t_rm_payflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
            }

            // A leading space separates the clauses from the base query; with no clauses, the {0}
            // slot becomes empty.
            string where = whereStr.Length > 0 ? string.Format(" {0}", whereStr.ToString()) : "";

            // string.Format fills {0}; any other brace added to the SQL text would be read as a
            // format item.
            string resultStr = string.Format(SqlStr, where);

            return resultStr;
        }

        /// <summary>
        /// Totals sum pay_amount only; sale_amount is not aggregated.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(pay_amount) AS pay_amount";
        }

        /// <summary>
        /// Sorting by flow_no orders by date, then till number, then serial, following the flow
        /// number layout.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParamArr = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound, used only if the conversion yields null.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (_beginDate != null)
                {
                    beginDate = _beginDate.Value;
                }
                sqlParamArr.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var _endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (_endDate != null)
                {
                    // An end date of today or later is capped at time when one is supplied; with
                    // time null, it falls through to the checks below.
                    if (_endDate.Value.Date.CompareTo(DateTime.Now.Date) >= 0 && time != null)//当天查询时，分片查询到查询当时的时间，以便于验证是否结账
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Unlike the order reports, an end date that already carries a time of day
                        // is kept as given. An end of 18:30 stays 18:30, while midnight becomes
                        // 23:59:59 of the same day.
                        if (_endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            endDate = _endDate.Value;
                        }
                        else
                        {
                            endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                sqlParamArr.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix patterns: the trimmed value plus %, so a branch filter 01 matches 0101
                // and 0102 through the LIKE clause.
                sqlParamArr.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // No wildcard here, because GetSqlString compares sell_way with =; the same holds
                // for pay_way below.
                sqlParamArr.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            //付款方式
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //机号
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The pattern is matched against the four till characters of flow_no, so 01
                // selects any till code beginning 01.
                sqlParamArr.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            //支付卡号
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@pay_card", conditions["pay_card"].ToObject<string>().Trim() + "%"));
            }

            // Returns an empty list when no filter is set.
            return sqlParamArr;
        }
    }

    /// <summary>
    /// Row shape of this report. pay_name and sell_way hold the labels computed in the SQL, not the
    /// raw codes, and sale_amount and pay_amount come straight from the payment flow.
    /// </summary>
    public class RptPayFlowNotTradeDTO : BaseReportDTO
    {
        /// <summary>
        /// 
        /// 机构代码
        /// 
        /// </summary>		
        public string branch_no
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 机构名称
        /// 
        /// </summary>		
        public string branch_name
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 前8位日期，中间4位机号，后8位流水号
        /// 
        /// </summary>		
        public string flow_no
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 业务日期
        /// 
        /// </summary>		
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 应付金额
        /// 
        /// </summary>		
        public decimal? sale_amount
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 实付金额
        /// 
        /// </summary>		
        public decimal? pay_amount
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 付款名称
        /// 
        /// </summary>		
        public string pay_name
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 业务类型
        /// 
        /// </summary>		
        public string sell_way
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 操作员
        /// 
        /// </summary>		
        public string oper_id
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 操作员
        /// 
        /// </summary>		
        public string oper_name
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 备注
        /// 
        /// </summary>		
        public string memo
        {
            get;
            set;
        }
    }
}
