/*
 * Builds the SQL text for the document-level order report. It starts from a fixed SELECT DISTINCT
 * over t_rm_order_saleflow joined to payflow, operator, branch and item tables. It then adds a
 * WHERE clause built from request conditions, the caller's branch scope and, when enabled, price
 * data rights. The clause always opens with a payflow filter, so a WHERE is always emitted. Date
 * and code filters are written as named placeholders that the caller must bind, while branch scope
 * and data-rights values are spliced in as literal SQL.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 订单查询（按单据）
    /// </summary>
    public partial class RptOrderQuerySumAppService : BaseReportAppService<RptOrderQuerySumDTO>
    {
        /// <summary>
        ///  订单查询（按单据）
        /// </summary>
        /// <param name="conditions"> 查询条件</param>
        /// <param name="currentOperId">当前登录操作员Id(权限控制时用)</param>
        /// <param name="currentBranchNo">当前机构编号(权限控制时用)</param>
        /// <param name="currentBranchTradeType">当前机构经营类型 按位 0自营 1加盟 2合伙 1001表示管理员 小于0无法操作</param>
        /// <param name="isAreaLogin">如果currentBranchNo==0000 时  区分 区域登陆 或 是总公司登录</param>
        /// <param name="currentAreaNo">当前机构区域 当登陆机构为0000且 isAreaLogin为true时有效</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Document-level version of the order query. DISTINCT collapses rows that agree on
            // every selected column; since no item-level column is selected, the lines of one
            // order fold together, giving one row per payflow match. A payflow row joins when its
            // flow_no equals the order's flow_no, or, when other1 is '1' or '2', when it equals
            // the order's other2. order_amt is positive for sell_way 'A' or when there is no
            // payflow, and negated otherwise. pay_way is 收款 for 'A' or when there is no payflow, 退款 for 'B', and null
            // for anything else. tot_date is out_date whenever other2 is non-empty. The inner join
            // to t_bd_item_info drops orders whose lines have no item row, and it is what lets
            // price data rights filter on brand and class.
            string tmpSql = @" 
SELECT  DISTINCT
        t_rm_order_saleflow.flow_no ,
        t_rm_order_saleflow.branch_no ,
        t_bd_branch_info.branch_name ,
        t_rm_order_saleflow.oper_id ,
        t_sys_operator.oper_name ,
        --t_rm_payflow.oper_date ,
        t_rm_order_saleflow.oper_date, --改成了订单操作日期
        t_rm_order_saleflow.cust_no ,
        dbo.fn_getName_Tel_Show('0',t_rm_order_saleflow.cust_name) as cust_name,
        t_rm_order_saleflow.cust_addr ,
        dbo.fn_getName_Tel_Show('1',t_rm_order_saleflow.cust_tel) as cust_tel ,
        ( CASE isnull(t_rm_payflow.sell_way,'') WHEN 'A' THEN t_rm_order_saleflow.order_amt WHEN '' THEN t_rm_order_saleflow.order_amt ELSE -t_rm_order_saleflow.order_amt END ) AS order_amt ,
        --( CASE t_rm_payflow.sell_way WHEN 'A' THEN '收款' ELSE '退款' END ) AS pay_way ,
        (CASE isnull(t_rm_payflow.sell_way,'') WHEN 'A' THEN '收款' 
                                               when 'B' then '退款' 
                                               when '' then '收款' 
                                               END)  AS pay_way,
        t_rm_order_saleflow.out_date ,
        ( CASE LEN(ISNULL(t_rm_order_saleflow.other2, '')) WHEN 0 THEN NULL ELSE t_rm_order_saleflow.out_date END ) AS tot_date ,
        t_rm_order_saleflow.memo ,
        ( CASE ISNULL(t_rm_order_saleflow.other1, '') WHEN '' THEN '未结' WHEN '1' THEN '已结' ELSE '已退' END ) AS is_tot ,
        t_rm_order_saleflow.other1 ,
        t_rm_order_saleflow.other2 
        --,t_rm_payflow.flow_no AS pay_no
FROM    t_rm_order_saleflow 
        --INNER JOIN t_rm_payflow ON ( t_rm_order_saleflow.flow_no = t_rm_payflow.flow_no OR ( t_rm_order_saleflow.other1 in('1','2') AND t_rm_order_saleflow.other2 = t_rm_payflow.flow_no))
        LEFT JOIN t_rm_payflow ON ( t_rm_order_saleflow.flow_no = t_rm_payflow.flow_no OR ( t_rm_order_saleflow.other1 in('1','2') AND t_rm_order_saleflow.other2 = t_rm_payflow.flow_no))
        LEFT JOIN t_sys_operator ON (t_rm_order_saleflow.oper_id = t_sys_operator.oper_id)
        LEFT JOIN t_bd_branch_info ON (t_rm_order_saleflow.branch_no = t_bd_branch_info.branch_no)
        inner join t_bd_item_info on t_bd_item_info.item_no = t_rm_order_saleflow.item_no
{0}

";

            // Every fragment starts with " AND " so it can follow the "1=1" added at the end.
            StringBuilder sbConditionSql = new StringBuilder();
            // Keeps rows whose joined payflow has flow_id 1, plus orders with no payflow row at
            // all. Because this test sits in WHERE rather than in the LEFT JOIN, an order whose
            // only payflow rows have other flow_id values is dropped, not kept with NULL payflow
            // columns.
            sbConditionSql.Append(" AND ((t_rm_payflow.flow_id is not null and t_rm_payflow.flow_id = 1) or t_rm_payflow.flow_id is null) ");
            // A missing key, or a value that is blank after trimming, adds no filter. The
            // placeholder's value is not attached in this method.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_order_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_order_saleflow.oper_date <= @endDate ");
            }
            // The bound value is used as the LIKE pattern, so any wildcards must be in the
            // parameter itself.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_order_saleflow.flow_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_order_saleflow.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_order_saleflow.branch_no LIKE @branch_no");
            }
            // The grant string is concatenated straight into the SQL, so it must already be
            // SQL-ready: one value where it is compared with "=", a list inside IN(...). An empty
            // string means no branch is granted.
            string strBranchNosInSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Any operator id other than "1001" falls into exactly one of the three branch cases
            // below.
            if (currentOperId != "1001") //管理员不需要判断
            {
                if (currentBranchNo != "0000") //不是总公司
                {
                    if (!string.IsNullOrEmpty(strBranchNosInSql))
                    {
                        if (IsBranchHeader(currentBranchNo))//如果该机构是地区管理机构
                        {
                            // Branches are compared by their first four characters, e.g. "000105"
                            // counts as "0001". A header branch sees its subordinate branches,
                            // plus the granted branch itself if its trade_type is '1'.
                            sbConditionSql.Append(" AND left(t_rm_order_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchNosInSql + " or (trade_type = '1' and branch_no =" + strBranchNosInSql + ") )");
                        }
                        else //不是的话
                        {
                            sbConditionSql.Append(" AND left(t_rm_order_saleflow.branch_no,4)=" + strBranchNosInSql + "");
                        }
                    }
                    else
                    {
                        // "1=2" is never true, so a missing grant yields an empty report instead
                        // of an unfiltered one.
                        sbConditionSql.Append(" AND 1=2"); //不存在的机构编号
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false) //当前机构是总公司 且登录的身份标识为地区经理 
                {
                    if (!string.IsNullOrEmpty(strBranchNosInSql))
                    {
                        // An area login keeps the granted branches, minus those with trade_type
                        // '1'.
                        sbConditionSql.Append(" AND left(t_rm_order_saleflow.branch_no,4) IN(" + strBranchNosInSql + ")");
                        sbConditionSql.Append(" AND left(t_rm_order_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbConditionSql.Append(" AND 1=2"); //不存在的机构编号
                    }
                }
                else if (currentBranchNo == "0000") //当前机构是总公司 且登录的身份标识不为地区经理 
                {
                    if (!string.IsNullOrEmpty(strBranchNosInSql))
                    {
                        // Here the grant string only has to be non-empty. Rows from branches whose
                        // header is not '0000' or whose trade_type is '1' are excluded.
                        sbConditionSql.Append(" AND left(t_rm_order_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbConditionSql.Append(" AND 1=2"); //不存在的机构编号
                    }
                }
            }


            //价格数据权限
            if (UsePriceDataAuthorization())
            {
                //价格数据权限：是否有按品牌或分类的权限 和 是哪种数据权限(按品牌，按分类，所有品牌分类)
                DataRightType dataRightType;
                string valuesInSql;
                // The outputs say which kind of price right applies and give the value list
                // spliced into IN(...) below.
                var hasDataGrant = CheckDataGrant(
                    currentOperId,              // 当前操作员Id
                    out dataRightType,          //输出  按品牌/按分类/所有品牌分类
                    out valuesInSql);           //输出  用于 in (values) 查询的 values;
                if (hasDataGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // Only the exact value "1" makes brand codes match whole; anything else
                        // switches to prefix matching.
                        var brandIsOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandIsOneLevel == "1")
                        {
                            sbConditionSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", valuesInSql);
                        }
                        else
                        {
                            // A brand passes if its first two or first one characters are listed,
                            // so "A1B2" is allowed by "A1" or by "A".
                            sbConditionSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", valuesInSql);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class rights always match by prefix: class "0102" passes on "01" or "0".
                        // These filters rely on t_bd_item_info, which the inner join supplies for
                        // every row.
                        sbConditionSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", valuesInSql);
                    }
                }
                else
                {
                    // An operator without price rights gets no rows. A right other than Brand or
                    // Class adds no filter.
                    sbConditionSql.Append(" AND 1=2");
                }
            }

            // Because the flow_id fragment is always present, this Length check is always true,
            // and the WHERE clause is always emitted.
            var tmpCondition = (sbConditionSql.Length > 0) ? string.Format(" WHERE 1=1 {0}", sbConditionSql.ToString()) : "";
            var sqlString = string.Format(tmpSql, tmpCondition);

            return sqlString;
        }


    }

}
