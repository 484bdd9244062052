/*
 * Builds the T-SQL text for a store replenishment trace report that merges two kinds of approved
 * sheets: store requisition orders ('DY' rows from t_pm_sheet_*) and stock deliveries ('AP' rows
 * from t_im_sheet_*). GetSqlString assembles one WHERE clause per half from fixed join and status
 * rules, the optional filters in the conditions dictionary, and any brand or category data grant.
 * It then adds an outer branch-permission filter that depends on how the operator logged in. All
 * three clauses are placed into the template through string.Format. GetDefaultSort supplies the
 * sort column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using Newtonsoft.Json.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 门店要货追踪报表
    /// </summary>
	public partial class RptReplenishTraceStoreBranchItemAppService : BaseReportAppService<RptReplenishTraceStoreBranchItemDTO>
	{
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// The inner aa is a UNION of two grouped halves that share one column layout. In both,
			// branch_no is the requesting store and d_branch_no is the shipping store; the
			// delivery half swaps im.branch_no and im.d_branch_no to fit this. Each stock column
			// sums t_im_branch_stock over every trade_type '5' branch longer than four characters
			// whose first four characters match the store's. For example, store '0101' gets the
			// stock of '010101' and '010102', and ISNULL gives 0 when there is none. {0}, {1} and
			// {2} are filled by string.Format, so any literal brace added to this SQL must be
			// doubled.
			string strSql = @" 
SELECT  item_no ,
        branch_no ,
        branch_name ,
        d_branch_no ,
        d_branch_name ,
        item_subno ,
        item_name ,
        item_clsno ,
        item_clsname ,
        item_size ,
        item_brand ,
        brand_name ,
        price ,
        sale_price ,
        main_supcust ,
        sub_amt ,
        real_qty ,
        stock_qty ,item_picture,
        y_stock_qty,       
        item_barcode ,
        case when produce_date is not null then produce_date else '' end AS produce_date,
        pro_code1, pro_code2, pro_code3,  pro_code4, pro_code5 , pro_code6,unit_no,trans_no
FROM    ( (SELECT   a.item_no , --款号
                    b.branch_no , --要货分店
                    branch_name = ( SELECT  branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   t_bd_branch_info.branch_no = b.branch_no
                                  ) , ---要货分店名称
                    b.d_branch_no ,  -- 发货分店编码
                    d_branch_name = ( SELECT    branch_name
                                      FROM      t_bd_branch_info
                                      WHERE     t_bd_branch_info.branch_no = b.d_branch_no
                                    ) ,--发货分店名称 
                    c.item_subno , ---自编码  
                    c.item_name ,   ---款号名称
                    c.item_clsno ,---类别
                    item_picture=max(c.item_picture),
                    item_clsname = ( SELECT item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  t_bd_item_cls.item_clsno = c.item_clsno
                                   ) ,---类别名称
                    c.item_size , ---规格 
                    c.item_brand , ---品牌
                    brand_name = ( SELECT   item_brandname
                                   FROM     t_bd_item_brand
                                   WHERE    item_brand = c.item_brand
                                 ) ,---品牌名称
                    c.price ,   ---进价
                    c.sale_price , ---零售价
                    c.unit_no,     
                    ( SELECT    sup_name
                      FROM      t_bd_supcust_info
                      WHERE     t_bd_supcust_info.supcust_no = c.main_supcust
                                AND supcust_flag = 'S'
                    ) AS main_supcust ,---主供应商   
                    SUM(a.real_qty * a.valid_price) AS sub_amt ,---零售金额   
                    SUM(a.real_qty) AS real_qty ,--要货数量
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = a.item_no
                                                AND LEFT(t_im_branch_stock.branch_no,
                                                         4) = LEFT(b.d_branch_no,
                                                              4)
                                                AND t_im_branch_stock.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---发货分店库存                    
                   y_stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = a.item_no
                                                AND LEFT(t_im_branch_stock.branch_no,
                                                         4) = LEFT(b.branch_no,
                                                              4)
                                                AND t_im_branch_stock.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---要货分店库存  
                    a.item_barcode ,
                    CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date,
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=c.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=c.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=c.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=c.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=c.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=c.pro_code6) as pro_code6,
                 trans_no     
           FROM     t_pm_sheet_detail a ,
                    t_pm_sheet_master b ,
                    t_bd_item_info c
           {0}
           GROUP BY a.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_size ,
                    c.item_brand ,
                    c.price ,
                    c.sale_price ,
                    c.main_supcust ,
                    b.branch_no ,
                    b.d_branch_no ,                   
                    a.item_barcode ,
                    a.produce_date,
                    c.pro_code1,   --属性1
                    c.pro_code2,   --属性2
                    c.pro_code3,   --属性3
                    c.pro_code4,   --属性4
                    c.pro_code5,   --属性5
                    c.pro_code6,
                    c.unit_no,
                    b.trans_no
          )
          UNION
          ( 
            
               SELECT  id.item_no , --款号
                    im.d_branch_no AS branch_no , --要货分店
                    branch_name = ( SELECT  branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   t_bd_branch_info.branch_no = im.d_branch_no
                                  ) , ---要货分店名称
                    im.branch_no AS d_branch_no ,  -- 发货分店编码
                    d_branch_name = ( SELECT    branch_name
                                      FROM      t_bd_branch_info
                                      WHERE     t_bd_branch_info.branch_no = im.branch_no
                                    ) ,--发货分店名称
                    c.item_subno , ---自编码 
                    c.item_name ,   ---款号名称
                    c.item_clsno ,---类别
                    item_picture=max(c.item_picture),
                    item_clsname = ( SELECT item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  t_bd_item_cls.item_clsno = c.item_clsno
                                   ) ,---类别名称
                    c.item_size , ---规格
                    c.item_brand , ---品牌
                    brand_name = ( SELECT   item_brandname
                                   FROM     t_bd_item_brand
                                   WHERE    item_brand = c.item_brand
                                 ) ,---品牌名称
                    c.price ,   ---进价
                    c.sale_price , ---零售价
                    c.unit_no,
                     ( SELECT    sup_name
                      FROM      t_bd_supcust_info
                      WHERE     t_bd_supcust_info.supcust_no = c.main_supcust
                                AND supcust_flag = 'S'
                    ) AS main_supcust ,---主供应商
                    SUM(id.real_qty * id.valid_price) AS sub_amt ,---零售金额  
                    SUM(id.real_qty) AS real_qty ,--要货数量
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = id.item_no
                                                AND LEFT(t_im_branch_stock.branch_no,
                                                         4) = LEFT(im.branch_no,
                                                              4)
                                                AND t_im_branch_stock.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---发货分店库存    
                    y_stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = id.item_no
                                                AND LEFT(t_im_branch_stock.branch_no,
                                                         4) = LEFT(im.d_branch_no,
                                                              4)
                                                AND t_im_branch_stock.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---要货分店库存             

                   id.item_barcode ,
                   CONVERT(VARCHAR(10), id.produce_date, 121) AS produce_date,
                   (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=c.pro_code1) as pro_code1,
                   (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=c.pro_code2) as pro_code2,  
                   (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=c.pro_code3) as pro_code3,  
                   (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=c.pro_code4) as pro_code4,  
                   (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=c.pro_code5) as pro_code5,  
                   (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=c.pro_code6) as pro_code6,
                    im.trans_no     
                   FROM t_im_sheet_master IM ,t_im_sheet_detail id,t_bd_item_info C


            {1}
            GROUP BY id.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_size ,
                    c.item_brand ,
                    c.price ,
                    c.sale_price ,
                    c.main_supcust ,
                    im.branch_no ,
                    im.d_branch_no ,                   
                    id.item_barcode ,
                    id.produce_date,
                    c.pro_code1,   --属性1
                    c.pro_code2,   --属性2
                    c.pro_code3,   --属性3
                    c.pro_code4,   --属性4
                    c.pro_code5,   --属性5
                    c.pro_code6,
                    c.unit_no,
                    im.trans_no 
          )
        ) aa
{2}";


			//门店要货查询条件
			StringBuilder sbWhereBranchDistributionOrder = new StringBuilder();

			// Both FROM lists are comma joins, so these equalities are the only join conditions.
			// Removing one turns that half into a cross product.
			sbWhereBranchDistributionOrder.Append(" AND a.sheet_no = b.sheet_no");
			sbWhereBranchDistributionOrder.Append(" AND a.item_no = c.item_no");
			// Only requisition sheets are taken from t_pm_sheet_master, and the trans_no value is
			// carried into each row for the outer permission filter.
			sbWhereBranchDistributionOrder.Append(" AND b.trans_no = 'DY'");
			// ISNULL keeps sheets whose order_status is NULL. A bare NULL <> '5' evaluates to
			// unknown and would drop those rows.
			sbWhereBranchDistributionOrder.Append(" AND ISNULL(b.order_status, '') <> '5'");
			sbWhereBranchDistributionOrder.Append(" AND b.approve_flag = '1'");
			sbWhereBranchDistributionOrder.Append(" AND ISNULL(b.order_status, '') <> '3'");

			//门店发货查询条件
			StringBuilder sbWhereBranchStockDelivery = new StringBuilder();

			// Same join rules as the requisition half, applied to t_im_sheet_master (im) and
			// t_im_sheet_detail (id).
			sbWhereBranchStockDelivery.Append(" AND id.sheet_no = im.sheet_no");
			sbWhereBranchStockDelivery.Append(" AND id.item_no = c.item_no");
			sbWhereBranchStockDelivery.Append(" AND ISNULL(im.order_status, '') <> '5'");
			// Restricts the delivery half to 'AP' sheets; the same approval and status exclusions
			// as the requisition half follow.
			sbWhereBranchStockDelivery.Append(" AND im.trans_no = 'AP'");
			sbWhereBranchStockDelivery.Append(" AND im.approve_flag = '1'");
			sbWhereBranchStockDelivery.Append(" AND ISNULL(im.order_status, '') <> '3'");

			//日期开始
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				// Each date bound goes to both halves, so requisitions and deliveries are always
				// filtered over the same work_date range.
				sbWhereBranchDistributionOrder.Append(" AND b.work_date >= @beginDate ");
				sbWhereBranchStockDelivery.Append(" AND im.work_date >= @beginDate ");
			}
			//日期结束
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				sbWhereBranchDistributionOrder.Append(" AND b.work_date <= @endDate ");
				sbWhereBranchStockDelivery.Append(" AND im.work_date <= @endDate ");
			}
			//要货分店
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// No wildcards are added here, so the match is exact unless the parameter value
				// itself holds LIKE patterns.
				sbWhereBranchDistributionOrder.Append(" AND b.branch_no LIKE @branch_no");
				// In the delivery half the requesting store is im.d_branch_no, matching the column
				// swap in the template.
				sbWhereBranchStockDelivery.Append(" AND im.d_branch_no LIKE @branch_no");
			}
			//款号
			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				sbWhereBranchDistributionOrder.Append(" AND a.item_no LIKE @item_no");
				sbWhereBranchStockDelivery.Append(" AND id.item_no LIKE @item_no");
			}
			//类别
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				sbWhereBranchDistributionOrder.Append(" AND c.item_clsno LIKE @item_clsno");
				sbWhereBranchStockDelivery.Append(" AND c.item_clsno LIKE @item_clsno");
			}
			//品牌
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				sbWhereBranchDistributionOrder.Append(" AND c.item_brand LIKE @item_brand");
				sbWhereBranchStockDelivery.Append(" AND c.item_brand LIKE @item_brand");
			}
			//供应商
			if (conditions.ContainsKey("supcust") && !string.IsNullOrEmpty(conditions["supcust"].ToObject<string>().Trim()))
			{
				sbWhereBranchDistributionOrder.Append(" AND c.main_supcust LIKE @supcust");
				sbWhereBranchStockDelivery.Append(" AND c.main_supcust LIKE @supcust");
			}


			// Year and season filters touch only t_bd_item_info columns (c), which both halves
			// join. They are therefore built once and appended to each half.
			StringBuilder otherWhere = new StringBuilder();
			//年份
			if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
			{
				otherWhere.Append(" AND  (c.year_no like @year_no)");
			}
			//季节
			if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
			{
				otherWhere.Append(" AND  (c.season_no = @season_id)");
			}
			// Appended after the user filters and before the data-grant conditions. All of these
			// are ANDed, so their order does not change the result.
			sbWhereBranchDistributionOrder.Append(otherWhere.ToString());
			sbWhereBranchStockDelivery.Append(otherWhere.ToString());

			#region 权限
			// authSql is placed inside IN(...) below, so it must be SQL that yields branch numbers
			// comparable with a four-character prefix.
			string authSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
			StringBuilder grantWhereWhere = new StringBuilder();
			// Doubles single quotes so the login branch number can sit inside the quoted SQL
			// literals built below; a null branch becomes an empty string.
			string branchNoLiteral = (currentBranchNo ?? string.Empty).Replace("'", "''");
			// Operator '1001' gets no outer filter: grantWhereWhere stays empty and {2} becomes an
			// empty string.
			if (currentOperId != "1001")
			{
				if (isAreaLogin)//区域登录
				{
					// Each row is checked against the store that owns it for its type. A 'DY' row
					// uses its requesting store (branch_no); an 'AP' row uses its shipping store
					// (d_branch_no, which is im.branch_no). Only the first four characters are
					// compared.
					grantWhereWhere.Append(" AND ((trans_no='DY' and left(aa.branch_no,4) IN(" + authSql + ")) or (trans_no='AP' and left(aa.d_branch_no,4) in (" + authSql + ")))");
				}
				else if (currentBranchNo == "0000")//总部登录
				{
					// Headquarters login ('0000') keeps rows whose four-character store prefix is
					// not a branch with a branch_header other than '0000'. For example, if branch
					// '0201' has header '0200', 'DY' rows for store '020105' are excluded.
					grantWhereWhere.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
				}
				else if (IsBranchHeader(currentBranchNo))//门店总部登录
				{
					// A header branch sees stores whose branch_header equals its own number, plus
					// itself when its trade_type is '1'. The same rule is applied to requesting
					// stores on 'DY' rows and shipping stores on 'AP' rows.
					grantWhereWhere.Append(" and ((trans_no='DY' and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoLiteral + "' or ( trade_type='1' and branch_no='" + branchNoLiteral + "'))) or (trans_no='AP' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoLiteral + "' or ( trade_type='1' and branch_no='" + branchNoLiteral + "'))) )");
				}
				else//普通分店登录
				{
					// A plain store sees only rows whose store prefix equals its own number. With
					// branch '0102', a 'DY' row for '010203' matches because LEFT('010203',4) =
					// '0102'.
					grantWhereWhere.Append(" and ((trans_no='DY' and left(aa.branch_no,4) = '" + branchNoLiteral + "') or (trans_no='AP' and left(aa.d_branch_no,4) = '" + branchNoLiteral + "')) ");
				}


			}
			#endregion
			#region 根据权限过滤数据
			DataRightType dataRightType;
			string grantCode;
			// When price data authorization is on, an operator without a grant gets "1=2", which
			// empties both halves. A grant narrows them by brand or category.
			bool isPriceRight = UsePriceDataAuthorization();
			// Called before the isPriceRight check, so the grant lookup always runs. dataRightType
			// and grantCode are read only when both flags are true.
			bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out grantCode);
			if (isPriceRight)
			{
				if (hasDataGrant)
				{
					if (dataRightType == DataRightType.BrandRight)
					{
						// The brand code layout decides how the grant list is matched. Setting '1'
						// means flat six-character codes that are compared exactly. Any other
						// value, including the default '0', compares the one- and two-character
						// parent prefixes.
						var brand_condition = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
						if (brand_condition == "1") //确保 品牌编码规则 是一级6位
						{
							// grantCode is written verbatim into IN(...), so it must already be
							// valid SQL list syntax. An empty grantCode gives IN(), which SQL
							// Server rejects.
							sbWhereBranchDistributionOrder.AppendFormat(" AND (c.item_brand IN({0})) ", grantCode);
							sbWhereBranchStockDelivery.AppendFormat(" AND (c.item_brand IN({0})) ", grantCode);
						}
						else  //  品牌编码规则是 一级1位,二级2位的,用母品牌判断 
						{
							// A grant list holding parent brand '3' matches item_brand '3A1'
							// through LEFT(...,1). Parent '3A' matches through LEFT(...,2).
							sbWhereBranchDistributionOrder.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", grantCode);
							sbWhereBranchStockDelivery.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", grantCode);
						}
					}
					else if (dataRightType == DataRightType.CategoryRight)
					{
						// Category grants always use the prefix form, with no setting check. A
						// grant of '01' matches any item_clsno starting with '01'.
						sbWhereBranchDistributionOrder.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantCode);
						sbWhereBranchStockDelivery.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantCode);
					}
				}
				else
				{
					// 1=2 is never true, so both halves return no rows and the report is empty.
					sbWhereBranchDistributionOrder.Append(" AND 1=2");
					sbWhereBranchStockDelivery.Append(" AND 1=2");
				}
			}
			#endregion

			#region 赋值
			// The six fixed conditions are always appended, so both builders are non-empty here
			// and each half always gets a WHERE. The leading 1=1 lets every appended condition
			// start with AND.
			string strWhereBranchDistributionOrder = sbWhereBranchDistributionOrder.Length > 0 ? string.Format(" WHERE 1=1 {0}"
				, sbWhereBranchDistributionOrder.ToString()) : "";

			string strWhereBranchStockDelivery = sbWhereBranchStockDelivery.Length > 0 ? string.Format(" WHERE 1=1 {0}"
				, sbWhereBranchStockDelivery.ToString()) : "";

			// Unlike the inner clauses, this one is empty for operator '1001'. In that case no
			// WHERE follows aa.
			string strWhereExt = grantWhereWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}"
				, grantWhereWhere.ToString()) : "";
			#endregion 

			//替换为已处理好的SQL字符串
			strSql = string.Format(strSql, strWhereBranchDistributionOrder, strWhereBranchStockDelivery, strWhereExt);

			return strSql;
		}



		/// <summary>
		/// Supplies the default ordering column. item_no exists in the outer select list of both
		/// halves, so sorting on it is valid for every row.
		/// </summary>
		protected override string GetDefaultSort()
		{
			return "item_no";
		}

	}

}
