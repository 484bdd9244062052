/*
 * Lists salesman change records for member cards: card and member data, the operator, the
 * operation time, and the old and new salesman of each flow row. GetSqlString builds optional
 * filters and, for operators other than 1001, a visibility scope from sale_flag, card types given
 * by the VIP setting service, or granted branches. GetParams supplies the parameters for those
 * filters, each under the same condition as its clause. The scope clauses are spliced in as text
 * and take no parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManQueryDetailAppService : BaseReportAppService<RptVipSaleManQueryDetailDTO>
    {

        /// <summary>
        /// Created in the constructor and used by GetSqlString to get the card types an operator
        /// may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipSaleManQueryDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner join keeps only members that have flow rows, one output row per flow. The
            // left joins keep a flow even when its old or new salesman, or the member's branch,
            // has no matching row, and the missing names then come back null.
            string sqlSTR = @"
					select 
						v.card_type ,
						type_name = dbo.fn_get_card_type_name(v.card_type) ,
						v.card_id ,
						v.card_no ,
						dbo.fn_getName_Tel_Show('0',v.vip_name) as vip_name ,
						v.birthday ,
						v.vip_add ,
						dbo.fn_getName_Tel_Show('1',v.vip_tel) as vip_tel ,
						dbo.fn_getName_Tel_Show('1',v.mobile ) as mobile,
						dbo.fn_get_branch_name(v.branch_no) as branch_name,
						dbo.fn_get_oper_name(rvm.oper_id) AS oper_name,
						rvm.oper_date,
						osm.sale_id as old_sale_id, osm.sale_name as old_sale_name,   
						sm.sale_id as new_sale_id, sm.sale_name as new_sale_name 
					from t_rm_vip_info as v 
					inner join t_rm_vip_saleman_flow as rvm on v.card_id = rvm.card_id 
					left join t_rm_saleman as sm on sm.sale_id = rvm.sale_id 
					left join t_rm_saleman as osm on osm.sale_id = rvm.old_saleId 
					left join t_bd_branch_info as bd on bd.branch_no = v.branch_no 
					where 1=1 {0} 
		";
            // Clauses are added in order and each begins with AND, so they can follow "1=1" in any
            // combination.
            StringBuilder whereSqlSTR = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND rvm.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND rvm.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // This filter tests the member record's own sale_id with a prefix match, not the
                // salesman on the flow row.
                whereSqlSTR.Append(" AND (v.sale_id LIKE @sale_man)");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND v.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND v.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND v.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND v.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND v.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND rvm.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND v.mobile LIKE @mobile");
            }
            // Keeps members whose branch has a branch_clsno that starts with the given value. The
            // correlated subquery checks the member's own branch row.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND v.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=v.branch_no and branch_clsno like @branch_clsno)");
            }
            // For operators other than 1001, the result is limited either to one salesman or to a
            // visibility scope built below.
            if (currentOperId != "1001")//超级管理员
            {
                // The grant text is spliced directly into the IN and equality clauses below, so
                // its form must fit those places.
                string branchInSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //独立管理看总部
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSqlSTR.Append(" and( sm.sale_id = @sale_id ) ");
                }
                else
                {
                    // When this returns a non-empty list, it is spliced into a card_type IN clause
                    // and takes priority over branch-based scoping.
                    string vipMcards = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    //超级管理员
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipMcards))
                        {
                            whereSqlSTR.Append(" and v.card_type in (" + vipMcards + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchInSql))
                        {
                            whereSqlSTR.Append(" AND left(v.branch_no,4) IN(" + branchInSql + ")");
                        }
                        else
                        {
                            whereSqlSTR.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipMcards))//独立管理优先
                        {
                            whereSqlSTR.Append(" and v.card_type in (" + vipMcards + ") ");
                        }
                        else if (currentBranchTradeType == "1")//连锁
                        {
                            // IsVipOnly is read without a ContainsKey check, so the key must be
                            // present on this path or a KeyNotFoundException is thrown. A value of
                            // 0 widens the branch-header scope to also admit members of any branch
                            // whose isviponly is 0.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // Members are visible when their branch has the granted branch as
                                // its header, or when it is a trade_type 1 branch equal to the
                                // granted one.
                                whereSqlSTR.Append(" AND ( bd.isviponly='0' or v.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchInSql + " or (trade_type = '1' and branch_no =" + branchInSql + ") ) )");
                            }
                            else
                            {
                                whereSqlSTR.Append(" AND v.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchInSql + " or (trade_type = '1' and branch_no =" + branchInSql + ") )");
                            }
                        }
                        else
                        {
                            // Outside trade type 1 and without a card-type list, IsVipOnly 0 shows
                            // members of every branch with isviponly 0. Any other value limits the
                            // result to isviponly 1 branches inside the granted list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//是否仅包含本店消费
                            {
                                whereSqlSTR.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                whereSqlSTR.Append(" AND bd.isviponly='1'");
                                whereSqlSTR.Append(" AND v.branch_no IN(" + branchInSql + ")");
                            }
                        }
                    }                  
                }
            }
            string strWhereSql = whereSqlSTR.Length > 0 ? string.Format(" {0}", whereSqlSTR.ToString()) : "";
            string sql = string.Format(sqlSTR, strWhereSql);
            return sql;
        }

        /// <summary>
        /// Returns null, so this report supplies no aggregate columns for its summary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// Each parameter is added under the same trimmed, non-empty test as its clause in
        /// GetSqlString, so the names in the query and the list stay paired.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtFrom = conditions["beginDate"].ToObject<DateTime?>();
                DateTime fromDate = new DateTime(1900, 1, 1, 0, 0, 0);// 开始日期
                if (dtFrom != null)
                {
                    fromDate = (DateTime)dtFrom;
                }
                param.Add(new SqlParameter("@beginDate", fromDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtTo = conditions["endDate"].ToObject<DateTime?>();
      
                // If endDate does not convert to a date, the upper bound falls back to 9999-01-01.
                // An end day of today or later with a time snapshot uses that time. Any other day
                // D becomes D 23:59:59.
                DateTime toDate = new DateTime(9999, 1, 1, 0, 0, 0);                    //结束日期
                if (dtTo != null)
                {
                    if (DateTime.Compare((DateTime)dtTo, DateTime.Now.Date) >= 0 && time != null)
                    {
                        toDate = (DateTime)time;
                    }
                    else
                    {
                        toDate = ((DateTime)dtTo).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", toDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Both branch_no clauses in GetSqlString refer to this one parameter, so a single
                // entry serves both.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // No % is appended, so LIKE matches the operator id exactly unless the value
                // itself holds wildcard characters.
                param.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() ?? ""));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // The card_no, card_id, card_type, mobile and branch_clsno values all get a
                // trailing %, making each a prefix match.
                param.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            //电话 
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            //分类编码
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Added whenever sale_flag is true. A missing or null sale_id becomes an empty
                // string.
                param.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
            }

            return param;
        }

        /// <summary>
        /// Groups the rows by card type and then card id, with the newest change first inside each
        /// card.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_type,card_id,oper_date desc";
        }
    }
}
