/*
 * Produces the per-branch new-product sales report through overrides of BaseReportAppService that
 * supply the SQL text, its parameters, a totals column list and a default sort. GetSqlString reads
 * the enabled new-product setting and takes the day count after the '/' in its value. It hands
 * that count to GetNewSaleItemByBranch, which returns one of three SQL texts chosen by the
 * setting's id, or an empty string. GetParams builds the four prefix LIKE parameters, and the only
 * link between it and the SQL is that their names must match the @ placeholders. Each result row
 * holds counter sales, net wholesale and stock for one item, barcode and branch, and no field is
 * kept between calls.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Cloth.Feature;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    /// <summary>
    /// Report service for newly introduced products per branch. It picks one of three SQL texts by
    /// the item coding mode and filters with LIKE parameters built in GetParams.
    /// </summary>
    public class RptNewItemSaleQueryBranchAppService : BaseReportAppService<RptNewItemSaleQueryBranchDTO>
    {
        /// <summary>
        /// 新品销售情况表
        /// </summary>
        private static string GetNewSaleItemByBranch(t_sys_system sysSetting, string strDay)
        {
            // Exactly one branch below appends text. When sys_var_id matches none of the three
            // modes, the builder stays empty and an empty string is returned.
            StringBuilder sqlsb = new StringBuilder();
            // The day window is formatted into the SQL as a number, not bound as a parameter.
            // Because it is an int, only digits (and a minus sign) can reach the SQL text.
            int days;
            // If strDay is empty, null or not a number, TryParse leaves days at 0. For A and B
            // this keeps only products whose date is today or later. For example, strDay "30"
            // keeps items dated within the last 30 days.
            int.TryParse(strDay, out days);

            #region 尺码颜色

            // Size-and-color mode. The new-product date is the item's build_date, and a null
            // build_date is treated as 1900-01-01, so such items fall outside any ordinary window.
            if (sysSetting.sys_var_id == EFeature.NewProductFeatureFirst.ToString())
            {
                // The inner "info" set is every item, barcode and branch that appears in counter
                // sales or in wholesale out sheets (trans_no 'SO'). UNION removes duplicate rows,
                // so each combination is listed once. The branch is the first four characters of
                // the sale or sheet branch_no, matched to t_bd_branch_info. Rows whose branch has
                // no name are dropped. Each measure is a correlated subquery per info row. In
                // pos_qty, sell_way A and C add and B subtracts. pos_amt counts only A and B, so C
                // adds quantity but no money. In wm_qty and wm_amt, approved SO sheets add and RI
                // sheets subtract. The amount is qty * valid_price * num1. stock_qty sums every
                // stock row under @branchNo and does not restrict to the four-character branch of
                // the row. Empty subquery results become 0 through isnull. {0} is the day window.
                sqlsb.Append(String.Format(@"select item_no,item_name,item_subno,item_brand,item_brandCode,item_clsno,item_barcode,color_code,size_code,pos_qty,pos_amt,wm_qty,wm_amt,stock_qty,branch_name,branch_no,item_picture from (
                    SELECT info.item_no,   
	                    info.item_name as item_name,info.item_picture,
	                    info.item_subno, item_brand AS item_brandNo, item_clsno AS item_clsnoNO,
                        info.item_brand item_brandCode,
	                    (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  info.item_brand) as item_brand,branch_name,branch_no,
	                    isnull((select top 1 item_clsname from t_bd_item_cls where item_clsno = info.item_clsno) , info.item_clsno) as item_clsno,
	                    info.item_barcode as item_barcode,
	                    isnull( (select top 1 color_name from t_bd_color_code where  color_id = info.color_code ),info.color_code) as color_code,
	                    isnull( (select top 1 size_name from t_bd_size_code WHERE size_id = info.size_code ) ,info.size_code ) as size_code,
	                    isnull( ( select sum(case pos.sell_way when 'A' then pos.sale_qnty 
	                    when 'C' then pos.sale_qnty 
	                    when 'B' then  -pos.sale_qnty   end)
	                    from t_rm_saleflow pos
	                    where pos.item_no = info.item_no and
	                    pos.item_barcode = info.item_barcode and
	                    pos.branch_no like @branchNo AND LEFT(pos.branch_no,4)=info.branch_no
	                    ),0) as pos_qty,
	                    isnull( ( select sum( case pos.sell_way when 'A' then pos.sale_money 
	                    when 'B' then  -pos.sale_money  else 0 end)
	                    from t_rm_saleflow pos
	                    where pos.item_no = info.item_no and
	                    pos.item_barcode = info.item_barcode and
	                    pos.branch_no like @branchNo AND LEFT(pos.branch_no,4)=info.branch_no
	                    ),0) as pos_amt,
	                    isnull(( select sum(case c.trans_no when 'SO' then e.qty 
	                    when 'RI' then -1 * e.qty else 0 end )			
	                    from t_wm_sheet_detail b,t_wm_sheet_master c ,t_im_sheet_barcode_qty e  
	                    where ( b.sheet_no = c.sheet_no and b.item_no = e.item_no ) 
	                    and ( b.sheet_no = e.sheet_no ) 
	                    and c.approve_flag='1' 
	                    and ( c.trans_no = 'SO' or c.trans_no = 'RI' )
	                    and b.item_no = info.item_no and e.item_barcode = info.item_barcode
	                    and c.branch_no like @branchNo AND LEFT(c.branch_no,4)=info.branch_no
	                    ) ,0) as wm_qty,
	                    isnull(( select sum(case c.trans_no when 'SO' then e.qty * b.valid_price * b.num1 
	                    when 'RI' then -1*e.qty * b.valid_price * b.num1 else 0 end )			
	                    from t_wm_sheet_detail b,t_wm_sheet_master c ,t_im_sheet_barcode_qty e  
	                    where ( b.sheet_no = c.sheet_no and b.item_no = e.item_no ) 
	                    and ( b.sheet_no = e.sheet_no ) 
	                    and c.approve_flag='1' 
	                    and ( c.trans_no = 'SO' or c.trans_no = 'RI' )
	                    and b.item_no = info.item_no and e.item_barcode = info.item_barcode
	                    and c.branch_no like @branchNo AND LEFT(c.branch_no,4)=info.branch_no
	                    ) ,0) as wm_amt,
	                    isnull( ( select sum( stock_qty ) from t_im_barcode_stock stock
	                    where stock.item_no = info.item_no and stock.item_barcode = info.item_barcode
	                    and stock.branch_no like @branchNo
	                        ) ,0) as stock_qty
                    FROM ( 
  
                    SELECT b.item_subno,a.item_no,a.item_barcode,b.build_date,b.item_name,ISNULL(c.color_id,'') AS color_code,ISNULL(c.size_id,'') AS size_code,b.item_brand,e.item_clsno,b.item_picture,
                        d.branch_name,d.branch_no
                         FROM t_rm_saleflow a
                        LEFT JOIN t_bd_item_info b ON b.item_no = a.item_no 
                        LEFT JOIN t_bd_item_barcode c ON c.item_barcode=a.item_barcode and c.item_no = a.item_no 
                        LEFT JOIN t_bd_branch_info d ON d.branch_no=LEFT(a.branch_no,4) 
                        LEFT JOIN t_bd_item_cls e ON b.item_clsno=e.item_clsno
                        WHERE d.branch_name IS NOT NULL
                        and d.branch_no like @branchNo

                        UNION 

                        SELECT b.item_subno,a.item_no,a.item_barcode,b.build_date,b.item_name,c.color_id,c.size_id,b.item_brand,e.item_clsno,b.item_picture,
                        d.branch_name,d.branch_no
                         FROM t_im_sheet_barcode_qty a
                        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no 
                        LEFT JOIN t_bd_item_barcode c ON a.item_barcode=c.item_barcode and  c.item_no = a.item_no
                        LEFT JOIN t_bd_branch_info d ON d.branch_no=LEFT((SELECT branch_no FROM t_wm_sheet_master WHERE sheet_no=a.sheet_no),4) 
                        LEFT JOIN t_bd_item_cls e ON b.item_clsno=e.item_clsno
                        WHERE d.branch_name IS NOT NULL  AND a.trans_no='SO' 
			              and  d.branch_no like @branchNo                      
			                              
			                                     ) as info where   DATEDIFF( day, IsNull(info.build_date,'1900-01-01'), GetDate() ) <= {0}) as itemInfo  
                                     WHERE ( itemInfo.item_clsnoNo like @item_clsno) and 
                                     ( itemInfo.item_brandNo like @item_brand) and 
                                     ( itemInfo.item_no like  @item_no) AND itemInfo.Branch_name IS NOT null
                            ", days));
            }
            #endregion

            #region 尺码
            else if (sysSetting.sys_var_id == EFeature.NewProductFeatureSecond.ToString())
            {
                // Size-only mode. The new-product date here is the earliest approved purchase
                // sheet (trans_no 'PI') work_date for the item, not build_date. Items never
                // purchased fall back to 1900-01-01 and are excluded. The wholesale subqueries
                // match on barcode and branch but not on info.item_no. The color and size joins
                // use barcode only, without item_no.
                sqlsb.Append(String.Format(@"SELECT  item_no ,
                                    item_name ,
                                    item_subno ,
                                    item_brand ,
                                    item_clsno ,
                                    item_barcode ,
                                    color_code ,
                                    size_code ,
                                    pos_qty ,
                                    pos_amt ,
                                    wm_qty ,
                                    wm_amt ,
                                    stock_qty ,item_picture,
                                    branch_name,branch_no
                            FROM    ( SELECT    info.item_no ,
                                                item_brand AS item_brandNo ,
                                                item_clsno AS item_clsnoNO ,
                                                info.item_name AS item_name ,
                                                info.item_subno ,info.item_picture,
                                                branch_name ,branch_no,
                                                ( SELECT    item_brandname
                                                  FROM      t_bd_item_brand
                                                  WHERE     t_bd_item_brand.item_brand = info.item_brand
                                                ) AS item_brand ,
                                                ISNULL(( SELECT TOP 1
                                                                item_clsname
                                                         FROM   t_bd_item_cls
                                                         WHERE  item_clsno = info.item_clsno
                                                       ), info.item_clsno) AS item_clsno ,
                                                info.item_barcode AS item_barcode ,
                                                ISNULL(( SELECT TOP 1
                                                                color_name
                                                         FROM   t_bd_color_code
                                                         WHERE  color_id = info.color_code
                                                       ), info.color_code) AS color_code ,
                                                ISNULL(( SELECT TOP 1
                                                                size_name
                                                         FROM   t_bd_size_code
                                                         WHERE  size_id = info.size_code
                                                       ), info.size_code) AS size_code ,
                                                ISNULL(( SELECT SUM(CASE pos.sell_way
                                                                      WHEN 'A' THEN pos.sale_qnty
                                                                      WHEN 'C' THEN pos.sale_qnty
                                                                      WHEN 'B' THEN -pos.sale_qnty
                                                                    END)
                                                         FROM   t_rm_saleflow pos
                                                         WHERE  pos.item_no = info.item_no
                                                                AND pos.item_barcode = info.item_barcode
                                                                AND pos.branch_no LIKE @branchNo
                                                                AND LEFT(pos.branch_no, 4) = info.branch_no
                                                       ), 0) AS pos_qty ,
                                                ISNULL(( SELECT SUM(CASE pos.sell_way
                                                                      WHEN 'A' THEN pos.sale_money
                                                                      WHEN 'B' THEN -pos.sale_money
                                                                      ELSE 0
                                                                    END)
                                                         FROM   t_rm_saleflow pos
                                                         WHERE  pos.item_no = info.item_no
                                                                AND pos.item_barcode = info.item_barcode
                                                                AND pos.branch_no LIKE @branchNo
                                                                AND LEFT(pos.branch_no, 4) = info.branch_no
                                                       ), 0) AS pos_amt ,
                                                ISNULL(( SELECT SUM(CASE c.trans_no
                                                                      WHEN 'SO' THEN e.qty
                                                                      WHEN 'RI' THEN -1 * e.qty
                                                                      ELSE 0
                                                                    END)
                                                         FROM   t_wm_sheet_detail b ,
                                                                t_wm_sheet_master c ,
                                                                t_im_sheet_barcode_qty e
                                                         WHERE  ( b.sheet_no = c.sheet_no
                                                                  AND b.item_no = e.item_no
                                                                )
                                                                AND ( b.sheet_no = e.sheet_no )
                                                                AND c.approve_flag = '1'
                                                                AND ( c.trans_no = 'SO'
                                                                      OR c.trans_no = 'RI'
                                                                    )
                                                                AND e.item_barcode = info.item_barcode
                                                                AND c.branch_no LIKE @branchNo
                                                                AND LEFT(c.branch_no, 4) = info.branch_no
                                                       ), 0) AS wm_qty ,
                                                ISNULL(( SELECT SUM(CASE c.trans_no
                                                                      WHEN 'SO'
                                                                      THEN e.qty * b.valid_price * b.num1
                                                                      WHEN 'RI'
                                                                      THEN -1 * e.qty * b.valid_price
                                                                           * b.num1
                                                                      ELSE 0
                                                                    END)
                                                         FROM   t_wm_sheet_detail b ,
                                                                t_wm_sheet_master c ,
                                                                t_im_sheet_barcode_qty e
                                                         WHERE  ( b.sheet_no = c.sheet_no
                                                                  AND b.item_no = e.item_no
                                                                )
                                                                AND ( b.sheet_no = e.sheet_no )
                                                                AND c.approve_flag = '1'
                                                                AND ( c.trans_no = 'SO'
                                                                      OR c.trans_no = 'RI'
                                                                    )
                                                                AND e.item_barcode = info.item_barcode
                                                                AND c.branch_no LIKE @branchNo
                                                                AND LEFT(c.branch_no, 4) = info.branch_no
                                                       ), 0) AS wm_amt ,
                                                ISNULL(( SELECT SUM(stock_qty)
                                                         FROM   t_im_barcode_stock stock
                                                         WHERE  stock.item_no = info.item_no
                                                                AND stock.item_barcode = info.item_barcode
                                                                AND stock.branch_no LIKE @branchNo
                                                       ), 0) AS stock_qty
                                      FROM      ( SELECT    b.item_subno ,
                                                            a.item_no ,
                                                            a.item_barcode ,
                                                            b.build_date ,
                                                            b.item_name ,b.item_picture,
                                                            ISNULL(c.color_id, '') AS color_code ,
                                                            ISNULL(c.size_id, '') AS size_code ,
                                                            b.item_brand ,
                                                            e.item_clsno ,
                                                            d.branch_name ,
                                                            d.branch_no ,
                                                            ( SELECT TOP 1
                                                                        m.work_date
                                                              FROM      t_pm_sheet_master m ,
                                                                        t_pm_sheet_detail d
                                                              WHERE     m.sheet_no = d.sheet_no
                                                                        AND m.trans_no = 'PI'
                                                                        AND m.approve_flag = '1'
                                                                        AND a.item_no = d.item_no
                                                              ORDER BY  m.work_date ASC
                                                            ) AS work_date
                                                  FROM      t_rm_saleflow a
                                                            LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                                                            LEFT JOIN t_bd_item_barcode c ON a.item_barcode = c.item_barcode
                                                            LEFT JOIN t_bd_branch_info d ON d.branch_no = LEFT(a.branch_no,
                                                                                          4)
                                                            LEFT JOIN t_bd_item_cls e ON b.item_clsno = e.item_clsno
                                                  WHERE     d.branch_name IS NOT NULL
                                                            and  d.branch_no like @branchNo  
                                                  UNION
                                                  SELECT    b.item_subno ,
                                                            a.item_no ,
                                                            a.item_barcode ,
                                                            b.build_date ,
                                                            b.item_name ,b.item_picture,
                                                            ISNULL(c.color_id, '') AS color_code ,
                                                            ISNULL(c.size_id, '') AS size_code ,
                                                            b.item_brand ,
                                                            e.item_clsno ,
                                                            d.branch_name ,
                                                            d.branch_no ,
                                                            ( SELECT TOP 1
                                                                        m.work_date
                                                              FROM      t_pm_sheet_master m ,
                                                                        t_pm_sheet_detail d
                                                              WHERE     m.sheet_no = d.sheet_no
                                                                        AND m.trans_no = 'PI'
                                                                        AND m.approve_flag = '1'
                                                                        AND a.item_no = d.item_no
                                                              ORDER BY  m.work_date ASC
                                                            ) AS work_date
                                                  FROM      t_im_sheet_barcode_qty a
                                                            LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                                                            LEFT JOIN t_bd_item_barcode c ON a.item_barcode = c.item_barcode
                                                            LEFT JOIN t_bd_branch_info d ON d.branch_no = LEFT(( SELECT
                                                                                          branch_no
                                                                                          FROM
                                                                                          t_wm_sheet_master
                                                                                          WHERE
                                                                                          sheet_no = a.sheet_no
                                                                                          ), 4)
                                                            LEFT JOIN t_bd_item_cls e ON b.item_clsno = e.item_clsno
                                                  WHERE     d.branch_name IS NOT NULL
                                                            AND a.trans_no = 'SO'  and  d.branch_no like @branchNo  
                                                ) AS info
                                      WHERE     DATEDIFF(day, ISNULL(info.work_date, '1900-01-01'),
                                                         GETDATE()) <= {0}
                                    ) AS itemInfo
                            WHERE   ( itemInfo.item_clsnoNo LIKE @item_clsno )
                                    AND ( itemInfo.item_no LIKE @item_no )
                                    AND ( itemInfo.item_brandNo LIKE @item_brand )
                                    AND itemInfo.Branch_name IS NOT NULL", days));

            }
            #endregion

            #region 纯码
            else if (sysSetting.sys_var_id == EFeature.NewProductFeatureThird.ToString())
            {
                // Plain-code mode. Color and size names come from t_bd_base_code with type 'CO'
                // and 'SI'. The window is driven by newprod_tiem. Items with null or empty
                // newprod_tiem are dropped, as are items whose date is after today. Dates are
                // compared as 'yyyy-mm-dd' strings (style 121, first 10 characters), so the time
                // of day is ignored. The wholesale subqueries here carry no @branchNo condition;
                // only the four-character branch match applies. DISTINCT collapses identical
                // output rows.
                sqlsb.Append( String.Format(@"SELECT  *
FROM    ( SELECT DISTINCT
                    info.item_no ,
                    info.item_name AS item_name ,
                    item_brand AS item_brandNo ,
                    item_clsno AS item_clsnoNO ,
                    info.item_subno ,
                    branch_name ,info.item_picture,
                    branch_no ,
                    ( SELECT    item_brandname
                      FROM      t_bd_item_brand
                      WHERE     t_bd_item_brand.item_brand = info.item_brand
                    ) AS item_brand ,
                    ISNULL(( SELECT TOP 1
                                    item_clsname
                             FROM   t_bd_item_cls
                             WHERE  item_clsno = info.item_clsno
                           ), info.item_clsno) AS item_clsno ,
                    info.item_barcode AS item_barcode ,
                    ISNULL(( SELECT TOP 1
                                    code_name
                             FROM   t_bd_base_code
                             WHERE  type_no = 'CO'
                                    AND code_id = info.color_code
                           ), info.color_code) AS color_code ,
                    ISNULL(( SELECT TOP 1
                                    code_name
                             FROM   t_bd_base_code
                             WHERE  type_no = 'SI'
                                    AND code_id = info.size_code
                           ), info.size_code) AS size_code ,
                    ISNULL(( SELECT SUM(CASE pos.sell_way
                                          WHEN 'A' THEN pos.sale_qnty
                                          WHEN 'C' THEN pos.sale_qnty
                                          WHEN 'B' THEN -pos.sale_qnty
                                        END)
                             FROM   t_rm_saleflow pos
                             WHERE  pos.item_no = info.item_no
                                    AND pos.item_barcode = info.item_barcode
                                    AND pos.branch_no LIKE @branchNo
                                    AND LEFT(pos.branch_no, 4) = info.branch_no
                           ), 0) AS pos_qty ,
                    ISNULL(( SELECT SUM(CASE pos.sell_way
                                          WHEN 'A' THEN pos.sale_money
                                          WHEN 'B' THEN -pos.sale_money
                                          ELSE 0
                                        END)
                             FROM   t_rm_saleflow pos
                             WHERE  pos.item_no = info.item_no
                                    AND pos.item_barcode = info.item_barcode
                                    AND pos.branch_no LIKE @branchNo
                                    AND LEFT(pos.branch_no, 4) = info.branch_no
                           ), 0) AS pos_amt ,
                    ISNULL(( SELECT SUM(CASE c.trans_no
                                          WHEN 'SO' THEN e.qty
                                          WHEN 'RI' THEN -1 * e.qty
                                          ELSE 0
                                        END)
                             FROM   t_wm_sheet_detail b ,
                                    t_wm_sheet_master c ,
                                    t_im_sheet_barcode_qty e
                             WHERE  ( b.sheet_no = c.sheet_no
                                      AND b.item_no = e.item_no
                                    )
                                    AND ( b.sheet_no = e.sheet_no )
                                    AND LEFT(c.branch_no, 4) = info.branch_no
                                    AND c.approve_flag = '1'
                                    AND ( c.trans_no = 'SO'
                                          OR c.trans_no = 'RI'
                                        )
                                    AND b.item_no = info.item_no
                                    AND e.item_barcode = info.item_barcode
                           ), 0) AS wm_qty ,
                    ISNULL(( SELECT SUM(CASE c.trans_no
                                          WHEN 'SO'
                                          THEN e.qty * b.valid_price * b.num1
                                          WHEN 'RI'
                                          THEN -1 * e.qty * b.valid_price
                                               * b.num1
                                          ELSE 0
                                        END)
                             FROM   t_wm_sheet_detail b ,
                                    t_wm_sheet_master c ,
                                    t_im_sheet_barcode_qty e
                             WHERE  ( b.sheet_no = c.sheet_no
                                      AND b.item_no = e.item_no
                                    )
                                    AND ( b.sheet_no = e.sheet_no )
                                    AND c.approve_flag = '1'
                                    AND LEFT(c.branch_no, 4) = info.branch_no
                                    AND ( c.trans_no = 'SO'
                                          OR c.trans_no = 'RI'
                                        )
                                    AND b.item_no = info.item_no
                                    AND e.item_barcode = info.item_barcode
                           ), 0) AS wm_amt ,
                    ISNULL(( SELECT SUM(stock_qty)
                             FROM   t_im_barcode_stock stock
                             WHERE  stock.item_no = info.item_no
                                    AND stock.item_barcode = info.item_barcode
                                    AND stock.branch_no LIKE @branchNo
                           ), 0) AS stock_qty
          FROM      ( SELECT    a.item_no ,
                                a.item_barcode ,
                                b.build_date ,
                                b.item_name ,b.item_picture,
                                ISNULL(c.color_id, '') AS color_code ,
                                ISNULL(c.size_id, '') AS size_code ,
                                b.item_brand ,
                                e.item_clsno ,
                                d.branch_name ,
                                b.newprod_tiem ,
                                b.item_subno ,
                                d.branch_no
                      FROM      t_rm_saleflow a
                                LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                                LEFT JOIN t_bd_item_barcode c ON a.item_barcode = c.item_barcode
                                LEFT JOIN t_bd_branch_info d ON d.branch_no = LEFT(a.branch_no,
                                                              4)
                                LEFT JOIN t_bd_item_cls e ON b.item_clsno = e.item_clsno
                      WHERE     d.branch_name IS NOT NULL   and  d.branch_no like @branchNo  
                      UNION
                      SELECT    a.item_no ,
                                a.item_barcode ,
                                b.build_date ,
                                b.item_name ,b.item_picture,
                                ISNULL(c.color_id, '') AS color_code ,
                                ISNULL(c.size_id, '') AS size_code ,
                                b.item_brand ,
                                e.item_clsno ,
                                d.branch_name ,
                                b.newprod_tiem ,
                                b.item_subno ,
                                d.branch_no
                      FROM      t_im_sheet_barcode_qty a
                                LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                                LEFT JOIN t_bd_item_barcode c ON a.item_barcode = c.item_barcode
                                LEFT JOIN t_bd_branch_info d ON d.branch_no = LEFT(( SELECT
                                                              branch_no
                                                              FROM
                                                              t_wm_sheet_master
                                                              WHERE
                                                              sheet_no = a.sheet_no
                                                              ), 4)
                                LEFT JOIN t_bd_item_cls e ON b.item_clsno = e.item_clsno
                      WHERE     d.branch_name IS NOT NULL
                                AND a.trans_no = 'SO'   and  d.branch_no like @branchNo  
                    ) AS info
          WHERE     ( info.branch_no LIKE @branchNo )
                    AND ( info.item_no LIKE @item_no )
                    AND CONVERT(CHAR(10), info.newprod_tiem, 121) BETWEEN CONVERT(CHAR(10), DATEADD(day,
                                                              -{0},
                                                              GETDATE()), 121)
                                                              AND
                                                              CONVERT(CHAR(10), DATEADD(day,
                                                              0, GETDATE()), 121)
                    AND ISNULL(info.newprod_tiem, '') <> ''
                    AND CONVERT(CHAR(10), info.newprod_tiem, 121) <= CONVERT(CHAR(10), DATEADD(day,
                                                              0, GETDATE()), 121)
        ) AS iteminfo
WHERE   ( iteminfo.item_clsnoNo LIKE @item_clsno )
        AND ( iteminfo.item_brandNo LIKE @item_brand )   ", days));
            }
            #endregion
            // Callers receive the raw SQL. @item_no, @item_clsno, @item_brand and @branchNo must
            // be supplied by GetParams.
            return sqlsb.ToString();
        }
        /// <summary>
        /// 按启用的新品规则(经营特性设置，值为“1/天数”)取 SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A new SysSystemAppService is created and the setting is fetched on every call. Its
            // sys_var_id picks the mode in GetNewSaleItemByBranch and its sys_var_value carries
            // the day count. Filters reach the SQL only through the parameters GetParams builds,
            // so for a given setting the SQL text is the same whatever conditions the caller
            // sends.
            t_sys_system setting = new SysSystemAppService().GetFeatureNewSet();
            // The day count is everything after the first '/'. For "1/30", IndexOf gives 1,
            // Substring(2) yields "30", and the window is 30 days. With no '/', IndexOf returns
            // -1, so Substring(0) passes the whole value and "15" means 15 days. A tail such as
            // "30/5" from "1/30/5" fails to parse and becomes 0. A null setting gives an empty SQL
            // text, as does a sys_var_id that matches none of the three modes.
            return setting == null ? "" : GetNewSaleItemByBranch(setting, setting.sys_var_value.Substring(setting.sys_var_value.IndexOf('/') + 1));
        }

        /// <summary>
        /// Totals row. stock_qty is not summed and appears only per row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // This is a column list, not a full statement. Each alias repeats the column it sums,
            // so the totals carry the same field names as the detail rows. isnull in the SQL
            // already turns each per-row measure from NULL to 0, but SUM over a result with no
            // rows still yields NULL under standard SQL rules.
            return " SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,SUM(wm_qty) AS wm_qty,SUM(wm_amt) AS wm_amt ";
        }

        /// <summary>
        /// Results are ordered by item code when the caller gives no sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            // item_no is an output column in every mode, including mode C's SELECT *, so this key
            // works whichever SQL text was chosen. Rows that share an item_no, such as several
            // barcodes or branches of one item, have no set order among themselves under this key
            // alone.
            return "item_no";
        } 

        /// <summary>
        /// Every filter becomes a prefix LIKE pattern. A missing or blank condition yields "%",
        /// which matches every non-null value. All four parameters are always added, because each
        /// SQL text references all of them.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are matched to the SQL placeholders by name, so the order they are added
            // in does not matter. Each one is built from a name and a string value, so
            // SqlParameter infers a string type for it.
            List<SqlParameter> param = new List<SqlParameter>();
            // Despite its name, this one local holds each filter value in turn: item number,
            // class, brand and then branch. Starting it at "" makes an absent filter produce the
            // pattern "%".
            string item_no = "";
            // ToObject<string>() on a JSON null returns null, which is treated as an absent value.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"]?.ToObject<string>()?.Trim()))
            {
                // The value is read again after the check above has shown that it converts to a
                // non-blank string. Example: " A01 " becomes "A01" and the parameter "A01%", which
                // matches A01, A010 and A01-X but not XA01. A % or _ typed by the user acts as a
                // LIKE wildcard rather than a literal character.
                item_no = conditions["item_no"].ToObject<string>().Trim();
            }
            // In every mode this pattern is tested against the row's item number. A row whose item
            // number is NULL never matches, even when the pattern is just "%".
            param.Add(new SqlParameter("@item_no", item_no + "%"));

            // The same local variable is reused for each filter and reset to empty before each
            // one. Otherwise the previous filter's value would leak into the next parameter.
            item_no = "";
            // The class filter is compared with item_clsnoNO, the raw class code, not with the
            // item_clsno output column, which the SQL replaces with the class name. A caller must
            // therefore pass a code prefix, and a class name typed here matches nothing unless it
            // happens to be the start of a code.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"]?.ToObject<string>()?.Trim()))
            {
                // Example: "02" gives "02%", which selects class codes 02, 0201 and 0299. Where
                // codes are built by prefix, a parent class code therefore also pulls in its
                // sub-classes.
                item_no = conditions["item_clsno"].ToObject<string>().Trim();
            }
            // The raw class code comes from a LEFT JOIN to t_bd_item_cls. It is NULL for an item
            // with no t_bd_item_info row or with a class code absent from t_bd_item_cls. Such rows
            // fail this LIKE even against "%", so they never appear in the report.
            param.Add(new SqlParameter("@item_clsno", item_no + "%"));

            // Example of the reset: with class "02" and no brand filter, skipping this line would
            // make the brand pattern "02%" as well, and only items whose brand code starts with 02
            // would remain.
            item_no = "";
            // The brand filter tests item_brandNo, the brand code taken from t_bd_item_info, while
            // the item_brand output column is replaced by the brand name from t_bd_item_brand. An
            // item with no t_bd_item_info row has a NULL brand code and is excluded by this filter
            // whatever the caller passes.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"]?.ToObject<string>()?.Trim()))
            {
                // Example: "B1" becomes "B1%" and also matches brand codes B10 and B1X. No
                // exact-match form exists, so a brand code that is a prefix of another always
                // brings in both.
                item_no = conditions["item_brand"].ToObject<string>().Trim();
            } ;
            // In mode C the class and brand tests sit in the outermost WHERE, after DISTINCT,
            // while the item number and branch tests run one level down. Both pairs filter columns
            // that pass through unchanged, so where each test sits does not change which rows come
            // out.
            param.Add(new SqlParameter("@item_brand", item_no + "%"));

            // Reset again so the brand value never becomes the branch pattern when QueryType is
            // not B or branch_no is blank.
            item_no = "";
            // The branch filter applies only when QueryType equals EConstVal.B, compared
            // case-insensitively. Any other QueryType leaves @branchNo as "%", which covers all
            // branches.
            if (conditions.ContainsKey("QueryType") && !string.IsNullOrEmpty(conditions["QueryType"]?.ToObject<string>()?.Trim())
                && conditions["QueryType"].ToObject<string>().Trim().Equals(EConstVal.B.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // branch_no is read only inside the QueryType test, so a branch sent with any
                // other QueryType, or with none, has no effect and every branch is reported.
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"]?.ToObject<string>()?.Trim()))
                {
                    // The pattern is tested against branch codes of two lengths: d.branch_no,
                    // which equals the first four characters of the source branch, and the full
                    // branch_no of sales, sheets and stock rows. A filter longer than four
                    // characters, such as "010201", gives "010201%", which no four-character
                    // d.branch_no can match, so the report comes back empty. A two-character "01"
                    // selects every branch whose code starts with 01.
                    item_no = conditions["branch_no"].ToObject<string>().Trim();
                } ;
            }
            // Example: branch_no "0102" gives "0102%". Sales at "010201" then match, and their
            // LEFT(...,4) of "0102" links them to the branch row.
            param.Add(new SqlParameter("@branchNo", item_no + "%"));

            // The list always holds exactly four parameters, whatever the conditions. No date
            // parameter is added, because the day window is formatted into the SQL text itself in
            // GetNewSaleItemByBranch.
            return param;
        }
    }

    /// <summary>
    /// One row per item, barcode and branch produced by GetNewSaleItemByBranch. Property names must
    /// equal the SQL column aliases.
    /// </summary>
    public partial class RptNewItemSaleQueryBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// Filled from t_bd_branch_info for the first four characters of the source branch_no.
        /// </summary>
        public String branch_name { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public String item_no { get; set; }
        /// <summary>
        /// Mode B and C queries do not return item_brandCode, so for them it stays null.
        /// </summary>
        public String item_name { get; set; }
        /// <summary>
        /// 厂商货号
        /// </summary>
        public String item_subno { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public String item_brandCode { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public string color_code { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_code { get; set; }
        /// <summary>
        /// 柜台销售数量
        /// </summary>
        public decimal pos_qty { get; set; }
        /// <summary>
        /// 批发销售数量
        /// </summary>
        public decimal wm_qty { get; set; }
        /// <summary>
        /// 批发销售金额
        /// </summary>
        public decimal wm_amt { get; set; }
        /// <summary>
        /// 当前库存量
        /// </summary>
        public decimal stock_qty { get; set; }
    }
}
