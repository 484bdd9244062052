/*
 * Builds the SQL text and parameters for a report that totals requested quantity and retail amount
 * per store and item, with the stock on hand beside each row. GetSqlString fills three
 * placeholders in one query: {0} filters t_pm_sheet rows with trans_no 'DY', {1} filters
 * t_im_sheet rows with trans_no 'AP', and {2} limits the combined rows to the branches the
 * operator may see. GetParams supplies the @ values that those filters name. Both methods use the
 * same test for each condition key (present and not blank after trimming), so a filter appears in
 * the SQL exactly when its parameter is added, and the two must be changed together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM 
{
    /// <summary>
    /// 报表_要货追踪按店按商品统计.
    /// </summary>
    public partial class RptReplenishTraceStoreItemAppService : BaseReportAppService<RptReplenishTraceStoreItemDTO>
    {

        /// <summary>
        /// Returns the finished query text; optional filters are appended as AND fragments that
        /// name @ parameters, while branch and data-right limits are written into the text itself.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each half of the UNION ALL is grouped by item attributes, branch, barcode and
            // production date, and the outer query groups again on those keys, so a store, item,
            // barcode and date found in both sources comes out as one row with summed sub_amt and
            // real_qty. stock_qty adds stock from every branch that shares the row's first four
            // branch characters, has trade_type '5' and a number longer than four characters; for
            // example, branch "01010001" takes stock from such branches starting "0101", and
            // ISNULL gives 0 when there are none. produce_date is cut to 10 characters of style
            // 121, which is yyyy-mm-dd. The text goes through string.Format, so any literal brace
            // added here must be doubled.
            string sql = @" 
SELECT  item_no ,unit_no,
        branch_no ,
        branch_name = ( SELECT  branch_name
                        FROM    t_bd_branch_info
                        WHERE   t_bd_branch_info.branch_no = aa.branch_no
                      ) ,
        item_subno ,
        item_name ,
        item_clsno ,
        item_picture=max(item_picture),
        item_clsname = ( SELECT item_clsname
                         FROM   t_bd_item_cls
                         WHERE  t_bd_item_cls.item_clsno = aa.item_clsno
                       ) ,
        item_size ,
        item_brand ,
        brand_name = ( SELECT   item_brandname
                       FROM     t_bd_item_brand
                       WHERE    t_bd_item_brand.item_brand = aa.item_brand
                     ) ,
        price ,
        sale_price ,
        main_supcust ,        
        item_barcode ,
        produce_date ,
        sub_amt = SUM(sub_amt) ,
        real_qty = SUM(real_qty) ,
        stock_qty = ISNULL(( SELECT SUM(stock_qty)
                             FROM   t_im_branch_stock
                             WHERE  t_im_branch_stock.item_no = aa.item_no
                                    AND LEFT(t_im_branch_stock.branch_no, 4) = LEFT(aa.branch_no,
                                                              4)
                                    AND t_im_branch_stock.branch_no IN (
                                    SELECT  branch_no
                                    FROM    t_bd_branch_info
                                    WHERE   trade_type = '5'
                                            AND LEN(branch_no) > 4 )
                           ), 0) ---库存
       
FROM    ( (SELECT   a.item_no , --款号
                    b.branch_no , --要货分店
                    c.item_subno , ---自编码  
                    c.item_name ,   ---款号名称
                    c.item_clsno ,---类别
                    c.item_size , ---规格 
                    c.item_brand , ---品牌
                    c.price ,   ---进价
                    item_picture=max(c.item_picture),
                    c.sale_price , ---零售价
                    c.unit_no,     
                    ( SELECT    sup_name
                      FROM      t_bd_supcust_info
                      WHERE     t_bd_supcust_info.supcust_no = c.main_supcust
                                AND supcust_flag = 'S'
                    ) AS main_supcust ,---主供应商   
                    SUM(a.real_qty * a.valid_price) AS sub_amt ,---零售金额   
                    SUM(a.real_qty) AS real_qty ,--要货数量                    
                    a.item_barcode ,
                    CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date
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
                    a.item_barcode ,
                    a.produce_date,
                    c.unit_no
                   
                          )
          UNION ALL
          ( SELECT  a.item_no , --款号
                    b.d_branch_no AS branch_no , --要货分店
                    c.item_subno , ---自编码  
                    c.item_name ,   ---款号名称
                    c.item_clsno ,---类别
                    c.item_size , ---规格 
                    c.item_brand , ---品牌
                    c.price ,   ---进价
                    item_picture=max(c.item_picture),
                    c.sale_price , ---零售价                   
                    c.unit_no,    
                    ( SELECT    sup_name
                      FROM      t_bd_supcust_info
                      WHERE     t_bd_supcust_info.supcust_no = c.main_supcust
                                AND supcust_flag = 'S'
                    ) AS main_supcust ,---主供应商   
                    SUM(a.real_qty * a.valid_price) AS sub_amt ,---零售金额   
                    SUM(a.real_qty) AS real_qty ,--要货数量                    
                    a.item_barcode ,
                    CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date
            FROM    t_im_sheet_detail a ,
                    t_im_sheet_master b ,
                    t_bd_item_info c
            {1}
            GROUP BY a.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_size ,
                    c.item_brand ,
                    c.price ,
                    c.sale_price ,
                    c.main_supcust ,
                    b.d_branch_no ,                    
                    a.item_barcode ,
                    a.produce_date,
                    c.unit_no
                    
          )
        ) aa
{2} 
group by item_no,item_name,item_subno,item_clsno,item_size,item_brand, price,sale_price,main_supcust,branch_no ,item_barcode,produce_date,unit_no";


            // dwhere becomes placeholder {0}, swhere becomes {1} and sqlIn becomes {2}.
            var dwhere = new StringBuilder();
            var swhere = new StringBuilder();
            var sqlIn = new StringBuilder();
            // The FROM lists use comma joins, so these two predicates are the only join
            // conditions; without them the halves would multiply every detail row by every master
            // and item row.
            dwhere.Append(" AND a.sheet_no = b.sheet_no");
            dwhere.Append(" AND a.item_no = c.item_no");
            dwhere.Append(" AND b.trans_no = 'DY'");
            // ISNULL keeps masters whose order_status is NULL, which a plain <> comparison with
            // NULL would drop.
            dwhere.Append(" AND ISNULL(b.order_status, '') <> '5'");
            dwhere.Append(" AND b.approve_flag = '1'");
            dwhere.Append(" AND ISNULL(b.order_status, '') <> '3'");

            // Same rules as the first half, but this half keys its store on b.d_branch_no rather
            // than b.branch_no.
            swhere.Append(" AND a.sheet_no = b.sheet_no");
            swhere.Append(" AND a.item_no = c.item_no");
            swhere.Append(" AND b.trans_no = 'AP'");
            swhere.Append(" AND ISNULL(b.order_status, '') <> '5'");
            swhere.Append(" AND b.approve_flag = '1'");
            swhere.Append(" AND ISNULL(b.order_status, '') <> '3'");


            // The year and season filters act only on the item table c, so they are built once and
            // appended to both halves.
            var itemWhere = new StringBuilder();
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing % to year_no, making this a prefix match; season uses
                // = and gets no wildcard.
                itemWhere.Append(" AND  (c.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                itemWhere.Append(" AND  (c.season_no = @season_id)");
            }


            dwhere.Append(itemWhere.ToString());
            swhere.Append(itemWhere.ToString());


            // The bounds apply to b.work_date in both halves; GetParams may move @endDate to the
            // end of the day or to the passed time.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dwhere.Append(" AND b.work_date >= @beginDate ");
                swhere.Append(" AND b.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dwhere.Append(" AND b.work_date <= @endDate ");
                swhere.Append(" AND b.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The same @branch_no prefix is tested against the store column of each half,
                // branch_no in one and d_branch_no in the other.
                dwhere.Append(" AND b.branch_no LIKE @branch_no");
                swhere.Append(" AND b.d_branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                dwhere.Append(" AND a.item_no LIKE @item_no");
                swhere.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                dwhere.Append(" AND c.item_clsno LIKE @item_clsno");
                swhere.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                dwhere.Append(" AND c.item_brand LIKE @item_brand");
                swhere.Append(" AND c.item_brand LIKE @item_brand");
            }
            // The GetGrantBranch result is pasted into an IN list for area logins just as it is
            // returned, so it must already be valid list text.
            string sqlBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled so the branch number can sit inside the quoted literals
            // below; null becomes an empty string.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            // Operator "1001" gets no {2} limit at all. Every other case compares the first four
            // characters of aa.branch_no, so "00010203" is checked as "0001".
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    sqlIn.Append(" AND ( left(aa.branch_no,4) IN(" + sqlBranchNo + "))");
                }
                else if (currentBranchNo == "0000")
                {
                    // For branch "0000", stores are kept unless their four-character prefix is a
                    // branch whose branch_header is some other value.
                    sqlIn.Append("  and (left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000'))  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // For a header branch, the allowed prefixes are the branches it heads, plus
                    // itself when its trade_type is '1'.
                    sqlIn.Append(" and (left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')))");
                }
                else
                {
                    // Any other branch sees only stores whose first four characters equal its own
                    // number.
                    sqlIn.Append(" and (left(aa.branch_no,4) = '" + safeBranchNo + "') ");
                }
            }

            // CheckDataGrant reports whether the operator has a brand or class grant and returns
            // its list text in brandOrClsNo. The grant is enforced only when
            // UsePriceDataAuthorization is on.
            DataRightType dataRightType = default(DataRightType);
            string brandOrClsNo = null;
            bool useData = this.UsePriceDataAuthorization();
            bool need = this.CheckDataGrant(currentOperId, out dataRightType, out brandOrClsNo);
            if (useData)
            {
                if (need)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // When the setting brand_one_level_6bit is "1", whole brand codes are
                        // matched; otherwise the first two or first one characters are, so a
                        // listed code "A" covers "A1" and "AB". brandOrClsNo fills both {0} slots
                        // unchanged and must already be SQL list text.
                        string isOneLevelBrand6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (isOneLevelBrand6bit == "1")
                        {
                            dwhere.AppendFormat(" AND (c.item_brand IN({0})) ", brandOrClsNo);
                            swhere.AppendFormat(" AND (c.item_brand IN({0})) ", brandOrClsNo);
                        }
                        else
                        {
                            dwhere.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", brandOrClsNo);
                            swhere.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", brandOrClsNo);
                        }

                    }
                    else if (dataRightType == DataRightType.Cls)
                    {
                        // Class grants always use the two-character or one-character prefix form,
                        // the same way brands do when the setting is off.
                        dwhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", brandOrClsNo);
                        swhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", brandOrClsNo);
                    }
                }
                else
                {
                    //如果使用数据权限 且 当前没有进行任何设定则 直接构造一个查询无数据的语句
                    dwhere.Append(" AND 1=2");
                    // Both halves get 1=2, so the union and the report are empty.
                    swhere.Append(" AND 1=2");
                }
            }

            // dwhere and swhere always hold the join predicates, so their WHERE is never empty;
            // sqlIn is empty for operator "1001", which leaves {2} blank. "1=1" lets every
            // fragment start with AND.
            string currentWhere = dwhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", dwhere.ToString()) : "";
            string storeWhere = swhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", swhere.ToString()) : "";
            string sqlIn1 = sqlIn.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlIn.ToString()) : "";
            // Fills {0}, {1} and {2}; a filter that names a parameter will fail to run unless
            // GetParams also adds that parameter.
            String result = string.Format(sql, currentWhere, storeWhere, sqlIn1);
            return result;
        }

        /// <summary>
        /// Returns one SqlParameter for each filter GetSqlString emitted, using the same key
        /// checks. Date values are converted to DateTime, and LIKE values get a trailing %.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text does not turn into a date value (ToObject returns null), a fallback
                // far in the past is sent, so the lower bound removes nothing.
                DateTime? beginDate1 = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate1.HasValue)
                {
                    beginDate = beginDate1.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate1 = conditions["endDate"].ToObject<DateTime?>();
                // A far-future fallback is used when the value converts to null, so the upper
                // bound removes nothing.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate1.HasValue)
                {
                    //以被选择的日期=今日、会发现因为传进来的参数小于当前时间，只能查到当前时间之前的数据。
                    if (DateTime.Compare(endDate1.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // An end date of today or later, with a time passed in, is capped at that
                        // time instead of the end of the day.
                        endDate = time.Value;
                    }
                    else
                    {
                        var tempDate = endDate1.Value;
                        // Any other end date is stretched to 23:59:59 of that day, so a date-only
                        // value still includes that day's sheets; a value passed with a time of
                        // day is pushed forward by the same amount.
                        endDate = tempDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % makes "01" match every branch starting "01", in either
                // store column.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // The % here pairs with the LIKE test on c.year_no.
                paramList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No wildcard is added here, since the SQL compares season_no with =.
                paramList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Parameters are matched by name, so their order in the list does not matter.
            return paramList;
        }
    }


}
