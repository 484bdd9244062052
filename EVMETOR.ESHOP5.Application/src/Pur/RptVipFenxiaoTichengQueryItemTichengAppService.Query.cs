/*
 * Builds the SQL text and parameter list for a report that totals commission records from
 * t_vip_fa_plan_result per branch, referring member and item. The totals are sale quantity, sale
 * amount, commission, a commission rate, and the commission split between referral levels 1 and 2.
 * GetSqlString collects optional user filters into a WHERE fragment and then narrows it by
 * operator-based member and branch restrictions and by item brand or class data rights before
 * formatting it into the grouped query. GetParams supplies the values behind the @placeholders,
 * testing the same condition keys in the same way so each placeholder the SQL names has a
 * parameter. The constructor's VipSettingService supplies the member type restriction.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{



    public partial class RptVipFenxiaoTichengQueryItemTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryItemTichengDTO>
    {
        /// <summary>
        /// 管理VIP的类型
        /// </summary>
        private IVipSettingService _sysVipSet;
        /// <summary>
        /// Creates its own VipSettingService instance; GetSqlString asks it which member types the
        /// operator is limited to.
        /// </summary>
        public RptVipFenxiaoTichengQueryItemTichengAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows group per branch, referrer card and item. deduct_rate is total commission over
            // total sale amount, so 10 over 200 gives 0.05, and it is 1 when the summed sale
            // amount is 0, which avoids a division by zero. The up_father columns split deduct_amt
            // by vip_referer_level, so 5 at level 1 and 3 at level 2 give 5 and 3 beside a
            // deduct_amt of 8. The literal must hold no braces besides {0}, because string.Format
            // fills it.
            const string sql = @"
        SELECT t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,
		    dbo.fn_getName_Tel_Show('0',t_rm_vip_info.vip_name) as vip_name,t_rm_vip_type.[type_name] as card_type,
            t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.unit_no,t_bd_item_info.item_size,
            SUM(sale_qty) as sale_qty,SUM(t_vip_fa_plan_result.sale_amt) as sale_amt,
		    SUM(deduct_amt) as deduct_amt,
		    deduct_rate=(case when SUM(isnull(t_vip_fa_plan_result.sale_amt,0))=0 then 1 else SUM(deduct_amt)/ SUM(isnull(t_vip_fa_plan_result.sale_amt,0)) end),
            up_father1_deduct_amt=sum(case t_vip_fa_plan_result.vip_referer_level when 1 then isnull(t_vip_fa_plan_result.deduct_amt,0) else 0 end),
            up_father2_deduct_amt=sum(case t_vip_fa_plan_result.vip_referer_level when 2 then isnull(t_vip_fa_plan_result.deduct_amt,0) else 0 end)
            from t_vip_fa_plan_result join t_bd_branch_info on t_vip_fa_plan_result.branch_no=t_bd_branch_info.branch_no
            join t_bd_item_info on t_bd_item_info.item_no=t_vip_fa_plan_result.item_no
            join t_rm_vip_info on t_vip_fa_plan_result.referer_id=t_rm_vip_info.card_id
            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
        WHERE 1=1 {0}
        GROUP BY t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,t_rm_vip_info.vip_name,t_rm_vip_type.[type_name],t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.unit_no,t_bd_item_info.item_size";
            // Gathers " AND ..." clauses; the query's "WHERE 1=1" lets each be appended without
            // checking whether it is the first.
            StringBuilder addWhere = new StringBuilder();
            // A filter applies only when its key exists and its trimmed text is non-empty, so a
            // present key must carry a non-null value. GetParams repeats this exact test, so a
            // clause and its parameter always appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_vip_fa_plan_result.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_vip_fa_plan_result.oper_date <= @endDate ");
            }
            // These LIKE filters depend on GetParams appending "%", so they match by prefix:
            // branch_no "01" finds "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_vip_fa_plan_result.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_vip_fa_plan_result.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            // vip_type is the only user filter compared with "=", so its parameter carries no
            // wildcard.
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_rm_vip_info.card_type=@vip_type");
            }
            // card_id is tested against referer_id, the member credited with the commission, which
            // is also the card joined to t_rm_vip_info.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND  t_vip_fa_plan_result.referer_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            // plan_no matches anywhere inside the code, since GetParams wraps it in "%" on both
            // sides.
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                addWhere.Append(" AND t_vip_fa_plan_result.plan_no LIKE @plan_no");
            }
            string currentBranchOrSubBranchNo = "";
            // Operator "1001" skips this whole block, so only user filters and data rights apply
            // to it. For any other operator, GetGrantBranch yields the granted branch value that
            // later clauses splice into IN(...) lists or compare with branch_header.
            if (currentOperId != "1001")
            {
                currentBranchOrSubBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, members are limited to those whose sale_id equals
                // @sale_id, and the member type and branch limits in the else part are skipped.
                // The sale branch check after this block still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    addWhere.Append(" and( t_rm_vip_info.sale_id = @sale_id ) ");
                }
                else
                {
                    #region //增加限定会员的权限
                    // A non-empty result is spliced into "card_type in (...)" and, where present,
                    // takes priority over the branch-based member limits below.
                    var vipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with area login, the member type list is used if there is
                    // one. Otherwise members qualify when the first four characters of their
                    // branch_no are granted, and with no grant the query is emptied. Branch "0000"
                    // without area login gets no member restriction here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            addWhere.Append(" and t_rm_vip_info.card_type in (" + vipType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(currentBranchOrSubBranchNo))
                        {
                            addWhere.Append(" AND left(t_rm_vip_info.branch_no,4) IN(" + currentBranchOrSubBranchNo + ")");
                        }
                        else
                        {
                            addWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            addWhere.Append(" and t_rm_vip_info.card_type in (" + vipType + ") ");
                        }
                        else if (currentBranchTradeType == "1")//门店
                        {
                            // With IsVipOnly missing or "0", rows from branches marked
                            // isviponly='0' are also admitted. Otherwise only members whose branch
                            // (first four characters) is the granted branch itself or has it as
                            // branch_header are admitted. The granted value is compared with "=",
                            // so a single value is expected here.
                            if (!conditions.ContainsKey("IsVipOnly") || conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                addWhere.Append(" AND ( t_bd_branch_info.isviponly='0' or left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchOrSubBranchNo + " or (trade_type = '1' and branch_no =" + currentBranchOrSubBranchNo + ") ) )");
                            }
                            else
                            {
                                addWhere.Append(" AND left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchOrSubBranchNo + " or (trade_type = '1' and branch_no =" + currentBranchOrSubBranchNo + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly missing or "0" keeps only rows from
                            // isviponly='0' branches. IsVipOnly "1" keeps isviponly='1' branches
                            // and members whose whole branch_no is in the granted list.
                            if (!conditions.ContainsKey("IsVipOnly") || conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                addWhere.Append(" AND t_bd_branch_info.isviponly='0'");
                            }
                            else
                            {
                                addWhere.Append(" AND t_bd_branch_info.isviponly='1'");
                                addWhere.Append(" AND t_rm_vip_info.branch_no IN(" + currentBranchOrSubBranchNo + ")");
                            }
                        }
                    }
                    #endregion

                }
                // True for every branch except "0000", and for "0000" only under area login, which
                // are the same cases that received member limits above.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Sale branches are restricted when vip_otherbranch_qty is "0" (also its
                    // default when unset) or IsVipOnly is "1". Otherwise commissions from any
                    // branch stay visible.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || (conditions.ContainsKey("IsVipOnly") && conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))//本店
                    {
                        // A trade type "1" branch covers itself and branches headed by it; other
                        // types use the granted list as is.
                        if (!string.IsNullOrEmpty(currentBranchOrSubBranchNo))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                addWhere.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchOrSubBranchNo + " or (trade_type = '1' and branch_no =" + currentBranchOrSubBranchNo + ") )");
                            }
                            else
                            {
                                addWhere.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN(" + currentBranchOrSubBranchNo + ")");
                            }
                        }
                        else
                        {
                            // With no granted branches, the sale branch restriction empties the
                            // result.
                            addWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            Domain.Admin.Contract.DataRightType drt;
            string data_right;
            // Data rights are checked for every operator, including "1001". If price data
            // authorization is on but CheckDataGrant finds no grant, the query is emptied.
            var dataAuth = UsePriceDataAuthorization();
            var isSetGrant = CheckDataGrant(currentOperId, out drt, out data_right);

            if (dataAuth)
            {
                if (isSetGrant)
                {
                    if (drt == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // data_right is spliced into IN(...). With brand_one_level_6bit "1", the
                        // whole item_brand is compared. Otherwise its first two or first one
                        // characters are compared, so brand "AB12" passes on an entry "AB" or "A".
                        var brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel == "1")
                            addWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", data_right);
                        else
                            addWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", data_right);
                    }
                    else if (drt == Domain.Admin.Contract.DataRightType.Class)
                    {
                        // Class rights compare the first two or first one characters of
                        // item_clsno; other right types add nothing.
                        addWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", data_right);
                    }
                }
                else
                    // 用户开启了价格分店授权，也开启了价格分权功能，但是没有设置分权数据，应收屏蔽数据
                    addWhere.Append(" AND 1=2");
            }
            string strWhere = addWhere.ToString();
            // strWhere is passed as a format argument, not as the format, so any braces in it are
            // kept verbatim.
            string defaultSqlString = string.Format(sql, strWhere);
            return defaultSqlString;
        }

        /// <summary>
        /// Returns an empty list when no filter is set; otherwise it holds one parameter per
        /// placeholder GetSqlString can add. time, when given, replaces the end-of-day bound for an
        /// end day of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<System.DateTime?>();
                // The fallback applies if the value converts to null; it is early enough that the
                // start filter excludes nothing.
                DateTime dtBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dtBeginDate = beginDate.Value;
                }
                ps.Add(new SqlParameter("@beginDate", dtBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<System.DateTime?>();
                // The far-future fallback likewise leaves the end filter excluding nothing when no
                // date results.
                DateTime dtEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //当查询结束日为当天，且time（动态开始时间）不为空时，以time作为结束时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // The check compares with DateTime.Now.Date, so a future end day is also
                        // cut off at time, not just today.
                        dtEndDate = time.Value;
                    }
                    else
                    {
                        // A date-only end day becomes 23:59:59 of that day, so records from its
                        // whole last day are included.
                        dtEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", dtEndDate));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus "%" forms a prefix pattern, e.g. " 123 " becomes "123%".
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // The value is passed exactly, matching the "=" comparison in the SQL.
                ps.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // Both sides are wrapped, so "P1" becomes "%P1%" and matches any plan_no
                // containing it.
                ps.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Added whenever sale_flag is true, whether or not the SQL for this operator names
                // @sale_id; a missing or null sale_id sends an empty string.
                ps.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return ps;
        }
        /// <summary>
        /// Queries t_bd_supcust_info on both supcust_no and supcust_flag and returns true when at
        /// least one row matches; null arguments are sent as DBNull.Value.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository _repo = new EvmetorRepository();
            string sqlstr = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<Entity.t_bd_supcust_info> supList = _repo.Database.SqlQuery<Entity.t_bd_supcust_info>(sqlstr,
                new SqlParameter("@supcust_no", (object)supcust_no ?? DBNull.Value),
                new SqlParameter("@supcust_flag", (object)supcust_flag ?? DBNull.Value)).ToList();
            if (supList.Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}
