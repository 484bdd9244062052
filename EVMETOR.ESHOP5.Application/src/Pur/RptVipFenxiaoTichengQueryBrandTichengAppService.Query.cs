/*
 * Builds and parameterises the SQL for a commission report that totals t_vip_fa_plan_result rows
 * per sale branch, referring member, card type and item brand. GetSqlString fills the {0} slot of
 * a fixed grouped query with AND clauses from three layers: the user's filter conditions, the
 * operator's branch and member scope, and the item data-right check. GetParams reads the same
 * conditions dictionary and adds a SqlParameter for each named placeholder those clauses use. A
 * filter key added to one method must therefore be added to the other with the same presence test.
 * Scope lists returned by the grant and setting services are pasted into the SQL text rather than
 * passed as parameters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptVipFenxiaoTichengQueryBrandTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryBrandTichengDTO>
    {

        /// <summary>
        /// Creates the member setting service that GetSqlString asks for the card-type list used to
        /// scope operators other than 1001.
        /// </summary>
        public RptVipFenxiaoTichengQueryBrandTichengAppService()
        {
            _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        /// <summary>
        /// Returns the finished SQL text. WHERE 1=1 in the template lets every appended clause
        /// begin with AND, and an appended 1=2 makes the query return no rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // Members are joined through referer_id, so the card, name and type columns describe
            // the member held in referer_id. Inner joins drop result rows whose branch, item,
            // brand, member or card type has no match. deduct_rate is total deduct_amt over total
            // sale_amt, so 12 over 300 gives 0.04, and it is 1 when sales sum to zero. up_father1
            // and up_father2 sum deduct_amt only for referrer levels 1 and 2; other levels count
            // only toward deduct_amt.
            string SQL = @"
         SELECT t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,
		    dbo.fn_getName_Tel_Show('0',t_rm_vip_info.vip_name) as vip_name,t_rm_vip_type.[type_name] as card_type,
		    t_bd_item_info.item_brand,t_bd_item_brand.item_brandname,
		    SUM(sale_qty) as sale_qty,SUM(t_vip_fa_plan_result.sale_amt) as sale_amt,
		    SUM(deduct_amt) as deduct_amt,
		    deduct_rate=(case when SUM(isnull(t_vip_fa_plan_result.sale_amt,0))=0 then 1 else SUM(deduct_amt)/ SUM(isnull(t_vip_fa_plan_result.sale_amt,0)) end),
            up_father1_deduct_amt=sum(case t_vip_fa_plan_result.vip_referer_level when 1 then isnull(t_vip_fa_plan_result.deduct_amt,0) else 0 end),
            up_father2_deduct_amt=sum(case t_vip_fa_plan_result.vip_referer_level when 2 then isnull(t_vip_fa_plan_result.deduct_amt,0) else 0 end)
            from t_vip_fa_plan_result join t_bd_branch_info on t_vip_fa_plan_result.branch_no=t_bd_branch_info.branch_no
            join t_bd_item_info on t_bd_item_info.item_no=t_vip_fa_plan_result.item_no
            join t_bd_item_brand on t_bd_item_info.item_brand=t_bd_item_brand.item_brand
            join t_rm_vip_info on t_vip_fa_plan_result.referer_id=t_rm_vip_info.card_id
            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
        WHERE 1=1 {0}
        GROUP BY t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,t_rm_vip_info.vip_name,t_rm_vip_type.[type_name],t_bd_item_info.item_brand,t_bd_item_brand.item_brandname";


            StringBuilder whereBuid = new StringBuilder();

            // Each filter is added only when its key exists and its trimmed value is non-empty.
            // GetParams applies the identical test, so the placeholder and its parameter always
            // appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereBuid.Append(" AND t_vip_fa_plan_result.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereBuid.Append(" AND t_vip_fa_plan_result.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams ends this value with %, making it a prefix match: 01 matches 0101 and
                // 0199.
                whereBuid.Append(" AND t_vip_fa_plan_result.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereBuid.Append(" AND t_vip_fa_plan_result.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereBuid.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereBuid.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // This is an exact match, because GetParams adds no wildcard for vip_type.
                whereBuid.Append(" AND t_rm_vip_info.card_type=@vip_type");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The card_id filter is applied to referer_id, the same column the member join
                // uses.
                whereBuid.Append(" AND  t_vip_fa_plan_result.referer_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereBuid.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // This is a substring match, because GetParams wraps the plan_no value in % on
                // both sides.
                whereBuid.Append(" AND t_vip_fa_plan_result.plan_no LIKE @plan_no");
            }

            // Operator 1001 skips all of the branch and member scoping below, but the data-right
            // block after it still applies.
            if (currentOperId != "1001")
            {
                //权限分公司
                string privBranchNoStr = GetGrantBranch(currentOperId,currentBranchNo,isAreaLogin,currentAreaNo,false);
                // When sale_flag is true, only members whose sale_id equals @sale_id are kept. In
                // that case none of the card-type, member-branch or sale-branch clauses in the
                // else branch are added.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereBuid.Append(" and( t_rm_vip_info.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is pasted as the list inside card_type IN (...). An empty
                    // one means that restriction is off, and the branch-based rules below decide.
                    string vipManageByAreaActiveSql =
                        _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch 0000 with area login, the card-type list is used first. Otherwise
                    // it keeps members whose issuing branch's first four characters are in the
                    // granted list, and failing both it returns no rows. Branch 0000 without area
                    // login gets no member clause here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipManageByAreaActiveSql))
                        {
                            whereBuid.Append(" and t_rm_vip_info.card_type in (" + vipManageByAreaActiveSql + ") ");
                        }
                        else if (!string.IsNullOrEmpty(privBranchNoStr))
                        {
                            whereBuid.Append(" AND left(t_rm_vip_info.branch_no,4) IN(" + privBranchNoStr + ")");
                        }
                        else
                        {
                            whereBuid.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //有维护会员发卡分公司信息的
                        if(!string.IsNullOrEmpty(vipManageByAreaActiveSql)) 
                        {
                             whereBuid.Append(" and t_rm_vip_info.card_type in (" + vipManageByAreaActiveSql + ") ");

                         }
                        else if (currentBranchTradeType == "1")//总部总经理登陆，能查看所有会员
                        {
                            // With IsVipOnly missing or 0, it keeps rows at branches not flagged
                            // isviponly, plus members issued under a branch whose branch_header is
                            // the granted value or which is a trade type 1 branch with that
                            // number. With any other value, only the second group is kept.
                            // privBranchNoStr is pasted unquoted into both comparisons.
                            if (!conditions.ContainsKey("IsVipOnly") || conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                 whereBuid.Append(" AND ( t_bd_branch_info.isviponly='0' or left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + privBranchNoStr + " or (trade_type = '1' and branch_no =" + privBranchNoStr + ") ) )");
                            }
                            else
                            {
                                 whereBuid.Append(" AND left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + privBranchNoStr + " or (trade_type = '1' and branch_no =" + privBranchNoStr + ") )");
                            }

                        }
                        else
                        {
                            // For other trade types, IsVipOnly missing or 0 keeps only sale
                            // branches not flagged isviponly. Any other value keeps flagged
                            // branches whose members have a full branch_no, not its first four
                            // characters, in the granted list.
                            if (!conditions.ContainsKey("IsVipOnly") || conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                whereBuid.Append(" AND t_bd_branch_info.isviponly='0'");
                            }
                            else
                            {
                                whereBuid.Append(" AND t_bd_branch_info.isviponly='1'");
                                whereBuid.Append(" AND t_rm_vip_info.branch_no IN(" + privBranchNoStr + ")");
                            }
                        }
                    }
                    // This is true in every case except branch 0000 without area login. This
                    // clause limits the sale branch, while the clauses above limit the member.
                    if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                    {
                        // The restriction applies when the vip_otherbranch_qty setting is 0, which
                        // is also the default when unset, or when IsVipOnly is 1. Otherwise, sales
                        // made at branches outside the granted set stay visible.
                        if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || (
                              conditions.ContainsKey("IsVipOnly") && conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                        {
                            // An empty granted list adds 1=2, so an operator with no granted
                            // branch sees no rows.
                            if (!string.IsNullOrEmpty(privBranchNoStr))
                            {
                                // Trade type 1 widens the granted value to the branches it heads,
                                // using the same subquery as the member clause.
                                if (currentBranchTradeType == "1")
                                {
                                    whereBuid.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + privBranchNoStr + " or (trade_type = '1' and branch_no =" + privBranchNoStr + ") )");
                                }
                                else
                                {
                                    whereBuid.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN(" + privBranchNoStr + ")");
                                }
                            }
                            else
                            {
                                whereBuid.Append(" AND 1=2");
                            }
                        }
                    }
                }
            }
            Domain.Admin.Contract.DataRightType rightType;
            string strClsNo;
            bool useGrant = UsePriceDataAuthorization();
            // CheckDataGrant runs even when authorization is off, but its outputs are read only
            // inside the useGrant branch.
            bool checkGrant = CheckDataGrant(currentOperId, out rightType, out strClsNo);
            // With price data authorization in use, a failed check adds 1=2. A brand right filters
            // by brand, a merchandise-class right filters by class prefix, and any other right
            // type adds nothing.
            if (useGrant)//使用了进销调权限
            {
                if (checkGrant) //检查通过了
                {
                    if (rightType == Domain.Admin.Contract.DataRightType.Brand) //按品牌授权
                    {
                        //根据得到的权限取对应的品牌，在sql语句的where条件里加入限制
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Setting 1 compares whole brand codes with the list. Otherwise a brand
                        // passes when its first two or first one characters are listed, so code
                        // AB12 passes for entry AB or A.
                        if (brand_one_level_6bit == "1")
                        {
                            whereBuid.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", strClsNo);
                        }
                        else
                        {
                            whereBuid.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", strClsNo);
                        }
                    }
                    else if (rightType == Domain.Admin.Contract.DataRightType.MerchCls) //按商品类
                    {
                        // Class codes pass when their first two or first one characters are
                        // listed; for example, 0312 passes for entry 03 or 0.
                        whereBuid.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", strClsNo);
                    }
                }
                else
                    whereBuid.Append(" AND 1=2");
            }
            string whereSQL = whereBuid.ToString();
            // The where text is passed as a format argument, so braces inside it are not read as
            // format items; only the {0} slot in the template is replaced.
            string SQLS = string.Format(SQL, whereSQL);
            return SQLS;
   
        }

        /// <summary>
        /// Builds the parameter list for the placeholders GetSqlString adds. When time is given, it
        /// becomes the upper bound for end dates of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // When the token converts to no date, the fixed early lower bound below is used
                // instead.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dBeginDate = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", dBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date on or after today, with time supplied, is capped at time. An
                    // earlier end date is stretched to 23:59:59 of that day, so sales made during
                    // the end day are included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dEndDate = time.Value;
                    }
                    else
                    {
                        dEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", dEndDate));

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this, and the branch, class, brand and card filters below,
                // prefix matches in their LIKE clauses.
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // No wildcard is added, because vip_type is compared with =.
                sqlParams.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // The value is wrapped in % on both sides, giving a substring match.
                sqlParams.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            // @sale_id is added whenever sale_flag is true, falling back to an empty string when
            // sale_id is absent, so the sale_id clause never lacks its parameter.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }
            return sqlParams;
        }


    }
}
