/*
 * Builds the SQL text for the line-level order report. It starts from a fixed SELECT over
 * t_rm_order_saleflow with lookup joins, then adds a WHERE clause built from the request
 * conditions, the caller's branch scope and, when enabled, price data rights. Each filter fragment
 * starts with " AND " and goes into one StringBuilder, which is prefixed with "WHERE 1=1" only if
 * something was added. The result then fills the {0} slot of the template. Request values appear
 * only as named placeholders such as @beginDate, while branch scope and data-rights values are
 * spliced in as literal SQL.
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
    /// 订单查询（按明细）
    /// </summary>
    public partial class RptOrderQueryDetailAppService : BaseReportAppService<RptOrderQueryDetailDTO>
    {
        /// <summary>
        ///  订单查询（按明细）
        /// </summary>
        /// <param name="conditions"> 查询条件</param>
        /// <param name="currentOperId">当前登录操作员Id(权限控制时用)</param>
        /// <param name="currentBranchNo">当前机构编号(权限控制时用)</param>
        /// <param name="currentBranchTradeType">当前机构经营类型 按位 0自营 1加盟 2合伙 1001表示管理员 小于0无法操作</param>
        /// <param name="isAreaLogin">如果currentBranchNo==0000 时  区分 区域登陆 或 是总公司登录</param>
        /// <param name="currentAreaNo">当前机构区域 当登陆机构为0000且 isAreaLogin为true时有效</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // All joins are LEFT JOINs, so an order line stays even when its item, operator,
            // branch, barcode, size, color or salesman row is missing; those columns then come
            // back NULL. Size and color reach the line only through t_bd_item_barcode. tot_date
            // comes from t_rm_payflow by matching other2.
            string tmpSql = @" 
                    SELECT  t_rm_order_saleflow.flow_no ,
                            t_rm_order_saleflow.branch_no ,
                            t_bd_branch_info.branch_name ,
                            t_rm_order_saleflow.item_no ,
                            t_rm_order_saleflow.sale_price ,
                            t_rm_order_saleflow.sale_qnty AS sale_qty,
                            t_rm_order_saleflow.sale_money ,
                            t_rm_order_saleflow.oper_id ,
                            t_sys_operator.oper_name ,
                            t_rm_order_saleflow.oper_date ,
                            t_rm_order_saleflow.cust_no ,
                            dbo.fn_getName_Tel_Show('0',t_rm_order_saleflow.cust_name) as cust_name ,
                            t_rm_order_saleflow.cust_addr ,
                            dbo.fn_getName_Tel_Show('1',t_rm_order_saleflow.cust_tel) as cust_tel ,
                            t_rm_order_saleflow.order_amt ,
                            t_rm_order_saleflow.out_date ,
                            (select top 1 oper_date from t_rm_payflow where flow_no = ISNULL(t_rm_order_saleflow.other2, '')) as tot_date,
                            t_rm_order_saleflow.memo ,
                            ( CASE ISNULL(t_rm_order_saleflow.other1, '') WHEN '' THEN '未结' WHEN '1' THEN '已结' ELSE '已退' END ) AS is_tot ,
                            t_rm_order_saleflow.other1 ,
                            t_rm_order_saleflow.other2 ,
                            t_bd_item_info.item_name ,
                            t_bd_item_info.item_subno ,t_bd_item_info.item_picture ,
                            t_bd_item_info.item_clsno ,
                            t_bd_item_cls.item_clsname ,
                            t_bd_item_info.item_brand ,
                            t_bd_item_brand.item_brandname ,
                            t_bd_item_info.unit_no  ,
                            t_rm_order_saleflow.item_barcode,
                            t_bd_size_code.size_name,
                            t_bd_color_code.color_name,
                            t_rm_saleman.sale_name       
                    FROM    t_rm_order_saleflow
                            LEFT JOIN t_bd_item_info ON ( t_rm_order_saleflow.item_no = t_bd_item_info.item_no )
                            LEFT JOIN t_sys_operator ON (t_rm_order_saleflow.oper_id = t_sys_operator.oper_id)
                            LEFT JOIN t_bd_branch_info ON (t_rm_order_saleflow.branch_no = t_bd_branch_info.branch_no)
                            LEFT JOIN t_bd_item_cls ON (t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno)
                            LEFT JOIN t_bd_item_brand ON (t_bd_item_info.item_brand = t_bd_item_brand.item_brand)  
                            LEFT JOIN t_bd_item_barcode ON (t_rm_order_saleflow.item_barcode = t_bd_item_barcode.item_barcode)
                            LEFT JOIN t_bd_size_code ON (t_bd_item_barcode.size_id = t_bd_size_code.size_id)
                            LEFT JOIN t_bd_color_code ON (t_bd_item_barcode.color_id = t_bd_color_code.color_id) 
                            LEFT JOIN t_rm_saleman ON (t_rm_order_saleflow.sale_man = t_rm_saleman.sale_id)   
                    {0}
                    ";

            StringBuilder sbConditionSql = new StringBuilder();
            // A missing key, or a value that is blank after trimming, adds no filter. Only the
            // placeholder name is written here; no value is attached in this method.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_order_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_order_saleflow.oper_date <= @endDate ");
            }
            // The bound value is used as the LIKE pattern, so any wildcards must already be in the
            // parameter. Without one, the test acts as an exact match.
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
            // These tests use t_bd_item_info columns, so once set they also drop lines whose item
            // row is missing, because NULL never satisfies LIKE.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            // The returned string is concatenated straight into the SQL below, so it must already
            // be SQL-ready: one value where it is compared with "=", a list where it sits inside
            // IN(...). An empty result means no branch is granted.
            string strBranchNosInSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Only operator id "1001" skips branch scoping. Every other operator falls into
            // exactly one of the three branch cases below.
            if (currentOperId != "1001") //管理员不需要判断
            {
                if (currentBranchNo != "0000") //不是总公司
                {
                    if (!string.IsNullOrEmpty(strBranchNosInSql))
                    {
                        // Branches are compared by their first four characters, so a line from
                        // "000105" counts as "0001". A header branch sees its subordinate
                        // branches, plus the granted branch itself if its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))//如果该机构是地区管理机构
                        {
                            sbConditionSql.Append(" AND left(t_rm_order_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchNosInSql + " or (trade_type = '1' and branch_no =" + strBranchNosInSql + ") )");
                        }
                        else //不是的话
                        {
                            // A non-header branch sees only lines whose four-character prefix
                            // equals the granted value.
                            sbConditionSql.Append(" AND left(t_rm_order_saleflow.branch_no,4)=" + strBranchNosInSql + "");
                        }
                    }
                    else
                    {
                        // "1=2" is never true, so an operator with no granted branch gets an empty
                        // report rather than an unfiltered one.
                        sbConditionSql.Append(" AND 1=2"); //不存在的机构编号
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false) //当前机构是总公司 且登录的身份标识为地区经理 
                {
                    if (!string.IsNullOrEmpty(strBranchNosInSql))
                    {
                        // An area login keeps the granted branches, minus any whose trade_type is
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
                    // Here the grant string only has to be non-empty. The filter excludes branches
                    // whose header is not '0000' or whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(strBranchNosInSql))
                    {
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
                // The outputs give the kind of price right and the value list that is spliced
                // unchanged into the IN clauses below.
                var hasDataGrant = CheckDataGrant(
                    currentOperId,              // 当前操作员Id
                    out dataRightType,          //输出  按品牌/按分类/所有品牌分类
                    out valuesInSql);           //输出  用于 in (values) 查询的 values;
                if (hasDataGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // Only the exact value "1" makes brand codes match whole; any other value
                        // switches to prefix matching.
                        var brandIsOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandIsOneLevel == "1")
                        {
                            sbConditionSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", valuesInSql);
                        }
                        else
                        {
                            // A brand passes if its first two or first one characters are listed,
                            // so "A1B2" is allowed by "A1" or by "A". Both {0} slots receive the
                            // same list.
                            sbConditionSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", valuesInSql);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class rights always match by prefix: class "0102" passes on "01" or "0".
                        sbConditionSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", valuesInSql);
                    }
                }
                else
                {
                    // With price rights switched on, an operator who has none sees no lines. A
                    // right other than Brand or Class adds no filter.
                    sbConditionSql.Append(" AND 1=2");
                }
            }

            // With no conditions, operator "1001" and price rights off, the builder is empty and
            // the query runs with no WHERE clause.
            var tmpCondition = (sbConditionSql.Length > 0) ? string.Format(" WHERE 1=1 {0}", sbConditionSql.ToString()) : "";
            var sqlString = string.Format(tmpSql, tmpCondition);

            return sqlString;
        }

    }

}
