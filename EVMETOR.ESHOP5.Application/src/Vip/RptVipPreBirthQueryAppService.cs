/*
 * Produces the SQL, parameters and default sort for a list of members that have a mother-and-baby
 * record, showing card type, branch, mother name and expected birth date. Results can be filtered
 * by that date. GetSqlString fills the {0} slot of a fixed join with a WHERE clause, and GetParams
 * supplies its @names under the same key tests. Permission clauses use GetGrantBranch,
 * IsBranchHeader, a system setting and the card types from _sysVipSet, and are skipped for
 * operator id "1001".
 */
using EVMETOR.ESHOP5.Application.Core;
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
    /// 会员预产期报表
    /// </summary>
    public class RptVipPreBirthQueryAppService : BaseReportAppService<RptVipPreBirthQueryDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipPreBirthQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        #region BaseReportAppService接口实现

        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner joins drop any mombaby record whose card, card type or branch has no
            // matching row. pre_birthdate is returned as text through CONVERT style 121 cut to
            // varchar(10), which yields yyyy-mm-dd to fit the DTO's string property; the date
            // filters use the raw a.pre_birthdate column. mobile falls back to vip_tel when it is
            // null or empty, and both name and phone pass through dbo.fn_getName_Tel_Show.
            var sqlBase = @"select a.card_id,dbo.fn_getName_Tel_Show('0',b.vip_name) as vip_name,c.[type_name],b.branch_no,d.branch_name,a.mother_name,convert(varchar(10),a.pre_birthdate,121) as pre_birthdate,
                        dbo.fn_getName_Tel_Show('1',(case isnull(mobile,'') when '' then vip_tel else mobile end)) as mobile
                        from t_rm_vip_info_spec_mombaby a
                        inner join t_rm_vip_info b on a.card_id=b.card_id 
                        inner join t_rm_vip_type c on b.card_type=c.type_id
                        inner join t_bd_branch_info d on b.branch_no=d.branch_no
                        {0}";

            #region 条件设置
            StringBuilder bulider = new StringBuilder();
            // Each filter is added only for a present, non-blank key, and GetParams repeats the
            // same test so SQL and parameters stay in step.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND a.pre_birthdate >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND a.pre_birthdate <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch, card and card-type filters work on prefixes of the member's b
                // columns, because GetParams appends "%".
                bulider.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND b.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND b.card_type LIKE @card_type");
            }
            // Operator "1001" receives none of the permission clauses below.
            if (currentOperId != "1001")
            {
                var strWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, a match on the card's sale_id replaces the card-type and
                // branch rules of this if/else, but the later branch restriction still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    bulider.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    //会员权限按地区
                    var strCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" with area login tries the card-type list first, then the
                    // granted branch list on the first four characters of b.branch_no, and
                    // otherwise adds "1=2", which returns no rows. Branch "0000" without area
                    // login adds nothing here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(strCardType))
                        {
                            bulider.Append(" and b.card_type in (" + strCardType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(strWhere))
                        {
                            bulider.Append(" AND left(b.branch_no,4) IN(" + strWhere + ")");
                        }
                        else
                        {
                            bulider.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //先对卡类型进行权限控制
                        if (!string.IsNullOrEmpty(strCardType))
                        {
                            bulider.Append(" and b.card_type in (" + strCardType + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // Requires an "IsVipOnly" key, since the indexer throws
                            // KeyNotFoundException without it. Value "0" also keeps members of
                            // branches marked isviponly '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                bulider.Append(" AND ( d.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") ) )");
                            }
                            else
                            {
                                bulider.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                            }
                        }
                        else
                        {
                            //销售统计不包含会员专柜
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                bulider.Append(" AND d.isviponly='0'");
                            }
                            else
                            {
                                //仅有会员支付方式的专柜
                                bulider.Append(" AND d.isviponly='1'");
                                // Unlike the area-login case, the granted list here is matched
                                // against the full b.branch_no, not its first four characters.
                                bulider.Append(" AND b.branch_no IN(" + strWhere + ")");
                            }
                        }
                    }
                }

                // Skipped only for branch "0000" without area login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // When vip_otherbranch_qty has its default "0", or IsVipOnly is "1", a further
                    // branch restriction applies, and an empty grant list adds "1=2", so nothing
                    // is returned.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        //出让率:是否能查询到别的专柜的相关信息
                        if (!string.IsNullOrEmpty(strWhere))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                bulider.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                            }
                            else
                            {
                                bulider.Append(" AND left(a.branch_no,4) IN(" + strWhere + ")");
                            }
                        }
                        else
                        {
                            bulider.Append(" AND 1=2");
                        }
                    }
                }
            }
            #endregion
            // With no filter keys and operator "1001", the builder is empty and the query runs
            // with no WHERE clause.
            var strWhereFinal = bulider.Length > 0 ? string.Format(" WHERE 1=1 {0}", bulider.ToString()) : "";

            var result = string.Format(sqlBase, strWhereFinal);

            return result;
        }

        /// <summary>
        /// 获取合计Sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // No totals expression is defined for this report.
            return "";
        }

        /// <summary>
        /// The time argument is ignored here, so unlike the new-card report an end date of today is
        /// never swapped for a cutoff.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginTime = conditions["beginDate"].ToObject<DateTime?>();
                // A null parse result keeps the year-1900 default start.
                var begin_time = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime != null)
                {
                    begin_time = beginTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", begin_time));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endTime = conditions["endDate"].ToObject<DateTime?>();
                var end_time = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime != null)
                {
                    // 23:59:59 is added to the parsed end date, so a bare date includes its whole
                    // day; a null parse keeps the year-9999 default.
                    var tmeEnd = endTime.Value;
                    tmeEnd = tmeEnd.AddHours(23);
                    end_time = tmeEnd.AddMinutes(59).AddSeconds(59);
                }
                parms.Add(new SqlParameter("@endDate", end_time));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // @sale_id is added whenever sale_flag is true, falling back to an empty string
                // when there is no sale_id key; for operator "1001" the SQL does not use it.
                parms.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            return parms;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Orders by card_id, then by the vip_name output column, which holds the value already
            // passed through the display function.
            return "card_id,vip_name";
        }

        #endregion BaseReportAppService接口实现
    }
}
