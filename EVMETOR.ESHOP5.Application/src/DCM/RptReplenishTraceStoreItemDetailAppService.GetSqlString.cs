/*
 * Builds the query for a line-level listing of approved DY sheets from the t_pm tables, one row
 * per detail line, with item, brand, category, supplier, last inbound price and stock figures. The
 * inner WHERE {0} holds the join, status, user filter and price-permission conditions. The outer
 * {1} limits rows by the login branch, using the same rules as the branch summary. User filters
 * appear only as @ names, including @supcust, and must be declared with values when the query
 * runs.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptReplenishTraceStoreItemDetailAppService : BaseReportAppService<RptReplenishTraceStoreItemDetailDTO>
    {
        /// <summary>
        /// Returns the query text; only the login branch code, the granted-branch list and the
        /// permitted brand or category codes are written directly into it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} is the inner WHERE and {1} the filter on aa. Rows are not grouped, so sub_amt is
            // one line's real_qty × valid_price, e.g. 3 × 50 = 150. last_inprice is the newest
            // 'PI' price in t_im_flow for the item at a branch sharing aa.branch_no's first four
            // characters, else 0.00. stock_qty and y_stock_qty sum t_im_branch_stock over
            // trade_type '5' branches with codes longer than four characters that share
            // d_branch_no's or branch_no's prefix, else 0. produce_date becomes yyyy-mm-dd text,
            // or '' when null.
            var SqlStr = @" 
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
        stock_qty ,item_picture,last_inprice = ISNULL(( SELECT TOP 1
                                                            imflow.price
                                                    FROM    t_im_flow imflow
                                                    WHERE   imflow.item_no = aa.item_no
                                                            AND LEFT(imflow.branch_no,
                                                              4) = LEFT(aa.branch_no,
                                                              4)
                                                            AND imflow.trans_no = 'PI'
                                                    ORDER BY imflow.oper_date DESC
                                                  ), 0.00) ,
        y_stock_qty,       
        item_barcode ,
        case when produce_date is not null then produce_date else '' end AS produce_date,
        pro_code1, pro_code2, pro_code3,  pro_code4, pro_code5 , pro_code6,unit_no,trans_no,
        sheet_no,memo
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
                    item_picture=(c.item_picture),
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
                    a.real_qty * a.valid_price AS sub_amt ,---零售金额   
                    a.real_qty AS real_qty ,--要货数量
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
                 trans_no,     
                a.sheet_no,
                 a.memo
           FROM     t_pm_sheet_detail a ,
                    t_pm_sheet_master b ,
                    t_bd_item_info c
           {0}
          )
        ) aa
{1}";
            #region SQL生成

            // sb becomes the inner WHERE {0} and sb1 the outer branch filter {1}.
            StringBuilder sb = new StringBuilder();
            StringBuilder sb1 = new StringBuilder();

            // The comma joins rely on these equalities; without them detail, master and item rows
            // would cross-multiply.
            sb.Append(" AND a.sheet_no = b.sheet_no");
            sb.Append(" AND a.item_no = c.item_no");
            sb.Append(" AND b.trans_no = 'DY'");
            // ISNULL keeps masters whose order_status is null, which a bare <> against NULL would
            // exclude.
            sb.Append(" AND ISNULL(b.order_status, '') <> '5'");
            sb.Append(" AND b.approve_flag = '1'");
            sb.Append(" AND ISNULL(b.order_status, '') <> '3'");

            // IsNullOrWhiteSpace acts like the Trim plus IsNullOrEmpty test in the branch report:
            // a blank value adds no condition.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                sb.Append(" AND b.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                sb.Append(" AND b.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                // LIKE becomes a prefix match when the bound value ends in %.
                sb.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrWhiteSpace(conditions["item_no"].ToObject<string>()))
            {
                sb.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrWhiteSpace(conditions["item_clsno"].ToObject<string>()))
            {
                sb.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrWhiteSpace(conditions["item_brand"].ToObject<string>()))
            {
                sb.Append(" AND c.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust") && !string.IsNullOrWhiteSpace(conditions["supcust"].ToObject<string>()))
            {
                // This tests the supplier code in c.main_supcust; the select then outputs the
                // supplier name under the same column name.
                sb.Append(" AND c.main_supcust LIKE @supcust");
            }



            // Year and season conditions join sb like the rest; year_no uses LIKE, season_id an
            // exact =.
            System.Text.StringBuilder sbitem = new System.Text.StringBuilder();
            if (conditions.ContainsKey("year_no") && !string.IsNullOrWhiteSpace(conditions["year_no"].ToObject<string>()))
            {

                sbitem.Append(" AND  (c.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrWhiteSpace(conditions["season_id"].ToObject<string>()))
            {

                sbitem.Append(" AND  (c.season_no = @season_id)");
            }
            sb.Append(sbitem.ToString());
            //按品牌，类别，款号查询 数据权限
            string GrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled so the code stays inside the literals it is concatenated
            // into; null becomes empty.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");

            // Operator "1001" gets no branch condition, leaving sb1 empty and {1} blank.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)//区域登陆
                {
                    // GrantBranch goes into IN() as is and must already be a list of quoted codes.
                    sb1.Append(@" AND ((trans_no='DY' and left(aa.branch_no,4) IN(" + GrantBranch + ")) or (trans_no='AP' and left(aa.d_branch_no,4) in (" + GrantBranch + ")))");
                }
                else if (currentBranchNo == "0000")
                {
                    //总部：按款号查的时候不能查门店负责商品
                    sb1.Append(" " +
                        " and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP'" +
                        " and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // A row passes when aa.branch_no's four-character prefix is a branch headed by
                    // the login branch, or is the login branch itself with trade_type '1'. For
                    // example, login '0102' and '01020101' tests '0102'.
                    sb1.Append(" and ((trans_no='DY'" +
                         " and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "'" +
                            " or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (trans_no='AP'" +
                        " and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "'" +
                            " or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                }
                else
                {
                    // Both trans_no cases test aa.branch_no's first four characters against the
                    // login code.
                    sb1.Append(" and ((trans_no='DY' and left(aa.branch_no,4) = '" + safeBranchNo + "')" +
                    " or (trans_no='AP' and left(aa.branch_no,4) = '" + safeBranchNo + "')) ");
                }
            }
            //是否走数据权限 
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType dataRigthType = default(EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType);
            string deptNoData = null;

            // Both are read up front; the grant type and codes matter only when price
            // authorization is on.
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool granting = CheckDataGrant(currentOperId, out dataRigthType, out deptNoData);
            //控制进价、零售价、批发价的数据权限
            if (usePriceDataAuth)
            {
                if (granting)
                {
                    // deptNoData goes into IN() as is, so it must be a ready list of quoted codes.
                    if (dataRigthType == DataRightType.Brand)
                    {
                        // "1" compares whole brand codes; any other value tests the first two or
                        // first one characters, e.g. 'AB123' passes for 'AB' or 'A'.
                        string brand6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        //品牌数据权限
                        if (brand6Bit == "1")
                        {
                            sb.AppendFormat(" AND (c.item_brand IN({0})) ", deptNoData);

                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", deptNoData);
                        }

                    }
                    else if (dataRigthType == DataRightType.Category)
                    {
                        //类别数据权限
                        sb.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", deptNoData);
                    }
                }
                else
                {
                    // Price authorization without a grant makes the inner query return no rows.
                    sb.Append(" AND 1=2");
                }
            }

            #endregion
            // WHERE 1=1 lets each fragment start with AND; sb always holds the join conditions, so
            // only the outer filter can be empty.
            string strWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string strWhere1 = sb1.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb1.ToString()) : "";
            // SqlStr has no braces besides {0} and {1}; any literal brace added to the SQL would
            // need doubling for string.Format.
            string sqlString = string.Format(SqlStr, strWhere, strWhere1);
            return sqlString;
        }


    }
}
