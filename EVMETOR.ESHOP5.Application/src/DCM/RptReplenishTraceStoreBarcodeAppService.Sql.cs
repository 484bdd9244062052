/*
 * Builds the SQL text and parameters for a barcode-level report of requested versus stocked
 * quantities. GetSqlString fills a fixed template holding a UNION of two grouped queries: approved
 * 'DY' sheets from t_pm_sheet_master/detail, and approved 'AP' sheets from
 * t_im_sheet_master/detail. The 'AP' half swaps its branch columns so that both halves expose the
 * requesting branch as branch_no and the shipping branch as d_branch_no. An outer WHERE on the
 * union alias aa then applies the operator's branch limits. GetParams supplies values for the
 * @names the SQL uses, testing the same condition keys with the same trimmed-non-empty check so
 * that each emitted @name gets a parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;


namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptReplenishTraceStoreBarcodeAppService : BaseReportAppService<RptReplenishTraceStoreBarcodeDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // FROM lists the tables with commas, so the barcode, size and color tables are joined
            // only by conditions in where and where2. UNION removes identical rows from the two
            // halves. Each half yields one row per item, barcode, branch pair and trans_no; year,
            // season, color and size come through MIN because they are not grouped. last_inprice
            // is the price of the latest 'PI' flow row for the item in any branch sharing
            // aa.branch_no's first four characters, or 0.00 if there is none. stock_qty sums
            // barcode stock in branches that share the shipping branch's four-character prefix,
            // have trade_type '5' and a code longer than four characters, or 0.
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
                            item_brand ,
                            brand_name ,
                            main_supcust ,
                            real_qty ,item_picture,
                            stock_qty ,last_inprice = ISNULL(( SELECT TOP 1
                                                            imflow.price
                                                    FROM    t_im_flow imflow
                                                    WHERE   imflow.item_no = aa.item_no
                                                            AND LEFT(imflow.branch_no,
                                                              4) = LEFT(aa.branch_no,
                                                              4)
                                                            AND imflow.trans_no = 'PI'
                                                    ORDER BY imflow.oper_date DESC
                                                  ), 0.00) ,
                            item_barcode,year_no,season_name,color_name,size_name, trans_no   	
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
                    c.item_brand , ---品牌
                    brand_name = ( SELECT   item_brandname
                                   FROM     t_bd_item_brand
                                   WHERE    item_brand = c.item_brand
                                 ) ,---品牌名称 
                    ( SELECT    sup_name
                      FROM      t_bd_supcust_info
                      WHERE     t_bd_supcust_info.supcust_no = c.main_supcust
                                AND supcust_flag = 'S'
                    ) AS main_supcust ,---主供应商    
                    SUM(bq.qty) AS real_qty ,--要货数量
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_barcode_stock bs
                                         WHERE  bs.item_no = a.item_no AND bs.item_barcode=bq.item_barcode	
                                                AND LEFT(bs.branch_no,
                                                         4) = LEFT(b.d_branch_no,
                                                              4)
                                                AND bs.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---发货分店库存                    
                    bq.item_barcode,MIN(c.year_no) year_no,MIN(sn.season_name) season_name,
	                MIN(cc.color_name) color_name,MIN(sc.size_name) size_name, b.trans_no   	  
           FROM     t_pm_sheet_detail a ,
                    t_pm_sheet_master b ,
                    t_bd_item_info c LEFT JOIN t_bd_season_code sn ON sn.season_id = c.season_no ,
                    t_im_sheet_barcode_qty bq,t_bd_item_barcode bc,t_bd_size_code sc,
		            t_bd_color_code cc
           {0}
           GROUP BY a.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_brand ,
                    c.main_supcust ,
                    b.branch_no ,
                    b.d_branch_no ,                   
                    bq.item_barcode ,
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
                    c.item_brand , ---品牌
                    brand_name = ( SELECT   item_brandname
                                   FROM     t_bd_item_brand
                                   WHERE    item_brand = c.item_brand
                                 ) ,---品牌名称
                     ( SELECT    sup_name
                      FROM      t_bd_supcust_info
                      WHERE     t_bd_supcust_info.supcust_no = c.main_supcust
                                AND supcust_flag = 'S'
                    ) AS main_supcust ,---主供应商 
                    SUM(bq.qty) AS real_qty ,--要货数量
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_barcode_stock bs 
                                         WHERE  bs.item_no = id.item_no and bs.item_barcode=bq.item_barcode
                                                AND LEFT(bs.branch_no,
                                                         4) = LEFT(im.branch_no,
                                                              4)
                                                AND bs.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---发货分店库存    
                    bq.item_barcode,MIN(c.year_no) year_no,MIN(sn.season_name) season_name,
	                MIN(cc.color_name) color_name,MIN(sc.size_name) size_name, im.trans_no   	       
                  FROM t_im_sheet_master IM ,t_im_sheet_detail id,t_bd_item_info C LEFT JOIN t_bd_season_code sn ON sn.season_id = C.season_no ,
                  t_im_sheet_barcode_qty bq,t_bd_item_barcode bc,t_bd_size_code sc,
		          t_bd_color_code cc
            {1}
            GROUP BY id.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_brand ,
                    c.main_supcust ,
                    im.branch_no ,
                    im.d_branch_no ,                   
                    bq.item_barcode ,
                    im.trans_no
                    )
                ) aa
            {2}";
            // Filters for the 'DY' half; every entry starts with AND so it can follow the WHERE
            // 1=1 added at the end.
            StringBuilder where = new StringBuilder();
            // Filters for the 'AP' half. Column aliases differ (im/id instead of b/a), so each
            // filter is written once per half.
            StringBuilder where2 = new StringBuilder();
            // Branch limits on the union alias aa. This stays empty for operator "1001", and {2}
            // then becomes an empty string.
            StringBuilder grant = new StringBuilder();
            where.Append(" AND a.sheet_no = b.sheet_no");
            where.Append(" AND a.item_no = c.item_no");
            where.Append(" AND b.trans_no = 'DY'");
            where.Append(" AND ISNULL(b.order_status, '') <> '5'");
            where.Append(" AND b.approve_flag = '1'");
            where.Append(" AND ISNULL(b.order_status, '') <> '3'");

            // Join conditions and status rules for the 'AP' half. As in the 'DY' half, sheets must
            // have approve_flag '1' and order_status other than '5' or '3'. ISNULL turns a NULL
            // status into '', so sheets without a status still pass.
            where2.Append(" AND id.sheet_no = im.sheet_no");
            where2.Append(" AND id.item_no = c.item_no");
            where2.Append(" AND ISNULL(im.order_status, '') <> '5'");
            where2.Append(" AND im.trans_no = 'AP'");
            where2.Append(" AND im.approve_flag = '1'");
            where2.Append(" AND ISNULL(im.order_status, '') <> '3'");
            // These are the only conditions tying bq, bc, sc and cc to the sheet rows. Without
            // them those tables would cross-join and multiply every quantity.
            string where_barcode = @" AND bq.sheet_no=a.sheet_no AND bq.item_no=a.item_no
                                    AND bc.item_barcode=bq.item_barcode AND bc.item_no=bq.item_no 
                                    AND sc.size_id=bc.size_id AND cc.color_id=bc.color_id ";
            // Same barcode joins as where_barcode, but keyed to the 'AP' detail alias id.
            string where2_barcode = @" AND bq.sheet_no=id.sheet_no AND bq.item_no=id.item_no
                                    AND bc.item_barcode=bq.item_barcode AND bc.item_no=bq.item_no 
                                    AND sc.size_id=bc.size_id AND cc.color_id=bc.color_id ";
            where.Append(where_barcode);
            where2.Append(where2_barcode);
            // Each optional filter is added only when the key exists and its trimmed value is
            // non-empty. GetParams uses the same test, so every @name written here gets a value
            // there.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.work_date >= @beginDate ");
                // Both halves filter on their own master's work_date.
                where2.Append(" AND im.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.work_date <= @endDate ");
                where2.Append(" AND im.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.branch_no LIKE @branch_no");
                // In the 'AP' half, im.d_branch_no is the column exposed as branch_no, so the
                // requesting-branch filter targets it.
                where2.Append(" AND im.d_branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_no LIKE @item_no");
                where2.Append(" AND id.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.item_clsno LIKE @item_clsno");
                where2.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.item_brand LIKE @item_brand");
                where2.Append(" AND c.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust") && !string.IsNullOrEmpty(conditions["supcust"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.main_supcust LIKE @supcust");
                where2.Append(" AND c.main_supcust LIKE @supcust");
            }
            // Clauses that use only the aliases bq and c, which exist in both halves, so one
            // builder is appended to where and to where2.
            StringBuilder where_bar = new StringBuilder();
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                where_bar.Append(" AND bq.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // year_no uses LIKE with the '%' that GetParams appends, so it is a prefix match.
                where_bar.Append(" AND  (c.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is an exact match; GetParams passes it without a wildcard.
                where_bar.Append(" AND  (c.season_no = @season_id)");
            }

            where.Append(where_bar.ToString());
            where2.Append(where_bar.ToString());

            // The result is inserted directly into IN(...) in the area-login clause below.
            string currentOperIdFinal = base.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubles single quotes so the branch number can sit inside a quoted T-SQL literal; a
            // null branch becomes an empty literal.
            string branchNoLiteral = (currentBranchNo ?? "").Replace("'", "''");
            // Operator id "1001" gets no branch clause, so every branch's rows are returned.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // 'DY' rows are matched on the requesting branch's four-character prefix. 'AP'
                    // rows are matched on aa.d_branch_no, which in that half holds im.branch_no.
                    grant.Append(" AND ((trans_no='DY' and left(aa.branch_no,4) IN(" + currentOperIdFinal + ")) or (trans_no='AP' and left(aa.d_branch_no,4) in (" + currentOperIdFinal + ")))");
                }
                else
                {
                    // Keeps rows whose four-character prefix is not a branch with a branch_header
                    // other than '0000'.
                    if (currentBranchNo == "0000")//总部
                    {
                        grant.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
                    }
                    else if (IsBranchHeader(currentBranchNo)) //区域总
                    {
                        // Keeps rows whose prefix is a branch with this branch as branch_header,
                        // or this branch itself when its trade_type is '1'. The same test applies
                        // to 'DY' rows through aa.branch_no and to 'AP' rows through
                        // aa.d_branch_no.
                        grant.Append(" and ((trans_no='DY' and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoLiteral + "' or ( trade_type='1' and branch_no='" + branchNoLiteral + "'))) or (trans_no='AP' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoLiteral + "' or ( trade_type='1' and branch_no='" + branchNoLiteral + "'))) )");
                    }
                    else
                    {
                        // For any other branch, both 'DY' and 'AP' rows are matched on the first
                        // four characters of aa.branch_no against the current branch.
                        grant.Append(" and ((trans_no='DY' and left(aa.branch_no,4) = '" + branchNoLiteral + "') or (trans_no='AP' and left(aa.branch_no,4) = '" + branchNoLiteral + "')) ");
                    }
                }
            }
            // The data-right limits apply only when price data authorization is on. They are
            // appended to both halves' clauses.
            DataRightType rightType = default(DataRightType);
            string rightValue = null;
            bool useGrant = UsePriceDataAuthorization();
            // CheckDataGrant is called even when useGrant is false; its outputs are only read
            // inside the useGrant branch.
            bool checkDataGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);
            if (useGrant)
            {
                // When authorization is on but the check fails, both halves get AND 1=2, and the
                // report comes back empty.
                if (checkDataGrant == true)
                {
                    if (rightType == DataRightType.Brand)
                    {

                        //是否6位品牌
                        string oneLevelBrandFlag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the setting "1", the whole brand code must be in rightValue.
                        // Otherwise a brand matches when its first two or first one characters are
                        // in the list. For example, "A301" matches a list holding 'A3' or 'A'.
                        // rightValue is placed inside IN(...) as written.
                        if (oneLevelBrandFlag == "1")
                        {
                            where.AppendFormat(" AND (c.item_brand IN({0})) ", rightValue);
                            where2.AppendFormat(" AND (c.item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", rightValue);
                            where2.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", rightValue);
                        }

                    }
                    else if (rightType == DataRightType.Category)
                    {
                        where.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightValue);
                        // Category limits use the same one- or two-character prefix test on
                        // item_clsno, with no system setting.
                        where2.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                    where2.Append(" AND 1=2");

                }
            }
            // where and where2 always have content because the join conditions are appended
            // unconditionally. The leading 1=1 lets every appended clause begin with AND.
            string whereStr = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string where2Str = where2.Length > 0 ? string.Format(" WHERE 1=1 {0}", where2.ToString()) : "";
            // grantStr is empty only when no branch clause was built, which happens for operator
            // "1001".
            string grantStr = grant.Length > 0 ? string.Format(" WHERE 1=1 {0}", grant.ToString()) : "";
            // string.Format is safe to use here only because the template holds no braces besides
            // {0}, {1} and {2}.
            string sqlStr = string.Format(sql, whereStr, where2Str, grantStr);
            return sqlStr;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token does not convert to a date, the lower bound falls back to
                // 1900-01-01 00:00:00.
                DateTime? begin_date_time = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begin_date_value = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin_date_time.HasValue)
                {
                    begin_date_value = begin_date_time.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", begin_date_value));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate_time = conditions["endDate"].ToObject<DateTime?>();
                // If the token does not convert to a date, the upper bound falls back to
                // 9999-01-01 00:00:00.
                DateTime endDate_value = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate_time.HasValue)
                {
                    // An end date of today or later uses time as the bound. An earlier end date D
                    // becomes D 23:59:59, so the whole day is included. If time is null, the
                    // 23:59:59 rule applies even for today.
                    if (DateTime.Compare(endDate_time.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate_value = time.Value;
                    }
                    else
                    {
                        endDate_value = endDate_time.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDate_value));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending '%' turns LIKE into a prefix match: input "01" becomes "01%" and
                // matches branch "0101". The same applies to the filters below, except season_id.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust") && !string.IsNullOrEmpty(conditions["supcust"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust", conditions["supcust"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No wildcard is added here, because GetSqlString compares season_no with =.
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Every parameter is added only under the same key test GetSqlString uses for its
            // clause.
            return sqlParams;
        }
    }
}
