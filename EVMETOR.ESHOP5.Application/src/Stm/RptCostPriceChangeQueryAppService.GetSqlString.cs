/*
 * Builds the T-SQL text for a report of approved 'PC' price-change sheets within a work-date
 * range. It lists old and new prices per item together with item, branch and promotion code names.
 * The base query has two placeholders: {0} takes the optional filter clause and {1} takes a stock
 * quantity expression chosen from the operator's stock right. The filters come from the conditions
 * dictionary, the login's branch scope and the brand or class data grant. Filter values are
 * @-parameters the caller must bind, including @oper_date_start and @oper_date_end, which the base
 * query always uses.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptCostPriceChangeQueryAppService : BaseReportAppService<RptCostPriceChangeQueryDTO>
    {
        /// <summary>
        /// The stock right is looked up first because it decides whether stock quantities, and the
        /// price difference weighted by them, are shown or replaced by zero.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            OperGrantService operGrantService = new OperGrantService();
            bool hasStockRight = operGrantService.HasStockRight(currentOperId);

            StringBuilder selectSql = new StringBuilder();
            // {1} appears twice, in diff_price and stock_qty, so hiding stock also zeroes the
            // difference: old price 10, new price 12 and stock 5 give 10 with the right and 0.00
            // without it. The work date is converted with style 20 and cut to ten characters, so
            // the date parameters are compared as yyyy-mm-dd text.
            selectSql.Append(@"SELECT DISTINCT t_pc_price_flow_detail.sheet_no, 
                         t_pc_price_flow_master.branch_no,
                         t_bd_branch_info.branch_name,
                         t_pc_price_flow_detail.item_no,   
                         t_pc_price_flow_detail.start_date,   
                         t_pc_price_flow_detail.end_date,   
                         t_pc_price_flow_detail.old_price,   
                         t_pc_price_flow_detail.new_price, 
                         (t_pc_price_flow_detail.new_price-t_pc_price_flow_detail.old_price)*{1} as diff_price,   
                         t_bd_item_info.item_name,   
                         t_bd_item_info.item_subno,   
                         t_pc_price_flow_master.trans_no,   
                         t_pc_price_flow_master.valid_date,   
                         t_pc_price_flow_detail.begin_time,   
                         t_pc_price_flow_detail.end_time,   
                         t_pc_price_flow_master.oper_date , 
                         t_pc_price_flow_detail.week,   
                         t_pc_price_flow_detail.old_price1,   
                         t_pc_price_flow_detail.old_price2,   
                         t_pc_price_flow_detail.old_price3,   
                         t_pc_price_flow_detail.old_price4,   
                         t_pc_price_flow_detail.new_price1,   
                         t_pc_price_flow_detail.new_price2,   
                         t_pc_price_flow_detail.new_price3,   
                         t_pc_price_flow_detail.new_price4,
                         t_pc_price_flow_detail.old_vip2,
                         t_pc_price_flow_detail.old_vip3,
                         t_pc_price_flow_detail.old_vip4,
                         t_pc_price_flow_detail.old_vip5,
                         t_pc_price_flow_detail.new_vip2,
                         t_pc_price_flow_detail.new_vip3,
                         t_pc_price_flow_detail.new_vip4,
                         t_pc_price_flow_detail.new_vip5,t_bd_item_info.item_picture,
                         t_bd_item_info.item_clsno,t_pc_price_flow_master.branch_list,
                         stock_qty = {1},
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=t_bd_item_info.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=t_bd_item_info.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=t_bd_item_info.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=t_bd_item_info.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=t_bd_item_info.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=t_bd_item_info.pro_code6) as pro_code6     
                        FROM t_pc_price_flow_master,   
                         t_pc_price_flow_detail,   
                         t_bd_item_info,t_bd_branch_info      
                       WHERE ( t_pc_price_flow_detail.item_no = t_bd_item_info.item_no ) and  
                             (t_bd_branch_info.branch_no = t_pc_price_flow_master.branch_no) and
                             ( t_pc_price_flow_detail.sheet_no = t_pc_price_flow_master.sheet_no ) and   
                             ( CONVERT(VARCHAR(10),t_pc_price_flow_master.work_date,20) between @oper_date_start and @oper_date_end) AND    
                             t_pc_price_flow_master.trans_no='PC' and t_pc_price_flow_master.approve_flag = '1' 
                            {0}");

            StringBuilder whereSql = new StringBuilder();
            // Each text filter is added only when its key is present and the trimmed value is
            // non-empty.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND ( t_pc_price_flow_detail.item_no like @item_no )");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND ( t_bd_item_info.item_subno like @item_subno) ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND ( t_pc_price_flow_master.sheet_no like @sheet_no)  ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND ( t_bd_item_info.item_clsno like @item_clsno) ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A branch matches either as the sheet's own branch or when @branch_no1 occurs
                // anywhere inside the sheet's branch_list text, so a sheet issued for several
                // branches appears under each of them.
                whereSql.Append(" AND ( t_pc_price_flow_master.branch_no like @branch_no or charindex(@branch_no1,branch_list) > 0)");
            }
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Quotes are doubled because the branch number is embedded in quoted SQL literals
            // below.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");

            // Operator id "1001" is exempt from branch scope.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // For area logins the scope is appended straight to the base query text after
                    // the {0} placeholder. A sheet qualifies when its four-character branch is
                    // granted or when any granted value occurs inside branch_list. The leading
                    // "1=2" lets every value be joined with "or".
                    selectSql.Append(" AND (left(t_pc_price_flow_master.branch_no,4) IN(" + grantBranch + ") or (1=2 ");
                   // Each element of the comma-separated grant list is placed unchanged into a
                   // charindex call, the same text that is used in the IN list above.
                   var tempArray= grantBranch.Split(',');
                    for (int i = 0; i < tempArray.Length; i++)
                    {
                       selectSql.Append($" or charindex({tempArray[i]},branch_list) > 0 ");
                    }
                    selectSql.Append("     ))");
                    // Area results are further limited to branches headed by "0000" whose trade
                    // type is not '1'.
                    selectSql.Append(" and t_bd_branch_info.branch_header='0000' and t_bd_branch_info.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // A login at branch "0000" sees sheets from branches headed by "0000"
                        // whose trade type is not '1'.
                        whereSql.Append("  and t_bd_branch_info.branch_header='0000' and t_bd_branch_info.trade_type!='1'  ");
                    }
                    else if (this.IsBranchHeader(currentBranchNo))
                    {
                        // A branch header sees sheets whose four-character branch it heads, plus
                        // its own code when its own row has trade type '1'; branch_list is not
                        // searched in this case.
                        whereSql.Append(" and left(t_pc_price_flow_master.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                    }
                    else
                    {
                        // Any other branch sees only sheets whose branch starts with its own
                        // four-character code.
                        whereSql.Append(" and left(t_pc_price_flow_master.branch_no,4) = '" + safeBranchNo + "' ");
                    }
                }
            }

            Domain.Admin.Contract.DataRightType dataRight;
            string allGrantLevels;
            bool useAuthorization = this.UsePriceDataAuthorization();
            // The grant is checked regardless of the switch, but its result only matters when
            // price data authorization is on.
            bool operGranted = this.CheckDataGrant(currentOperId, out dataRight, out allGrantLevels);
            if (useAuthorization)
            {
                if (operGranted)
                {
                    if (dataRight == Domain.Admin.Contract.DataRightType.BrandLevelRight)
                    {
                        // With the system value "1", brand codes must match a granted level whole;
                        // otherwise a two-character or one-character prefix match is enough.
                        var brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", allGrantLevels);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", allGrantLevels);
                        }
                    }
                    else if (dataRight == Domain.Admin.Contract.DataRightType.ClassLevelRight)
                    {
                        // Class codes pass when their first two characters or first character
                        // appear among the granted levels.
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", allGrantLevels);
                    }
                }
                else
                {
                    // Without a data grant the predicate is never true, so no rows are returned.
                    whereSql.Append(" AND 1=2");
                }
            }

            // The filter clause fills {0}, and the stock expression fills {1}; isnull turns a
            // missing stock quantity into 0 for operators with the stock right.
            var strWhere = string.Format(selectSql.ToString(), whereSql, hasStockRight ? "isnull(t_pc_price_flow_detail.stock_qty,0)" : "0.00");

            return strWhere;
        }



        /// <summary>
        /// Each ProCode property reads its item_pro_code setting from database configuration on
        /// every access and yields "0" when the setting is absent.
        /// </summary>
        public string ProCode1
        {
            get
            {
                return ConfigManager.GetDBConfig<string>("item_pro_code1", "0");
            }
        }
        public string ProCode2
        {
            get
            {
                return ConfigManager.GetDBConfig<string>("item_pro_code2", "0");
            }
        }
        public string ProCode3
        {
            get
            {
                return ConfigManager.GetDBConfig<string>("item_pro_code3", "0");
            }
        }
        public string ProCode4
        {
            get
            {
                return ConfigManager.GetDBConfig<string>("item_pro_code4", "0");
            }
        }
        public string ProCode5
        {
            get
            {
                return ConfigManager.GetDBConfig<string>("item_pro_code5", "0");
            }
        }
        public string ProCode6
        {
            get
            {
                return ConfigManager.GetDBConfig<string>("item_pro_code6", "0");
            }
        }
    }

}
