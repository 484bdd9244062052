/*
 * Overrides BaseReportAppService to supply the SQL, sum expressions, parameters and default sort
 * for a report of special stored-value grants: a.value_type '1' rows whose save record has
 * oper_type '4' and specsav_flag '2'. GetSqlString and GetParams read the same condition keys with
 * the same non-blank test, so each @name written into the WHERE text gets a SqlParameter; changing
 * one method without the other leaves a placeholder undeclared. Permission filters apply to every
 * operator except "1001". They combine GetGrantBranch output, card-type grants from
 * IVipSettingService and the vip_otherbranch_qty system setting.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveSendQueryAppService : BaseReportAppService<RptSpecSaveSendQueryDTO>
    {
        /// <summary>
        /// Source of the card-type grant list used by the permission filter; the constructor
        /// creates it, so each service instance has its own VipSettingService.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptSpecSaveSendQueryAppService() {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 根据查询条件获取查询数据的SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // One row per special stored-value record a, joined to its member c, its save record d
            // and d's branch bd; the left join to e keeps cards whose type has no type row. The
            // outer apply takes at most one payment flow for the save record and one payment name
            // for its pay_way, so several payments still give a single row. valid_amt counts a
            // null deduction as 0, e.g. acc_num 10 with dec_num null gives 10. {0} receives the
            // whole WHERE clause.
            string mainSql = @"SELECT 
                                card_type = e.[type_name],
	                            a.card_id,   
                                c.card_no,   
                                dbo.fn_getName_Tel_Show('0',c.vip_name) as vip_name,
	                            a.acc_num, 
	                            a.real_num,    
	                            isnull(a.dec_num,0) as dec_num, 
	                            valid_amt = a.acc_num - isnull(a.dec_num,0),
	                            isnull(a.last_num,0) as last_num, 
	                            a.last_date, 
	                            check_flag=(case a.check_flag when 'C' then '类别' when 'B' then '品牌' when 'I' then '商品' when 'J' then '计次' else '' end),
	                            a.check_items,
	                            p.pay_name,
	                            d.ope_date,
	                            d.branch_no,
	                            bd.branch_name,
	                            card_status=(case c.card_status when '0' then '正常' when '2' then '挂失' when '3' then '作废' when '4' then '黑名单' when '5' then '无效' else '' end),
	                            dbo.fn_getName_Tel_Show('1',c.mobile) as mobile,
                                a.start_date,
                                a.end_date
                            FROM t_rm_vip_specsav a with(nolock)
                            inner join t_rm_vip_info c with(nolock) on a.card_id = c.card_id
                            inner join t_rm_vip_savelist d with(nolock) on a.savelist_flowno = d.flow_no
                            inner join t_bd_branch_info bd with(nolock) on d.branch_no = bd.branch_no
                            left join t_rm_vip_type e with(nolock) on e.[type_id] = c.card_type
                            outer apply (
	                            SELECT TOP 1 flow_no, pay_way, pay_name=(SELECT TOP 1 pay_name FROM t_bd_payment_info with(nolock) WHERE pay_way=t_rm_payflow.pay_way) FROM t_rm_payflow WHERE t_rm_payflow.flow_no = a.savelist_flowno
                            ) p
                            {0}";
            // The fixed filter goes in first, so strWhere is never empty and the final query
            // always has a WHERE clause; every later fragment starts with AND to chain onto it.
            StringBuilder strWhere = new StringBuilder();
            //必须条件
            strWhere.Append(" AND d.oper_type = '4' and a.value_type='1' and d.specsav_flag = '2' ");
            //查询条件
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // @beginDate is filled by GetParams under the same key test, which falls back to a
                // far-past floor when the text does not parse to a date.
                strWhere.Append(" AND d.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // @endDate may be the supplied time rather than the end of the day; see GetParams.
                strWhere.Append(" AND d.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends % to these values, so the LIKE filters are prefix matches:
                // card_id "12" becomes "12%".
                strWhere.Append(" AND c.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters the member's own branch c, while oper_branch_no below filters
                // the branch of the save record d.
                strWhere.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_branch_no") && !String.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.branch_no LIKE @oper_branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sale_man key filters d.item_no through a parameter named @sale_id, the name
                // GetParams gives it.
                strWhere.Append(" AND d.item_no LIKE @sale_id");
            }
            //权限处理
            if (currentOperId != "1001")
            {
                // Operator "1001" skips every permission filter in this block. For the others,
                // grantBranch is a ready-made list that is concatenated into IN(...) text, not
                // passed as a parameter.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // An empty grant becomes IN(NULL), which matches no row, so the branch subqueries
                // below return nothing instead of producing invalid SQL.
                string grantBranchList = String.IsNullOrEmpty(grantBranch) ? "NULL" : grantBranch;
                // With sale_flag true, rows are limited to members whose sale_id equals
                // @sale_flag_id, and the card-type and member-branch rules in the else branch are
                // skipped. The save-branch block further down still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strWhere.Append(" and( c.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    // grantVip is a card-type list, also concatenated into IN(...); when it is
                    // non-empty it wins over branch grants in both login cases.
                    string grantVip = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Head office "0000" with area login checks card types first, then the first
                    // four characters of the member branch against the grant, and otherwise adds
                    // 1=2, which makes the report empty. Head office without area login gets no
                    // member restriction here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!String.IsNullOrEmpty(grantVip))
                        {
                            strWhere.Append(" and c.card_type in (" + grantVip + ") ");
                        }
                        else if (!String.IsNullOrEmpty(grantBranch))
                        {
                            strWhere.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            strWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!String.IsNullOrEmpty(grantVip))
                        {
                            strWhere.Append(" and c.card_type in (" + grantVip + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // For branch trade type "1", a member counts if its four-character
                            // branch prefix is a granted branch or a branch whose branch_header is
                            // granted. IsVipOnly "0" also admits rows whose save branch has
                            // isviponly '0'. IsVipOnly must be present in conditions here, because
                            // the indexer throws KeyNotFoundException for a missing key.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // grantBranchList is placed in IN(...), so it may hold one value,
                                // several values, or NULL when nothing is granted.
                                strWhere.Append(" AND ( bd.isviponly='0' or left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header IN(" + grantBranchList + ") or (trade_type = '1' and branch_no IN(" + grantBranchList + ")) ) )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header IN(" + grantBranchList + ") or (trade_type = '1' and branch_no IN(" + grantBranchList + ")) )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly "0" keeps only save branches with
                            // isviponly '0'. Any other value requires isviponly '1' and the
                            // member's full branch_no in the grant list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                strWhere.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                strWhere.Append(" AND bd.isviponly='1'");
                                strWhere.Append(" AND c.branch_no IN(" + grantBranchList + ")");
                            }
                        }
                    }
                }
                // This test reduces to: any branch other than "0000", or "0000" with area login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // The save branch itself is restricted when vip_otherbranch_qty is "0", which
                    // is also the default passed when the setting is unset, or when IsVipOnly is
                    // "1". Otherwise records saved at non-granted branches stay visible.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!String.IsNullOrEmpty(grantBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // Trade type "1" widens the grant to branches whose branch_header
                                // is granted, compared on the first four characters of
                                // d.branch_no.
                                strWhere.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header IN(" + grantBranch + ") or (trade_type = '1' and branch_no IN(" + grantBranch + ")) )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(d.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            // No granted branch means no rows.
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            //SQL替换
            string strSqlWhere = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            // strWhere always holds the fixed filter, so strSqlWhere is " WHERE 1=1 AND ..." and
            // replaces {0} in mainSql.
            string reSql = string.Format(mainSql, strSqlWhere);

            return reSql;
        }


        /// <summary>
        /// 求和SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The sums use the same aliases as the numeric columns of the main query, so each
            // total lines up with its row column.
            return @"SUM(acc_num) AS acc_num,
                    SUM(real_num) AS real_num,
                    SUM(dec_num) AS dec_num,
                    SUM(valid_amt) AS valid_amt,
                    SUM(last_num) AS last_num";
        }

        /// <summary>
        /// 组合查询参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds parameters under the same key tests GetSqlString uses, so each date, card,
            // branch, operator and sale_man placeholder it emits gets a value.
            List<SqlParameter> outlist = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that parses to null falls back to a far-past floor instead of being
                // dropped, because the SQL already refers to @beginDate.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) dateBegin = beginDate.Value;
                outlist.Add(new SqlParameter("@beginDate", dateBegin));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dateEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is capped at time when time is given. An
                    // earlier date is stretched to 23:59:59 of that day, so a date given at
                    // midnight includes the whole day. A null parse keeps the far-future ceiling.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dateEnd = time.Value;
                    }
                    else
                    {
                        dateEnd = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                outlist.Add(new SqlParameter("@endDate", dateEnd));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The value is trimmed and a trailing % is added, so " 12 " becomes "12%", a
                // prefix match.
                outlist.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_branch_no") && !String.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@oper_branch_no", conditions["oper_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Named @sale_id although it comes from sale_man, so that it matches the
                // placeholder in GetSqlString.
                outlist.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // Reads sale_flag as bool?, so a JSON null gives no parameter. The parameter is added
            // whenever sale_flag is true, even for operator "1001", whose SQL does not refer to
            // it.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"] != null && conditions["sale_flag"].ToObject<bool?>() == true)
            {
                JToken saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"] : null;
                // A missing sale_id becomes an empty string, so the filter then compares c.sale_id
                // with ''.
                outlist.Add(new SqlParameter("@sale_flag_id", saleId == null ? "" : saleId.ToString()));
            }
            return outlist;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Groups rows by card, with the earliest save first.
            return "card_id ASC,ope_date ASC";
        }
    }
}
