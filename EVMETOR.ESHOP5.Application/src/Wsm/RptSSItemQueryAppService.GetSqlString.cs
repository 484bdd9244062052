/*
 * Builds the T-SQL text for a per-item report over sheet lines. The query joins item info, sheet
 * detail and sheet master, sums quantities and amounts per item, and looks up the category name
 * and six code names through correlated subqueries. GetSqlString adds fixed join and status
 * filters first, then one optional filter for each non-blank condition, then branch and data-right
 * restrictions that depend on the login, and finally GROUP BY and HAVING. All of this goes into
 * the {0} slot of the main query. Condition values appear only as named parameters such as
 * @beginDate, so whatever runs this text must bind one for each non-blank key, while grant strings
 * are spliced in verbatim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 商品查询Application服务
    /// </summary>
    public partial class RptSSItemQueryAppService : BaseReportAppService<RptSSItemQueryDTO>
    {
        #region override

        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登陆用户</param>
        /// <param name="currentBranchNo">登陆用户网点</param>
        /// <param name="currentBranchTradeType">登陆用户网点贸易类型1直营2加盟3合作</param>
        /// <param name="isAreaLogin">是否区域登陆</param>
        /// <param name="currentAreaNo">区域编码</param>
        /// <returns>Sql</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot takes the whole WHERE, GROUP BY and HAVING tail, and the tables use
            // comma joins, so their join predicates live in that tail. Free quantity counts toward
            // sml_real_qty but not toward sml_sub_amt: with real 10, send 2 and order 3, the
            // quantity is 10+2-3=9 and the amount is (10-3) × valid_price.
            const string mainSql = @" 
              SELECT  b.item_no as item_no ,   --款号
                          (select  item_clsname from t_bd_item_cls 
                          where t_bd_item_cls.item_clsno = a.item_clsno) as item_clsname,---类别名称
                          a.item_clsno as item_clsno,---类别编码
                          a.item_name as item_name,  --款号名称
                          item_picture=max(a.item_picture),
                          a.item_subno as item_subno,---自编码
                          sum(isnull(b.send_qty,0)) as send_qty,--赠送数量            
                          sum(b.real_qty + isnull(b.send_qty,0)-isnull(b.order_qty,0)) as sml_real_qty, --小计数量 
                          sum((b.real_qty-isnull(b.order_qty,0)) * b.valid_price) as sml_sub_amt, --小计金额
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=a.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=a.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=a.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=a.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=a.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=a.pro_code6) as pro_code6 
                    FROM t_bd_item_info a,   
                         t_wm_sheet_detail b,   
                         t_wm_sheet_master c                
                  
            {0}";
            // Every fragment begins with " AND", which depends on the "WHERE 1=1" prefix added
            // just before formatting.
            var whereBuilder = new StringBuilder();
            // These two predicates turn the comma join into real joins; without them every item
            // row would pair with every sheet line.
            whereBuilder.Append(" AND b.sheet_no = c.sheet_no");
            whereBuilder.Append(" AND a.item_no = b.item_no");
            whereBuilder.Append(" AND c.trans_no = 'SS'");
            whereBuilder.Append(" AND ( c.order_status = '0' or c.order_status='1' )");
            whereBuilder.Append(" AND c.approve_flag='1'");
            // Style 121 cut to 10 characters gives yyyy-mm-dd text, so the time of day is ignored
            // and a sheet valid through today is still included.
            whereBuilder.Append(" AND ( convert(varchar(10),c.valid_date,121) >= convert(varchar(10),getdate(),121))");


            // 单据日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // A condition applies only when its key exists and its value is non-blank after
                // trimming; a missing key, a null token or plain whitespace adds no filter.
                whereBuilder.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // LIKE lets the bound value carry its own wildcards; a value without wildcards
                // matches exactly.
                whereBuilder.Append(" AND c.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND c.supcust_no like @supcust_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND b.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND a.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                // Compares the first four characters of the sheet's branch with branches whose
                // class matches @branch_area.
                whereBuilder.Append(" AND left(c.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>()?.Trim()))
            {
                // Only customers flagged 'C' in a matching class pass.
                whereBuilder.Append(" AND c.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }

            // 权限：网点
            var branchGrants = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Branch limits skip the super operator; other users fall into a non-"0000" branch,
            // "0000" with area login, or "0000" without it, and an empty grant string yields
            // "1=2", which returns no rows.
            if (currentOperId != BaseReportAppService<RptSSItemQueryDTO>.SupperOperId)
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchGrants))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, sheets count when their four-character branch
                            // lists branchGrants as its header, or is branchGrants itself with
                            // trade_type '1'.
                            whereBuilder.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrants + " or (trade_type = '1' and branch_no =" + branchGrants + ") )");
                        }
                        else
                        {
                            // A non-header branch sees only sheets whose first four branch
                            // characters equal branchGrants.
                            whereBuilder.Append(" AND left(c.branch_no,4)=" + branchGrants);
                        }
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchGrants))
                    {
                        // For area login, branchGrants is read as an IN list, and the next line
                        // removes any branch with trade_type '1'.
                        whereBuilder.Append(" AND left(c.branch_no,4) IN(" + branchGrants + ")");
                        whereBuilder.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchGrants))
                    {
                        // The grant string is only tested for emptiness; the filter keeps branches
                        // not listed as having a header other than '0000' or trade_type '1', so a
                        // branch missing from t_bd_branch_info still passes.
                        whereBuilder.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
            }

            // 数据权限
            DataRightType dataRightType;
            string brandGrant;

            // When this returns false, no data-right filter is added whatever the grants are.
            bool isNeedHandleDateGrant = this.UsePriceDataAuthorization();
            bool hasDataGrant = this.CheckDataGrant(currentOperId, out dataRightType, out brandGrant);

            if (isNeedHandleDateGrant)
            {
                if (hasDataGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // The setting defaults to "0"; only "1" switches to a full brand-code
                        // match.
                        var brand_six = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_six == "1")
                        {
                            whereBuilder.AppendFormat(" AND (a.item_brand IN({0})) ", brandGrant);
                        }
                        else
                        {
                            // Brands match on one- or two-character prefixes: brand "AB123" passes
                            // for grant 'A' or 'AB'.
                            whereBuilder.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", brandGrant);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        // Categories use the same prefix rule; any right type other than Brand or
                        // Category adds no filter.
                        whereBuilder.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", brandGrant);
                    }
                }
                else
                {
                    // With authorization on but no grant, no rows are returned.
                    whereBuilder.Append(" AND 1=2");
                }
            }
            // GROUP BY is appended to the same builder, so it must stay after every AND fragment.
            whereBuilder.Append(@"  
                   group by a.item_clsno,
                         b.item_no,
                         a.item_name,
                         a.item_subno,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6 ");
            // Drops items whose net quantity is negative; zero is kept.
            whereBuilder.Append(" HAVING sum(b.real_qty + isnull(b.send_qty,0)-isnull(b.order_qty,0))>=0 ");
            string whereString = whereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereBuilder.ToString()) : string.Empty;
            string sql = string.Format(mainSql, whereString);
            return sql;
        }



        #endregion
    }
}
