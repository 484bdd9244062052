/*
 * Builds the SQL for an out-of-stock report over branch barcode stock, in one of two modes chosen
 * from system settings: stock below a target minimum, or stock at zero. GetSqlString reads the
 * settings first and throws before building any SQL if neither mode is on. It then picks the
 * template and fills its {0} slot with one StringBuilder of filters, appended in this order: area
 * branches, request conditions, the stock-not-zero option, then data rights. GetSumSqlString
 * returns a sum over stock_qty, a column both templates select.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public partial class RptStockOutQueryAppService : BaseReportAppService<RptStockOutQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string areaBranchFilter = string.Empty;
            #region 处理分区内门店登陆查询的情况
            if (isAreaLogin)
            {
                // As in the item-back report, currentAreaNo must not be null when isAreaLogin is
                // true, and a blank area or an empty grant list adds no area filter.
                if (currentAreaNo.Trim().Length > 0)
                {
                    //返利分区只允许查看自己所在分区的信息
                    IOperGrantService operGrantService = new OperGrantService();
                    List<string> areaBranchNoList = operGrantService.GetGrantBranch(string.Empty, "0000", isAreaLogin, currentAreaNo).GrantBranchNoList();

                    if (areaBranchNoList.Count > 0)
                    {
                        string UniqueBranchNo = areaBranchNoList.FirstOrDefault();
                        // Only the first four characters of the stock row's branch number are
                        // compared to the granted list, so branch 000105 is kept when 0001 is
                        // granted. Embedded quotes in each entry are doubled.
                        areaBranchFilter = " AND left(c.branch_no,4) IN (" + string.Join(",", areaBranchNoList.Select(b => "'" + b.Replace("'", "''") + "'")) + ") ";
                    }
                }
            }
            #endregion

            StringBuilder whereBuilder = new StringBuilder();
            whereBuilder.Append(areaBranchFilter);

            // Both settings default to "0". Only their first character is tested, so a value such
            // as 1xx still counts as on.
            string Bi_oos_limit = _sysSetSrv.GetSystemValByVarId("bi_oos_limit", "0");
            string Bi_oos_zero = _sysSetSrv.GetSystemValByVarId("bi_oos_zero", "0");
            string bi_jdms;
            // bi_oos_limit wins when both settings are on and selects the minimum-quantity mode.
            // The zero-stock mode applies only when bi_oos_limit is off and bi_oos_zero is on.
            if (Bi_oos_limit.Substring(0, 1) == "1")
            {
                bi_jdms = "item";
            }
            else if (Bi_oos_zero.Substring(0, 1) == "1")
            {
                bi_jdms = "stock";
            }
            else
            {
                // With neither mode on, the caller gets this exception instead of a query.
                throw new Exception("没有进行断色断码设置，无法查询！");
            }
            StringBuilder sql = new StringBuilder();
            if (bi_jdms == "item")
            {
                // In minimum-quantity mode, subquery d keeps each distinct branch, item and
                // barcode whose stock is below min_qty in t_im_stock_target: stock 2 against
                // min_qty 5 qualifies, stock 5 does not. The comma joins put their join conditions
                // and the {0} filters in one WHERE clause.
                sql.Append(@"select a.item_clsno,a.item_picture,
	                            dbo.fn_get_cls_name(a.item_clsno) as item_clsname,
	                            a.item_no,
	                            a.item_subno,
	                            color_name =  (SELECT color_name FROM t_bd_color_code cc WHERE cc.color_id =  b.color_id),
	                            size_name =  (SELECT size_name FROM t_bd_size_code sc WHERE sc.size_id =  b.size_id),
	                            c.branch_no,
	                            dbo.fn_get_branch_name(c.branch_no) as branch_name,
	                            a.item_name,
	                            b.item_barcode,
	                            a.item_size,
	                            c.stock_qty 
                            from t_bd_item_info a, t_bd_item_barcode b, t_im_barcode_stock c,
	                            ( select distinct a.branch_no,a.item_no,a.item_barcode 
                                from t_im_barcode_stock a, t_im_stock_target b 
	                            where a.branch_no=b.branch_no
                                    and a.item_no=b.item_no  AND a.item_barcode=b.item_barcode
                                    and a.stock_qty<b.min_qty) d
                            where b.item_no=a.item_no and    
                                c.item_no=b.item_no and  c.item_barcode=b.item_barcode and 
	                            d.item_no=c.item_no and  d.branch_no=c.branch_no
                                and d.item_barcode=c.item_barcode
                                and a.item_stock ='1' 
                                {0}");
            }
            if (bi_jdms == "stock")
            {
                // In zero-stock mode, d lists the branch, item and barcode combinations whose
                // stock_qty is exactly 0. In both modes only items with item_stock '1' are
                // reported.
                sql.Append(@"select a.item_clsno,dbo.fn_get_cls_name(a.item_clsno) as item_clsname,
		                        a.item_no,
		                        a.item_subno,a.item_picture,
		                        color_name =  (SELECT color_name FROM t_bd_color_code cc WHERE cc.color_id =  b.color_id),
	                            size_name =  (SELECT size_name FROM t_bd_size_code sc WHERE sc.size_id =  b.size_id),
		                        c.branch_no,
		                        dbo.fn_get_branch_name(c.branch_no) as branch_name,
		                        a.item_name,
		                        b.item_barcode,
		                        a.item_size,
		                        c.stock_qty 
	                        from t_bd_item_info a, t_bd_item_barcode b, t_im_barcode_stock c,
		                        (select distinct branch_no,item_no,item_barcode from t_im_barcode_stock where t_im_barcode_stock.stock_qty=0 group by branch_no,item_no,item_barcode ) d
	                        where b.item_no=a.item_no and 
                                c.item_no=b.item_no and c.item_barcode=b.item_barcode and
		                        c.item_no=d.item_no and 
		                        c.branch_no=d.branch_no  AND d.item_barcode=c.item_barcode and
		                        a.item_stock ='1' 
                                {0}
                                ");
            }


            // The filters use alias a for item info and c for barcode stock, which both templates
            // define.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.item_no like @item_no ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch number is matched with LIKE here, so a bound value containing wildcards
                // can select several branches.
                whereBuilder.Append(" AND c.branch_no like @branch_no");
            }

            // The stock-not-zero filter applies only when the value is exactly 1. isnull turns a
            // missing quantity into 0, so those rows are dropped as well.
            if (conditions.Keys.Contains("chkStockNotNil") &&
           conditions["chkStockNotNil"].ToObject<string>().Trim().Equals("1"))
            {
                whereBuilder.Append(" AND isnull(c.stock_qty,0) <> 0");
            }

            #region 部分权限判定
            DataRightType dataRight; string rightsValues;
            bool startPDG = UsePriceDataAuthorization();

            // Rights apply to a.item_brand and a.item_clsno. Brands match exactly or by a one- or
            // two-character prefix, depending on brand_one_level_6bit, and classes match by
            // prefix. rightsValues must already be a list of quoted SQL literals.
            bool hasRight = CheckDataGrant(currentOperId, out dataRight, out rightsValues);
            if (startPDG)
            {
                if (hasRight)
                {
                    if (dataRight == DataRightType.Brand)
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            whereBuilder.AppendFormat(" AND (a.item_brand IN({0})) ", rightsValues);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", rightsValues);
                        }
                    }
                    else if (dataRight == DataRightType.Cls)
                    {
                        whereBuilder.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", rightsValues);
                    }
                }
                else
                {
                    // Without a grant under price authorization, 1=2 empties the result.
                    whereBuilder.Append(" AND 1=2");
                }
            }
            #endregion

            // Each template has exactly one {0}, at the end of its WHERE clause, so the filters
            // land there.
            string strSqlDo = string.Format(sql.ToString(), whereBuilder);
            return strSqlDo;
        }

        /// <summary>
        /// Summing stock_qty works in either mode, because both templates select c.stock_qty under
        /// that name.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "sum(stock_qty) as stock_qty";
        }

    }
}
