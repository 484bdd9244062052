/*
 * Builds the SQL and its parameters for a list of expectant mothers who have a due date, showing
 * the pregnancy week computed from the days left until pre_birthdate. The fixed query already has
 * a WHERE, so GetSqlString appends optional week and branch filters and the shared permission
 * rules as AND fragments. GetParams supplies the @names under the same key tests, and there are no
 * totals columns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员结构分析准妈妈列表查询
    /// </summary>
    public class RptVipStructuralAnalysisQueryMomAppService : BaseReportAppService<RptVipStructuralAnalysisQueryMomDTO>
    {
        /// <summary>
        /// Source of the card-type list used when member management by area is active.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipStructuralAnalysisQueryMomAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the fixed query with the filter fragments in {0}. grantBranch and the settings
        /// list are inserted as text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The week is (280 − days until the due date) / 7, so a due date 70 days away gives
            // 210 / 7 = 30. The fixed ≤ 42 keeps a due date 14 days past (294 / 7 = 42) but drops
            // one 21 days past (301 / 7 = 43). Far-off due dates give negative weeks and stay in
            // the list. Style 121 cut to 10 characters gives yyyy-mm-dd.
            string sql = @"select a.card_id,dbo.fn_getName_Tel_Show('0',b.vip_name) as vip_name,c.[type_name],b.branch_no,d.branch_name,a.mother_name,convert(varchar(10),a.pre_birthdate,121) as pre_birthdate,CEILING((280-DATEDIFF(day, GETDATE(), a.pre_birthdate))/7) as pre_birthdate_age
                        from t_rm_vip_info_spec_mombaby a
                        inner join t_rm_vip_info b on a.card_id=b.card_id 
                        inner join t_rm_vip_type c on b.card_type=c.type_id
                        inner join t_bd_branch_info d on b.branch_no=d.branch_no
                        where a.pre_birthdate!='' and a.pre_birthdate is not null and CEILING((280-DATEDIFF(day, GETDATE(), a.pre_birthdate))/7)<=42
                        {0}";
            // Every fragment starts with AND, so it can follow the fixed WHERE directly.
            StringBuilder filter = new StringBuilder();
            if (conditions.ContainsKey("divMomStartDate") && !string.IsNullOrEmpty(conditions["divMomStartDate"].ToObject<string>().Trim()))
            {
                // The week bounds are inclusive and use the same expression as the SELECT, so 20
                // and 30 keep weeks 20 through 30.
                filter.Append(" AND CEILING((280-DATEDIFF(day, GETDATE(), a.pre_birthdate))/7)>= @beginDate ");
            }
            if (conditions.ContainsKey("divMomEndDate") && !string.IsNullOrEmpty(conditions["divMomEndDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND CEILING((280-DATEDIFF(day, GETDATE(), a.pre_birthdate))/7) <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the card's branch, since GetParams adds "%".
                filter.Append(" AND b.branch_no LIKE @branch_no");
            }
            //权限控制
            if (currentOperId != "1001")
            {
                // The permission rules apply to every operator except "1001" and follow the same
                // shape as the other member reports.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag set, the only card limit is the sale_id; the branch rules
                    // further down still run.
                    filter.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    string vipSettingGrant = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // "0000" without area login gets no card limit from this if/else.
                    if (currentBranchNo == "0000" && isAreaLogin != false)//总部
                    {
                        if (!string.IsNullOrEmpty(vipSettingGrant))
                        {
                            filter.Append(" and b.card_type in (" + vipSettingGrant + ") ");//1.1与1.2版区域发卡权限脱离，固有规则不变
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                            {
                                filter.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                            }
                            else
                            {
                                // An empty grant list gives no rows.
                                filter.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipSettingGrant))
                        {
                            filter.Append(" and b.card_type in (" + vipSettingGrant + ") ");//1.1与1.2版区域发卡权限脱离，固有规则不变
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly must be sent; without it the indexer throws
                                // KeyNotFoundException.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    filter.Append(" AND ( d.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    filter.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    filter.Append(" AND d.isviponly='0'");
                                }
                                else
                                {
                                    filter.Append(" AND d.isviponly='1'");
                                    // Compares the first four characters of the card's branch with
                                    // the grant list.
                                    filter.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }

                //根据门店和会员卡的关系过滤数据
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Runs for all logins except "0000" without area login. IsVipOnly is read only
                    // when the setting is not "0".
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                // The column here is a.branch_no, from the mom-and-baby record,
                                // not the card's b.branch_no used above.
                                filter.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                filter.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            // An empty grant list gives no rows.
                            filter.Append(" AND 1=2");
                        }
                    }
                }
            }
            // An empty filter becomes an empty string and leaves the fixed WHERE as it is.
            string finalFilter = filter.Length > 0 ? string.Format(" {0} ", filter.ToString()) : "";
            string resultSql = string.Format(sql, finalFilter);
            return resultSql;
        }

        /// <summary>
        /// No sum columns: this list has no totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> resultList = new List<SqlParameter>();
            if (conditions.ContainsKey("divMomStartDate") && !string.IsNullOrEmpty(conditions["divMomStartDate"].ToObject<string>().Trim()))
            {
                // The week bounds go in as float and are compared with the integer week
                // expression.
                resultList.Add(new SqlParameter("@beginDate", conditions["divMomStartDate"].ToObject<float>()));
            }
            if (conditions.ContainsKey("divMomEndDate") && !string.IsNullOrEmpty(conditions["divMomEndDate"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@endDate", conditions["divMomEndDate"].ToObject<float>()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Added whenever sale_flag is true, even when the SQL has no @sale_id; a missing or
            // null sale_id becomes an empty string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                resultList.Add(new SqlParameter("@sale_id", saleId ?? string.Empty));
            }

            return resultList;
        }

        protected override string GetDefaultSort()
        {
            // Orders by card, then by the masked name that fn_getName_Tel_Show returns.
            return "card_id,vip_name";
        }
    }

    /// <summary>
    /// 会员结构分析准妈妈查询DTO
    /// </summary>
    public class RptVipStructuralAnalysisQueryMomDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 店名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 准妈妈姓名
        /// </summary>
        public string mother_name { get; set; }
        /// <summary>
        /// 预产期
        /// </summary>
        public string pre_birthdate { get; set; }
        /// <summary>
        /// 孕周数
        /// </summary>
        public int? pre_birthdate_age { get; set; }
    }
}
