/*
 * Builds the SQL Server query text for a report that merges two kinds of transfer sheets and
 * returns it for execution. The first half of a UNION aggregates 'DY' rows from the t_pm_sheet
 * tables. The second half aggregates 'AP' rows from the t_im_sheet tables and swaps branch_no and
 * d_branch_no so that the output columns line up with the first half. Filters taken from the
 * conditions dictionary, and the operator's data-right filters, become the WHERE clauses {0} and
 * {1} of the two halves. The operator's branch scope becomes an outer WHERE {2} on the derived
 * table aa. Only parameter names such as @beginDate are written here, so their values must be
 * bound by whoever runs the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
   public partial class RptReplenishTraceStoreItemWithSubSumAppService : BaseGroupReportAppService<RptReplenishTraceStoreBranchItemDTO>
    {
       /// <summary>
       /// 相比RptReplenishTraceStoreItemAppService而言，需要对属性进行汇总统计
       /// </summary>
       /// <param name="conditions"></param>
       /// <param name="currentOperId"></param>
       /// <param name="currentBranchNo"></param>
       /// <param name="currentBranchTradeType"></param>
       /// <param name="isAreaLogin"></param>
       /// <param name="currentAreaNo"></param>
       /// <returns></returns>
        protected override string GetSqlString
            (Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The text is passed through string.Format, so it must hold no braces other than the
            // three placeholders. UNION, not UNION ALL, drops rows that come out identical in both
            // halves. Each half groups by item, branch pair, barcode, production date, the six
            // property codes, unit and trans_no, and sums real_qty and real_qty*valid_price within
            // each group. Columns left out of the grouping are filled by correlated lookups or
            // MAX. Both stock columns add up t_im_branch_stock over branches that share the first
            // four characters of the given branch, have trade_type '5' and are longer than four
            // characters; ISNULL turns no match into 0. For example, d_branch_no '000101' sums
            // stock for the item in qualifying branches starting with '0001'. produce_date is
            // converted with style 121 into VARCHAR(10), giving 'yyyy-mm-dd', and the outer SELECT
            // turns NULL into ''.
            string sql = @" 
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
        stock_qty ,
        y_stock_qty,item_picture,   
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
                    trans_no     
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

            // Fragment 1 feeds placeholder {0}, fragment 2 feeds {1} and fragment 3 feeds {2};
            // every fragment starts with AND so it can follow the "WHERE 1=1" prefix added at the
            // end.
            StringBuilder sbCondition1 = new StringBuilder();
            StringBuilder sbCondition2 = new StringBuilder();
            StringBuilder sbCondition3 = new StringBuilder();
            // These join predicates live in the WHERE text because the FROM clause uses comma
            // joins; without them the three tables would be cross-joined.
            sbCondition1.Append(" AND a.sheet_no = b.sheet_no");
            sbCondition1.Append(" AND a.item_no = c.item_no");
            sbCondition1.Append(" AND b.trans_no = 'DY'");
            // Wrapping order_status in ISNULL keeps sheets with a NULL status, which a plain <>
            // comparison would drop.
            sbCondition1.Append(" AND ISNULL(b.order_status, '') <> '5'");
            sbCondition1.Append(" AND b.approve_flag = '1'");
            sbCondition1.Append(" AND ISNULL(b.order_status, '') <> '3'");

            // Filters shared by both halves are gathered once and copied into both fragments, so
            // each half is narrowed the same way.
            StringBuilder sbCondition1Extra = new StringBuilder();
            // A key counts only when it is present and its value is non-empty after trimming.
            // year_no is matched with LIKE, so the bound value may carry wildcards, while
            // season_id must match exactly.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbCondition1Extra.Append(" AND  (c.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sbCondition1Extra.Append(" AND  (c.season_no = @season_id)");
            }
            // The shared filters go first in fragment 2, before its join predicates; because
            // everything is ANDed, the order does not change the result.
            sbCondition1.Append(sbCondition1Extra.ToString());
            sbCondition2.Append(sbCondition1Extra.ToString());

            // The same status and approval filters as the first half, applied to the
            // t_im_sheet_master alias and to trans_no 'AP'.
            sbCondition2.Append(" AND id.sheet_no = im.sheet_no");
            sbCondition2.Append(" AND id.item_no = c.item_no");
            sbCondition2.Append(" AND ISNULL(im.order_status, '') <> '5'");
            sbCondition2.Append(" AND im.trans_no = 'AP'");
            sbCondition2.Append(" AND im.approve_flag = '1'");
            sbCondition2.Append(" AND ISNULL(im.order_status, '') <> '3'");
            // Date bounds are inclusive on both ends and are compared against work_date on each
            // half's own master table.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition1.Append(" AND b.work_date >= @beginDate ");
                sbCondition2.Append(" AND im.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                sbCondition1.Append(" AND b.work_date <= @endDate ");
                sbCondition2.Append(" AND im.work_date <= @endDate ");
            }

            // The branch filter is aimed at b.branch_no in the first half and at im.d_branch_no in
            // the second, because those are the columns each half outputs as branch_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition1.Append(" AND b.branch_no LIKE @branch_no");
                sbCondition2.Append(" AND im.d_branch_no LIKE @branch_no");

            }
            // Item number, class, brand and supplier filters all use LIKE, so a bound value such
            // as '01%' matches by prefix.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbCondition1.Append(" AND a.item_no LIKE @item_no");
                sbCondition2.Append(" AND id.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbCondition1.Append(" AND c.item_clsno LIKE @item_clsno");
                sbCondition2.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbCondition1.Append(" AND c.item_brand LIKE @item_brand");
                sbCondition2.Append(" AND c.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust") && !string.IsNullOrEmpty(conditions["supcust"].ToObject<string>().Trim()))
            {
                sbCondition1.Append(" AND c.main_supcust LIKE @supcust");
                sbCondition2.Append(" AND c.main_supcust LIKE @supcust");
            }

            // The returned text is placed straight inside IN(...) below, so it must be a value
            // list or subquery that is valid in that position. It is fetched even when it goes
            // unused.
            string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Doubles each apostrophe so that the branch number can sit inside the quoted literals
            // below; a null branch number becomes an empty string.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            // Root operators get no fragment 3, so {2} is replaced by nothing and the merged rows
            // carry no branch restriction.
            if (!isRoot(currentOperId))
            {
                // In every branch below, the DY test reads aa.d_branch_no and the AP test reads
                // aa.branch_no. Because the AP half swapped the columns, both tests end up
                // checking the d_branch_no of the sheet master itself.
                if (isAreaLogin)
                {
                    // Area login: the first four characters of that branch must appear in the
                    // operator's granted branch set.
                    sbCondition3.Append(" AND ((trans_no='DY' and left(aa.d_branch_no,4) IN(" + grantBranchSql +
                                        ")) or (trans_no='AP' and left(aa.branch_no,4) in (" + grantBranchSql + ")))");
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch '0000' sees rows whose four-character prefix is not any branch_no
                    // whose branch_header differs from '0000'.
                    sbCondition3.Append("  and ((trans_no='DY' and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ))) ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // Header branch, for example '0002': the prefix must be a branch headed by
                    // '0002', or '0002' itself when its trade_type is '1'.
                    sbCondition3.Append(" and ((trans_no='DY' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='"
                        + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo +
                        "'))) or (trans_no='AP' and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='"
                        + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                }
                else
                {
                    // Any other branch, for example '0003', sees only rows whose prefix is exactly
                    // '0003', such as '000301'.
                    sbCondition3.Append(" and ((trans_no='DY' and left(aa.d_branch_no,4) = '" + safeBranchNo +
                                        "') or (trans_no='AP' and left(aa.branch_no,4) = '" + safeBranchNo + "')) ");
                }

            }

            // The grant check fills dataRightType and dataRightString through out parameters. Its
            // result matters only when price data authorization is switched on; otherwise no
            // rights filter is added.
            DataRightType dataRightType;
            string dataRightString;
            bool isEnableDataAuthorization = UsePriceDataAuthorization();
            bool checkResult = CheckDataGrant(currentOperId, out dataRightType, out dataRightString);
            // These rights conditions are appended to sbCondition1 and sbCondition2, so they
            // restrict both halves.
            if (isEnableDataAuthorization)
            {
                if (checkResult)
                {
                    // dataRightString is placed inside IN(...) through {0}, so it must be a
                    // comma-separated list of quoted codes.
                    if (dataRightType == DataRightType.brand_grant)
                    {
                        // The "brand_one_level_6bit" system value defaults to "0". Only the value
                        // "1" selects matching on the whole brand code.
                        string brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel6Bit == "1")
                        {
                            sbCondition1.AppendFormat(" AND (c.item_brand IN({0})) ", dataRightString);
                            sbCondition2.AppendFormat(" AND (c.item_brand IN({0})) ", dataRightString);
                        }
                        else
                        {
                            // Otherwise the first two or the first one characters of the brand are
                            // matched. With dataRightString "'01','A'", brand '0123' passes on
                            // '01' and brand 'A9' passes on 'A'.
                            sbCondition1.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ",
                                dataRightString);
                            sbCondition2.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ",
                                dataRightString);
                        }
                    }
                    else if (dataRightType == DataRightType.item_grant)
                    {
                        // Class grants use the same one- or two-character prefix test as brands,
                        // but applied to item_clsno.
                        sbCondition1.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ",
                            dataRightString);
                        sbCondition2.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ",
                            dataRightString);
                    }
                }
                else
                {
                    // Authorization on but no grant found: "1=2" makes both halves return no rows.
                    sbCondition1.Append(" AND 1=2");
                    sbCondition2.Append(" AND 1=2");
                }
            }

            // Fragments 1 and 2 always hold their join predicates, so both halves always get a
            // WHERE clause. Fragment 3 is empty only for root operators, which leaves {2} blank.
            string strWhere1 = sbCondition1.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition1.ToString()) : "";
            string strWhere2 = sbCondition2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition2.ToString()) : "";
            string strWhere3 = sbCondition3.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition3.ToString()) : "";
            // Fills the placeholders in order: {0} into the DY half, {1} into the AP half and {2}
            // after the derived table aa.
            string result = string.Format(sql, strWhere1, strWhere2, strWhere3);
            return result;
        }

    }
}
