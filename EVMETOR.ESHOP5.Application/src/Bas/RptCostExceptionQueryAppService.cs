/*
 * Builds a report of branch stock rows whose average cost does not fit the branch's prices.
 * GetSqlString fills a SELECT over branch stock, item info, branch price and supplier tables with
 * a WHERE clause. That clause holds the join conditions, the cost tests, optional LIKE filters and
 * a branch-access restriction. GetParams supplies the values for those LIKE placeholders, so a
 * filter key has to be handled in both methods under the same name. The totals expression and the
 * default sort are given alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    
    /// <summary>
    /// 进销存异常查询 的应用服务
    /// </summary>
    public class RptCostExceptionQueryAppService : BaseReportAppService<RptCostExceptionQueryDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId
             , string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} after the FROM list receives the whole WHERE clause. It begins with "where
            // 1=1" so that every appended condition can start with AND.
            StringBuilder sb = new StringBuilder();
            // stock_amt is computed per row as stock_qty times avg_cost, e.g. 10 × 2.5 = 25. The
            // tables are listed with commas, so the only joins are the equality conditions added
            // to the WHERE clause.
            sb.Append(@"SELECT DISTINCT 
                  		  t_im_branch_stock.branch_no branch_no,
                  		  t_bd_item_info.item_clsno as item_clsno,
                          t_bd_item_info.item_no as item_no,t_bd_item_info.item_picture,
                          t_bd_item_info.item_subno as item_subno,   
                          t_bd_item_info.item_name as item_name,   
                          t_im_branch_stock.stock_qty as stock_qty,	
                  		  t_im_branch_stock.avg_cost as cost_price,	
                          t_im_branch_stock.stock_qty * t_im_branch_stock.avg_cost as stock_amt,
                          t_pc_branch_price.sale_price as sale_price,
                          t_pc_branch_price.vip_price as vip_price,
                          t_pc_branch_price.price as price,
                          t_bd_item_info.unit_no as unit_no,   
                          t_bd_item_info.item_size as item_size,   
                  		  t_bd_item_info.product_area as product_area,		
                  		  t_bd_item_info.purchase_tax,
                  		  t_bd_item_info.purchase_spec,
                  		  t_bd_item_info.main_supcust,
                  		  t_bd_supcust_info.sup_name,
                          selected = 0
                     FROM t_im_branch_stock,
                          t_bd_item_info ,t_pc_branch_price,t_bd_supcust_info
                    {0}  ");

            StringBuilder sb_where = new StringBuilder();
           // These are inner equality joins. A stock row is dropped if its item has no supplier
           // row matching main_supcust or no branch price row.
           sb_where.Append(" and t_im_branch_stock.item_no = t_bd_item_info.item_no");
	        sb_where.Append(" and t_bd_item_info.main_supcust = t_bd_supcust_info.supcust_no");
            sb_where.Append(" and t_im_branch_stock.item_no = t_pc_branch_price.item_no");
	        // Prices are matched on the first four characters of the stock branch number, e.g.
	        // stock branch 000101 uses the price rows of branch 0001.
	        sb_where.Append(" and LEFT(t_im_branch_stock.branch_no,4) = t_pc_branch_price.branch_no");
	        // A row qualifies if any one test holds: negative cost, cost above the sale price,
	        // cost above a positive member price, or cost more than 1.5 times or less than half
	        // the purchase price. With a price of 10, any cost above 15 or below 5 qualifies.
	        sb_where.Append(" and ( t_im_branch_stock.avg_cost<0");
	        sb_where.Append(" or t_im_branch_stock.avg_cost> t_pc_branch_price.sale_price");
	        sb_where.Append(" or ( t_im_branch_stock.avg_cost> t_pc_branch_price.vip_price and t_pc_branch_price.vip_price>0)");
	        sb_where.Append(" or t_im_branch_stock.avg_cost> t_pc_branch_price.price * 1.5");
	        sb_where.Append(" or t_im_branch_stock.avg_cost< t_pc_branch_price.price * 0.5 )");
	        // Rows with both zero cost and zero quantity are excluded even when a test matches.
	        // For example, with a price of 10, a cost of 0 would otherwise pass the below-half
	        // test.
	        sb_where.Append(" and not ( t_im_branch_stock.avg_cost = 0 and t_im_branch_stock.stock_qty = 0 )");

            // A key that is present with a JSON null value reaches Trim on null here, so callers
            // have to omit the key or send a string. The same holds for the filters below.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            { // 条件 门店编号
                sb_where.Append(" and t_im_branch_stock.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            { // 供应商编号
                sb_where.Append(" AND  t_bd_supcust_info.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            { // 商品分类编码
                sb_where.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            // In GetParams the item_no value gets a leading %, so it matches anywhere in the code,
            // while the other filters match only as prefixes.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            { // 商品编码
                sb_where.Append(" AND t_bd_item_info.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            { // 商品副条码
                sb_where.Append(" AND t_bd_item_info.item_subno like @item_subno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            { // 商品品牌编码
                sb_where.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }
            #region 数据权限处理

            // The branch list returned here decides the access clause below. The check that
            // follows skips the restriction entirely for operator 1001, who sees all rows.
            string operBranchText = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {

                // For a login outside 0000, a branch header sees price rows of branches it heads
                // plus its own branch when that branch has trade_type '1'. Other branches see only
                // their own price rows. An empty grant list appends 1=2, which returns no rows.
                if (currentBranchNo != "0000")
                {
                    // 如果不是总部分支机构，就不可以操作其他分支机构了
                    if (!string.IsNullOrEmpty(operBranchText))
                    {
                        // 判断是否是门店主控台
                        if (IsBranchHeader(currentBranchNo))
                        { // 是则查询总分支（本分支）的数据
                            sb_where.AppendFormat(" AND t_pc_branch_price.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", operBranchText);
                        }
                        else
                        {
                            sb_where.Append(" AND t_pc_branch_price.branch_no=" + operBranchText);
                        }
                    }
                    else
                    {
                        sb_where.Append(" AND 1=2");

                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // 如果是总部分支机构且是区域登录，那么就可以操作登录区域下的所有分支机构了（不管是门店还是机构）
                    if (!string.IsNullOrEmpty(operBranchText))
                    {
                        // For a 0000 area login, price rows are limited to the granted list, which
                        // is placed as-is inside IN(...).
                        sb_where.Append(" AND t_pc_branch_price.branch_no IN(" + operBranchText + ")");
                    }
                    else
                    {
                        sb_where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // For a plain 0000 login, any non-empty grant list adds the same clause. That
                    // clause drops price rows of branches whose branch_header is not '0000', and
                    // the list's own contents are not used.
                    if (!string.IsNullOrEmpty(operBranchText))
                    {
                        sb_where.Append(" AND t_pc_branch_price.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                    {
                        sb_where.Append(" AND 1=2");
                    }
                }
            }
            #endregion


            // The join conditions are always appended, so sb_where is never empty at this point
            // and the where clause is always produced.
            string conditionStr = sb_where.Length > 0 ? string.Format("where 1=1 {0}", sb_where.ToString()) : "";
            string sql = string.Format(sb.ToString(), conditionStr);
            return sql;
        }

        /// <summary>
        /// Only quantity and the cost-based stock amount are totalled; the price columns have no
        /// totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(stock_amt) AS stock_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }

        /// <summary>
        /// Each check mirrors a LIKE condition in GetSqlString, so every placeholder appended there
        /// has a parameter here, and vice versa.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            { // 供应商编号
                ps.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            { // 品牌编号
                ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            { //商品编码
                // The value is wrapped as %value%, so "123" also matches "A1234".
                ps.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            { // 商品分类
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            { // 商品副条码 
                ps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            { // 门店编号
                // The branch_no value is a prefix, e.g. "0001" matches 0001 and 000101.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            
            return ps;
        }

    }
}
