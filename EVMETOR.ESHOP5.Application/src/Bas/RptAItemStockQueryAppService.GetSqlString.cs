/*
 * Builds the SQL text for a per-branch stock report and returns it without running it. The SELECT
 * lists stock quantity, cost, sale and base prices, supplier, six code lookups, brand, branch
 * class and combination-item columns, and leaves a {0} slot for the WHERE clause. The WHERE clause
 * is made from the filter values the caller passes in, then from system settings and the
 * operator's branch, franchise and data rights. Filters refer to @name parameters, so parameters
 * with those names must be bound when the query runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptAItemStockQueryAppService : BaseReportAppService<RptAItemStockQueryDTO>
    {
        /// <summary>
        /// Every optional filter is a key in conditions; a missing key or a blank trimmed value
        /// adds no clause.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = new StringBuilder();
            // The price join matches branches on their first four characters, and info is the
            // stock row's four-character parent branch, which the franchise filter checks.
            // large_qty divides by purchase_spec only when it is above zero and not 1, which
            // avoids dividing by zero: stock 24 with spec 12 gives 2.0000. base_price falls back
            // to the item master when the branch has no price row. The comma before
            // t_bd_item_element joins it with no ON clause, and the WHERE clause supplies its
            // match.
            sql.Append(@"
                           SELECT DISTINCT 
                                t_im_branch_stock.branch_no as branch_no,
                                t_bd_branch_info.branch_name as branch_name,
                                t_bd_item_info.item_clsno as item_clsno,
                                t_bd_item_cls.item_clsname as item_clsname,   
                                t_bd_item_info.item_no as item_no,   
                                t_bd_item_info.item_subno as item_subno,   
                                t_bd_item_info.item_name as item_name,   
                                t_im_branch_stock.stock_qty as stock_qty,
                                large_qty = (CASE WHEN t_bd_item_info.purchase_spec = 1 or t_bd_item_info.purchase_spec <= 0 THEN t_im_branch_stock.stock_qty ELSE CONVERT(NUMERIC(16,4),t_im_branch_stock.stock_qty / t_bd_item_info.purchase_spec) END),	
                                t_im_branch_stock.avg_cost as cost_price,	
                                t_im_branch_stock.stock_qty *  t_im_branch_stock.avg_cost as stock_amt,
                                t_pc_branch_price.sale_price as sale_price,
                                t_im_branch_stock.stock_qty * t_pc_branch_price.sale_price as stock_sale,
                                base_price = ISNULL(t_pc_branch_price.base_price, t_bd_item_info.base_price), 
                                stock_base = t_im_branch_stock.stock_qty * ISNULL(t_pc_branch_price.base_price, t_bd_item_info.base_price),
                                t_bd_item_info.unit_no as unit_no,   
                                t_bd_item_info.item_size as item_size,   
                                t_bd_item_info.item_subname as item_subname,   
                                t_bd_item_info.purchase_tax,
                                t_bd_item_info.purchase_spec,
                                t_bd_item_info.main_supcust,
                                t_bd_item_info.item_rem,
                                sup_name=(select top 1 sup_name from t_bd_supcust_info where supcust_no=t_bd_item_info.main_supcust),
                                pro_code1 = s1.code_name, 
                                pro_code2 = s2.code_name, 
                                pro_code3 = s3.code_name, 
                                pro_code4 = s4.code_name, 
                                pro_code5 = s5.code_name, 
                                pro_code6 = s6.code_name,
                                t_bd_item_info.item_brand as item_brand,
                                t_bd_item_brand.item_brandname as item_brandname,
                                t_bd_branch_info.branch_clsno,
                                t_bd_item_element.comb_item_no,
                                a.item_name as comb_item_name
                                FROM t_im_branch_stock left join t_pc_branch_price on left(t_im_branch_stock.branch_no,4) = left(t_pc_branch_price.branch_no,4)
                                and t_im_branch_stock.item_no = t_pc_branch_price.item_no
                                inner join t_bd_item_info on t_bd_item_info.item_no = t_im_branch_stock.item_no and t_bd_item_info.sale_flag<>'2'
                                LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=t_bd_item_info.pro_code1
                                LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=t_bd_item_info.pro_code2
                                LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=t_bd_item_info.pro_code3
                                LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=t_bd_item_info.pro_code4
                                LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=t_bd_item_info.pro_code5
                                LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=t_bd_item_info.pro_code6
                                inner join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno 
                                inner join t_bd_branch_info on t_bd_branch_info.branch_no = t_im_branch_stock.branch_no AND t_bd_branch_info.trade_type = '5'
                                INNER JOIN t_bd_branch_info info ON  info.branch_no=left(t_im_branch_stock.branch_no,4)
                                left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand, 
                                t_bd_item_element left join t_bd_item_info a on  a.item_no = t_bd_item_element.comb_item_no  and a.combine_sta = 'A' 
                                {0} 
                            ");

            var where = new StringBuilder();

            where.Append(" AND (t_bd_item_info.item_no = t_bd_item_element.item_no and left(t_im_branch_stock.branch_no,4) = left(t_bd_item_element.branch_no,4)   ) ");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND t_im_branch_stock.branch_no LIKE @branch_no");
            }

            // Matches either the stocked item or the combination item on the element row, so
            // searching by a combination number finds its parts.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND (t_im_branch_stock.item_no LIKE @item_no or t_bd_item_element.comb_item_no Like @item_no ) ");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND t_bd_item_info.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND t_bd_item_info.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND t_bd_item_info.item_rem LIKE @item_rem");
            }
            // a is left-joined only for combination items with combine_sta 'A', so a.item_name is
            // null otherwise and only the item's own name can match.
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND (t_bd_item_info.item_name LIKE @item_name  or a.item_name like @item_name )");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND t_bd_item_info.item_supcust LIKE @item_supcust");
            }
            // ISNULL turns a missing branch class into '', so a pattern such as '%' still matches
            // those branches.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }


            // The value must be a non-empty string and also convert to a decimal before the upper
            // stock bound is added; the bound is strict, so stock equal to it is excluded.
            if (conditions.ContainsKey("stock_less") &&
                !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                if (conditions["stock_less"].ToObject<decimal?>() != null)
                    where.Append(" AND t_im_branch_stock.stock_qty < @stock_less");
            }
            // Lower stock bound, also strict: with 5, a quantity of 5 is excluded.
            if (conditions.ContainsKey("stock_more") &&
                !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                if (conditions["stock_more"].ToObject<decimal?>() != null)
                    where.Append(" AND t_im_branch_stock.stock_qty > @stock_more");
            }
            // Applied only when the flag is present and true; this keeps only positive stock.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                where.Append(" AND t_im_branch_stock.stock_qty > 0");
            }

            // With the default setting "0", operators see only the branches granted to them,
            // except operator "1001" and an operator at branch "0000" who did not log in by area.
            if (SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "0")
            {
                // The returned string goes straight inside IN(...), so it must already be a list
                // of SQL literals.
                string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (currentOperId != "1001")
                {
                    // This if has no braces; the if/else below is its only statement. An empty
                    // grant list adds 1=2, which returns no rows.
                    if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))

                        if (!string.IsNullOrEmpty(branchNoStr))
                        {
                            where.Append(" AND left(t_im_branch_stock.branch_no,4) IN(" + branchNoStr + ")");
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                }
            }

            //商场模式下加盟商销售数据的权限控制
            if (SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")
            {
                // Trade type "0" gets no franchise filter. Type "8" sees only its own parent
                // branch. Every other type has type-8 parent branches hidden.
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0")
                {
                    where.Append(" AND info.trade_type <> '8' ");
                }
                if (currentBranchTradeType == "8")
                {
                    where.AppendFormat(" AND info.trade_type = '8' AND info.branch_no='{0}'", (currentBranchNo ?? "").Replace("'", "''"));
                }
            }

            // 是否使用价格权限
            bool bUsePriceRight = UsePriceDataAuthorization();

            DataRightType rightType = DataRightType.NFALL;
            string rightStr;
            // The grant is always looked up but only used when price authorization is on;
            // rightType and rightStr come from the out parameters.
            bool bRight = CheckDataGrant(currentOperId, out rightType, out rightStr);
            if (bUsePriceRight)
            {
                if (bRight)
                {
                    if (rightType == DataRightType.BNAM)
                    {
                        //商品品牌权限
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With setting "1", brands must match the granted list exactly. Otherwise
                        // a brand passes when its first two or first one characters are in the
                        // list, so brand "0312" passes for '03'.
                        if (brand_one_level_6bit == "1")
                        {
                            where.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", rightStr);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", rightStr);
                        }
                    }
                    else if (rightType == DataRightType.BTYP)
                    {
                        //商品类别权限
                        where.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", rightStr);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }

            var whereStr = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            // The SQL contains no other braces, so string.Format changes only the {0} slot.
            string sqlString = string.Format(sql.ToString(), whereStr);
            return sqlString;
        }


    }
}
