/*
 * Builds the SQL text and parameters for a report with one row per record in
 * t_rm_tend_consume_detail, joined to the member, item, operator, branch, saleman and
 * contracted-item tables. GetSqlString puts together a WHERE clause from three sources: the
 * request conditions, the caller's login values and the data-authorization settings. It places
 * that clause in the {0} slot of the query template. GetParams supplies values for the
 * @-placeholders those filters may reference, so both methods must test condition keys the same
 * way. GetSumSqlString and GetDefaultSort name columns of the select list, and
 * RptVipTendSumQueryGetDTO carries one result row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 储值卡消耗明细表app
    /// </summary>
    public partial class RptVipTendSumQueryGetAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipTendSumQueryGetDTO>
    {
        /// <summary>
        /// Creates the VipSettingService that GetSqlString consults for card-type scoping;
        /// GetSqlString dereferences _sysVipSet on its non-sale_flag path, so the field must be set
        /// before any query is built.
        /// </summary>
        public RptVipTendSumQueryGetAppService()
        {
            _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        /// <summary>
        /// Returns the finished query text. Lists returned by GetGrantBranch,
        /// IsVipManageByAreaActive and CheckDataGrant are spliced into the text as they come, while
        /// user-entered filter values stay as @-parameters bound by GetParams.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, 
            string currentOperId, 
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin, 
            string currentAreaNo)
        {
            // real_qty is negated for rows whose comments equal the return text, so a SUM over
            // real_qty nets returns against consumption. The inner joins drop rows whose card has
            // no member record, or whose member's home branch has no t_bd_branch_info row. bd is
            // the member's home branch, while d is the branch where the consumption was recorded.
            // {0} receives the whole WHERE clause or nothing.
            string sql = @"
SELECT  a.flow_no ,
        a.oper_date ,
        a.card_id ,
        a.item_no ,
        b.item_name ,b.item_picture,
        CASE a.comments WHEN '储值卡项目退货' THEN -a.real_qty ELSE a.real_qty END AS real_qty ,
        a.sale_price ,
        a.remain_qty ,
        a.remain_amt ,
        c.oper_name ,
        a.branch_no ,
        d.branch_name ,
        a.oper_id ,
        a.card_no ,
        m.sale_name AS sale_man ,
       dbo.fn_getName_Tel_Show('0',v.vip_name) AS Vip_Name,
        dbo.fn_getName_Tel_Show('1',v.vip_tel)  AS vip_tel,
        n.end_date   AS end_date,
        a.memo
FROM    t_rm_tend_consume_detail a
        INNER JOIN t_rm_vip_info v ON a.card_id = v.card_id

		inner join t_bd_branch_info bd on bd.branch_no = v.branch_no  
        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_sys_operator c ON a.oper_id = c.oper_id
        LEFT JOIN t_bd_branch_info d ON a.branch_no = d.branch_no
        LEFT JOIN t_rm_saleman m ON m.sale_id = a.sale_man 
        LEFT JOIN t_rm_tend_vip_info n ON n.card_id = a.card_id  AND  n.item_no = a.item_no
{0}";
            // Every fragment starts with AND so fragments can be appended in any order after the
            // WHERE 1=1 prefix added at the end.
            StringBuilder whereStrBuilder = new StringBuilder();
            //若查询开始日期存在,查询大于开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A key counts as present only when its trimmed string is non-empty; GetParams
                // repeats the same test, so @beginDate is bound whenever this fragment is added.
                whereStrBuilder.Append(" AND a.oper_date >= @beginDate ");
            }
            //若查询结束日期存在,查询少于结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND a.oper_date <= @endDate ");
            }
            //若卡号存在,按卡号查询
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, making this a prefix match: entering 88
                // returns every card whose id starts with 88.
                whereStrBuilder.Append(" AND a.card_id LIKE @card_id");
            }
            //若门店存在,按门店查询
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND a.branch_no LIKE @branch_no");
            }
            //若项目编码存在,按项目编码查询
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND a.item_no LIKE @item_no");
            }
            //若登录不是总部
            if (currentOperId != "1001")
            {
                // branchNos is spliced as-is into IN(...) lists and = comparisons below; an empty
                // value leads to 1=2 on the paths that test it.
                string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, the member's saleman must equal @sale_id and the card-type
                // and home-branch scoping in the else branch is skipped; the consumption-branch
                // filter further down still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereStrBuilder.Append(" and( v.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty card-type list takes precedence in both cases below: members are
                    // then filtered by card_type and no home-branch scoping is added.
                    string cardMngAreaIDs = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Case for currentBranchNo "0000" with an area login: members are scoped by
                    // the first four characters of their home branch code.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(cardMngAreaIDs))
                        {
                            whereStrBuilder.Append(" and v.card_type in (" + cardMngAreaIDs + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchNos))
                        {
                            whereStrBuilder.Append(" AND left(v.branch_no,4) IN(" + branchNos + ")");
                        }
                        else
                        {
                            // No card types and no granted branches: 1=2 makes the report return
                            // no rows instead of all rows.
                            whereStrBuilder.Append(" AND 1=2");
                        }
                    }
                    //登录不是总部总仓
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(cardMngAreaIDs))
                        {
                            whereStrBuilder.Append(" and v.card_type in (" + cardMngAreaIDs + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // Reads IsVipOnly without checking the key, so requests reaching this
                            // path must send it or the dictionary indexer throws; "0" also admits
                            // members of any home branch whose isviponly is '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // Members qualify if their home branch is headed by branchNos, or
                                // is branchNos itself with trade_type '1'; here branchNos follows
                                // =, so it is used as a single value.
                                whereStrBuilder.Append(" AND ( bd.isviponly='0' or v.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") ) )");
                            }
                            else
                            {
                                whereStrBuilder.Append(" AND v.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                whereStrBuilder.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                // Any IsVipOnly value other than "0" requires an isviponly '1'
                                // home branch that is also in branchNos.
                                whereStrBuilder.Append(" AND bd.isviponly='1'");
                                whereStrBuilder.Append(" AND v.branch_no IN(" + branchNos + ")");
                            }
                        }
                    }
                }
                // Separate filter on the consumption branch a.branch_no rather than the member's
                // home branch; it is evaluated whether or not sale_flag was set.
                if (currentBranchNo != "0000" ||//登录不是总部先判断参数分流销售数据
                    (currentBranchNo == "0000" && isAreaLogin != false))//登录是区域总部,则按区域管理门店查询
                {
                    // Applies when the vip_otherbranch_qty setting is "0" or the request sends
                    // IsVipOnly "1"; otherwise consumption at any branch stays visible.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0"//不允许跨门店使用储值卡
                        || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(branchNos))
                        {
                            // For a branch header, the first four characters of the consumption
                            // branch must be a branch headed by branchNos; otherwise they must
                            // appear in branchNos.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                whereStrBuilder.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");
                            }
                            else
                            {
                                whereStrBuilder.Append(" AND left(a.branch_no,4) IN(" + branchNos + ")");
                            }

                        }
                        else
                        {
                            whereStrBuilder.Append(" AND 1=2");
                        }
                    }
                }
            }
            //针对有数据权限进行权限过滤
            DataRightType dataRightType = default(DataRightType);
            string rightReference = null;
            // When UsePriceDataAuthorization is on, an operator without a grant sees nothing, and
            // a brand or class grant limits items by code; when it is off, no filter is added
            // here. CheckDataGrant is called either way.
            bool isOpenGrant = UsePriceDataAuthorization();
            bool isNeedFilter = CheckDataGrant(currentOperId, out dataRightType, out rightReference);
            if (isOpenGrant) //有开启数据权限
            {
                if (isNeedFilter)//当前操作员有权限设置
                {
                    if (dataRightType == DataRightType.Brand)//有品牌授权
                    {
                        // With brand_one_level_6bit "1", brands must match the granted list
                        // exactly; otherwise a grant of A covers every brand whose first one or
                        // two characters are A.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            whereStrBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", rightReference);
                        }
                        else
                        {
                            // rightReference fills both {0} slots. Because b is left-joined, rows
                            // with no matching item have NULL item_brand and fail this test.
                            whereStrBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rightReference);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)//有类目授权
                    {
                        // Class grants match the first one or two characters of item_clsno, so
                        // rows without an item record are excluded here too.
                        whereStrBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rightReference);
                    }
                }
                else//当前操作员无权限设置
                {
                    whereStrBuilder.Append(" AND 1=2");
                }
            }
            // For trade type "1", the consumption branch d must be the current branch or one whose
            // branch_header is the current branch.
            if (currentBranchTradeType == "1")
            {
                whereStrBuilder.AppendFormat(" AND (d.branch_header='{0}' or d.branch_no='{0}') ", currentBranchNo);
            }
            // WHERE 1=1 lets every fragment begin with AND; when nothing was appended, {0} becomes
            // empty and the query is unfiltered.
            string whereStr = whereStrBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStrBuilder.ToString()) : "";
            string strWhere = string.Format(sql, whereStr);
            return strWhere;
        }
        /// <summary>
        /// Totals expression over the signed real_qty column of the select list, so return rows
        /// reduce the total; renaming that alias requires changing this.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty";
        }
        /// <summary>
        /// Builds the values for GetSqlString's placeholders using the same presence tests; time is
        /// an optional cut-off used when the range reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            //若查询开始日期存在,查询大于开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate string that parses to null falls back to a far-past lower bound, so
                // @beginDate is still bound for the fragment GetSqlString added.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tmptendate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    tmptendate = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", tmptendate));
            }
            //若查询结束日期存在,查询少于结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime tmptendate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, with time supplied, uses time as the upper
                    // bound. Any earlier end date D becomes D 23:59:59, so the whole day passes
                    // the <= test. A null parse keeps a far-future bound.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        tmptendate = time.Value;
                    else
                        tmptendate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);

                }

                sqlParams.Add(new SqlParameter("@endDate", tmptendate));
            }
            //若门店存在,按门店查询
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //若项目编码存在,按项目编码查询
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //若卡号存在,按卡号查询
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            //若按导购查询,传入导购编码
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Bound whenever sale_flag is true; without a sale_id key it is an empty string,
                // so only members whose sale_id equals '' would match.
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }
            return sqlParams;
        }

        /// <summary>
        /// Default order: newest oper_date first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }
    }

    /// <summary>
    /// One detail row whose properties mirror select-list column names; real_qty is negative for
    /// return rows, and both dates are serialised through EvmetorDateTimeConverter.
    /// </summary>
    public class RptVipTendSumQueryGetDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 项目编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 剩余数量
        /// </summary>
        public decimal? remain_qty { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 归属导购
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        [JsonConverterAttribute(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员手机号
        /// </summary>
        public string vip_tel { get; set; }

        /// <summary>
        /// 到期日期
        /// </summary>
        [JsonConverterAttribute(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
