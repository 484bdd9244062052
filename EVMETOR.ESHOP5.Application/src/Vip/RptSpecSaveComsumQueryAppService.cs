/*
 * Builds the SQL text and parameters for a detail report of special-savings consumption records
 * from t_rm_vip_savelist, joined to branch, member and member-type tables. GetSqlString assembles
 * one WHERE clause from a fixed record filter, optional user filters and, for any operator other
 * than "1001", visibility rules driven by branch, area login, trade type and member settings.
 * GetParams supplies the @-parameters that the optional filters name. Both methods test each
 * optional key in the same way, so a filter's text and its parameter appear together, and a change
 * to one test must be repeated in the other. GetSumSqlString and GetDefaultSort give the totals
 * expression and the default ordering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumQueryAppService : BaseReportAppService<RptSpecSaveComsumQueryDTO>
    {
        /// <summary>
        /// Queried in GetSqlString for the card types the operator manages. Each report service
        /// instance creates its own concrete VipSettingService in the constructor.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Vip.Contract.IVipSettingService _sysVipSet;

        public RptSpecSaveComsumQueryAppService()
        {
            _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        /// <summary>
        /// Returns the detail query with its {0} slot filled by the WHERE clause. Each fragment
        /// starts with AND, so fragments chain after the leading 1=1 in the order they are
        /// appended. Values typed by the user go through @-parameters from GetParams. Values from
        /// the operator context and settings are spliced in as text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //明细
            string sqlMain = @"SELECT 
                                 a.card_id,
                                 c.card_no,
                                 card_type=d.[type_name],
                                 a.branch_no AS oper_branch_no,
                                 bd.branch_name AS oper_branch_name,
                                 a.oper_type,
                                 oper_name=(SELECT TOP 1 oper_name FROM t_sys_operator with(nolock) WHERE a.oper_id=oper_id),
                                 a.ope_date,
                                 a.flow_no,
                                 consum_amt=db_flag*a.consum_amt,
                                 a.oper_des,
                                 a.memo,
                                 dbo.fn_getName_Tel_Show('0',c.vip_name) as vip_name,
                                 branch_no = c.branch_no,
                                 branch_name = (SELECT branch_name FROM t_bd_branch_info with(nolock) WHERE branch_no = c.branch_no)
                            FROM t_rm_vip_savelist a with(nolock)
                            INNER JOIN t_bd_branch_info bd with(nolock) ON a.branch_no = bd.branch_no
                            INNER JOIN t_rm_vip_info c with(nolock) ON a.card_id=c.card_id
                            LEFT JOIN t_rm_vip_type d with(nolock) ON c.card_type=d.[type_id]
                           {0}";
            //条件SQL
            var condition = new StringBuilder();
            // This base filter is appended unconditionally: specsav_flag '1', a non-zero amount,
            // and either oper_type '5' or oper_type '4' with db_flag -1. SQL binds AND before OR,
            // so the bracket reads oper_type='5' or (oper_type='4' and db_flag=-1). The SELECT
            // multiplies consum_amt by db_flag, so a row with db_flag -1 shows its amount negated.
            condition.Append(" AND ISNULL(a.specsav_flag,'0')='1' AND ISNULL(a.consum_amt, 0) <> 0  AND (oper_type='5' or oper_type='4' and db_flag=-1) ");
            // An optional filter is added only when its key exists and its value is non-blank
            // after trimming. GetParams uses the identical test, so @beginDate exists exactly when
            // this text refers to it.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends a percent sign to these values, so every LIKE here is a prefix
                // match: a card_id entry 'AB1' matches any card id that starts with 'AB1'.
                condition.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters the member's own branch (c.branch_no). oper_branch_no below
                // filters the branch stored on the record (a.branch_no).
                condition.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.branch_no LIKE @oper_branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_id LIKE @oper_id");
            }

            //权限范围
            if (currentOperId != "1001")
            {
                //操作员权限对应的分店
                string grantBran = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // 业务员权限 开启则 只能查自己的销售明细
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // The visibility rules start here and apply only when currentOperId is not
                    // "1001". With sale_flag true, rows are limited to members whose c.sale_id
                    // equals the sale_id condition as text, with single quotes doubled so the
                    // value stays inside one literal. A missing sale_id key yields c.sale_id = ''.
                    // This path skips the ownership rules, but the visiting-branch rule further
                    // down still applies.
                    condition.AppendFormat(" and( c.sale_id = '{0}' ) ", Convert.ToString(conditions.ContainsKey("sale_id") ? conditions["sale_id"] : "").Replace("'", "''"));
                }
                else
                {
                    //归属管理类型
                    string mangeType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    //总部不仅可以查看 “归属门店” 也可查看“归属总店“(发卡分店总部)的会员
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        // This block runs for an area login at branch "0000". Managed card types
                        // take priority when the setting returns any; they are spliced into
                        // IN(...), so they must already be a SQL value list. Otherwise the granted
                        // branches are matched against the first four characters of c.branch_no,
                        // so 'ABCD01' compares as 'ABCD'. At "0000" without area login, no
                        // ownership filter is added at all.
                        if (!string.IsNullOrEmpty(mangeType))//归属管理类型
                        {
                            condition.Append(" and c.card_type in (" + mangeType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBran)) //操作员范围
                        {
                            condition.Append(" AND left(c.branch_no,4) IN(" + grantBran + ")");
                        }
                        else     //查不出数据
                        {
                            // 1=2 is always false, so an operator with neither managed types nor
                            // granted branches gets an empty report.
                            condition.Append(" AND 1=2");
                        }

                    }
                    else if (currentBranchNo != "0000")  //分店
                        if (!string.IsNullOrEmpty(mangeType))//归属管理类型
                        {
                            // This braceless if/else-if chain is the sole body of the preceding
                            // else-if and covers every branch other than "0000". Managed card
                            // types again take priority over the trade-type and IsVipOnly cases.
                            condition.Append(" and c.card_type in (" + mangeType + ") ");
                        }
                        else if (currentBranchTradeType == "1")  //连锁门店：能看辖区内所有门店创建和填写的会员
                        {
                            // For trade type "1", members qualify when the first four characters
                            // of their branch are a branch whose branch_header equals grantBran,
                            // or grantBran itself if that branch has trade_type '1'. grantBran
                            // sits after "=" here, so it must be a single SQL value for the text
                            // to parse. With IsVipOnly "0", records made at a branch with
                            // isviponly '0' are admitted as well. IsVipOnly is read without a
                            // ContainsKey check, so the key must be present.
                            condition.Append(conditions["IsVipOnly"].ToObject<string>().Trim() == "0" ? " AND ( bd.isviponly='0' or left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBran + " or (trade_type = '1' and branch_no =" + grantBran + ") ) )" : " AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBran + " or (trade_type = '1' and branch_no =" + grantBran + ") )");
                        }
                        else if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")  //独立门店：能看自己和(控设为非独立分店)门店创建或填写的会员
                        {
                            // Records made at any branch flagged isviponly '0' qualify, with no
                            // branch-list restriction.
                            condition.Append(" AND bd.isviponly='0'");
                        }
                        else   //独立门店： 会员可转店时可看到转过去的
                        {
                            // The record's branch must be flagged isviponly '1', and the member's
                            // full c.branch_no, not its four-character prefix, must be in the
                            // granted list.
                            condition.Append(" AND bd.isviponly='1'");  //自己是否独立
                            condition.Append(" AND c.branch_no IN(" + grantBran + ")");
                        }
                }
                //到店类型
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // This visiting-branch rule filters the record's branch a.branch_no. Its outer
                    // test reduces to: currentBranchNo is not "0000", or isAreaLogin is true. It
                    // therefore also follows the sale_flag path. It applies when
                    // vip_otherbranch_qty reads "0" or IsVipOnly is "1"; otherwise, records made
                    // at other branches stay visible.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1") //半独立：不能看他店的数据 ,独立时间店不能按门店维护时才把a.branch_no加到含，因为会员到他店消费
                    {
                        if (!string.IsNullOrEmpty(grantBran))
                        {
                            //连锁门店查看连锁门店消费记录
                            if (currentBranchTradeType == "1")
                            {
                                // Reuses the branch_header subquery, so records made at every
                                // branch under the same header count.
                                condition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBran + " or (trade_type = '1' and branch_no =" + grantBran + ") )");
                            }
                            else
                            {
                                condition.Append(" AND left(a.branch_no,4) IN(" + grantBran + ")");
                            }
                        }
                        else     //查不出数据
                        {
                            // With no granted branches, the always-false condition returns
                            // nothing.
                            condition.Append(" AND 1=2");
                        }
                    }
                }
            }

            //合并SQL
            var where = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            // string.Format fills the only brace pair in the SQL, the {0} slot.
            string mainSql = string.Format(sqlMain, where);
            return mainSql;
        }

        /// <summary>
        /// Totals sum the consum_amt column alias. That alias already carries the db_flag sign, so
        /// negated rows lower the total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(consum_amt) AS consum_amt";
        }

        /// <summary>
        /// Creates one parameter for each optional filter GetSqlString emitted, using the same key
        /// tests. time is an optional cut-off that replaces the end of day when the end date is
        /// today or later.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback start is used only if the non-blank text still converts to a null
                // DateTime.
                var beginOut = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginOut = beginDate.Value;
                }
                parms.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginOut));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endOut = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // If the end date is today or later and time is supplied, the upper bound
                    // becomes time. Otherwise the bound moves to 23:59:59 of the same day, so an
                    // end date given at midnight of day D covers records up to 23:59:59 on D.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endOut = time.Value;
                    }
                    else
                    {
                        endOut = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new System.Data.SqlClient.SqlParameter("@endDate", endOut));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing percent sign, which turns the LIKE in
                // GetSqlString into a prefix match.
                parms.Add(new System.Data.SqlClient.SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parms.Add(new System.Data.SqlClient.SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new System.Data.SqlClient.SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new System.Data.SqlClient.SqlParameter("@oper_branch_no", conditions["oper_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parms.Add(new System.Data.SqlClient.SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            return parms;
        }

        /// <summary>
        /// Newest records come first; records with the same ope_date are ordered by card_id.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "ope_date DESC,card_id ASC";
        }
    }
}
