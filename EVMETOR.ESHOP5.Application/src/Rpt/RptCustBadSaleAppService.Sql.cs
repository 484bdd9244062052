/*
 * Builds the SQL text and parameter list for a report of items whose sales in a date range fall at
 * or below a given quantity, per branch, starting from the branch price table and joining item,
 * code, branch, class, brand, supplier, stock and daily sales summary data. GetSqlString assembles
 * a template with placeholders {0} to {3} and appends each optional filter only when its condition
 * key holds a non-blank string. It then fills the placeholders with string.Format. GetParams adds
 * each optional SqlParameter under the same non-blank test, so the two methods must change
 * together or the query will name a parameter that was never supplied. The keys "ifilter" and
 * "nfilter" are indexed directly and must always be present in the conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptCustBadSaleAppService : BaseReportAppService<RptCustBadSaleDTO>
    {
        #region 公有函数

        /// <summary>
        /// Returns the finished SQL. Placeholder {0} receives the branch and data-right conditions,
        /// {1} the branch LIKE on the item join, {2} the main supplier column expression and {3}
        /// the date activity filter. The template must hold no other braces, because string.Format
        /// would read them as placeholders.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //主供应商权限
            bool isMainSupVisible = false;
            // Main supplier names are shown when the current branch is "0000" or when
            // GetIsSupVisible returns "1". Otherwise placeholder {2} becomes the literal '****'.
            var branchSrv = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                isMainSupVisible = true;
            }

            //模糊查询门店部分
            string branchNoLikeSql = string.Empty;

            var sb = new StringBuilder();
            // The sales subquery nets quantities as pos_qty - pos_ret_qty + pos_send_qty + so_qty
            // and amounts as pos_amt - pos_ret_amt + so_amt. Profit is the net amount minus net
            // quantity times cost_price: amounts 100, 10 and 0 with quantities 5, 1, 0 and 0 and a
            // cost of 15 give 90 - 4 * 15 = 30. When @as_nfilter is '1', only items built on or
            // before a cutoff read from bi_auto_new_set are kept, along with items that have no
            // build date. A value whose first character is '0' gives seven days before now. For
            // other values, the number after the first two characters is the day count, so 30
            // there gives 30 days back.
            sb.Append(@"SELECT a.item_no ,--款号
a.price,               
a.branch_no , --分店编码                   
d.branch_name ,--分店名称                    
c.item_clsno ,--类别编号                   
t.item_clsname ,--类别名称                     
c.item_subno ,--自编码                     
c.item_name , --品名       
c.item_picture,             
c.item_size ,--规格                   
c.item_brand ,--品牌                   
s.item_brandname AS brand_name ,--品牌名称                   
ISNULL(a.sale_price, c.sale_price) AS sale_price ,  --售价                   
CONVERT(VARCHAR(15), c.build_date, 23) AS build_date,   --建档日期              
n.sup_name ,--供应商                   
sup_flag = ( CASE c.item_sup_flag
WHEN 'A' THEN '购销'
WHEN 'B' THEN '代销'
WHEN 'C' THEN '联营'
WHEN 'E' THEN '自产'
WHEN 'F' THEN '扣率代销'
ELSE '购销'
END ) , --经营方式                        
ISNULL(e.stock_qty, 0) AS stock_qty ,
ISNULL(a.price, 0) * ISNULL(e.stock_qty, 0) AS stock_inamt,
ISNULL(b.sale_qty, 0) AS sale_qty ,
ISNULL(b.sale_amt, 0) AS sale_amt ,
ISNULL(b.profit_amt, 0) AS profit_amt ,
ISNULL(ds1.pos_qty - ds1.pos_ret_qty + ds1.pos_send_qty + ds1.so_qty, 0) AS last_saleqty,
ISNULL(ds1.pos_amt - ds1.pos_ret_amt + ds1.so_amt, 0) AS last_saleamt,
ISNULL((ds1.pos_amt - ds1.pos_ret_amt + ds1.so_amt) - (ds1.pos_qty - ds1.pos_ret_qty + ds1.pos_send_qty + ds1.so_qty) * ds1.cost_price, 0) AS last_saleprofit,
ISNULL(ds2.pi_qty, 0) AS last_pmqty,
ISNULL(ds2.pi_amt, 0) AS last_pmamt,
ISNULL(ds3.di_qty, 0) AS last_diqyt,
ISNULL(CONVERT(CHAR(10), a.last_saledate, 121), '') AS last_saledate ,--最近销售日期       
ISNULL(CONVERT(CHAR(10), a.last_pmdate, 121), '') AS last_pmdate ,--最近采购日期     
ISNULL(CONVERT(CHAR(10), a.last_dmdate, 121), '') AS last_dmdate,--最近配送日期    
s1.code_name as pro_code1,s2.code_name as pro_code2,s3.code_name as pro_code3,s4.code_name as pro_code4,s5.code_name as pro_code5,
s6.code_name as pro_code6,
c.year_no, c.season_no, 
( CASE WHEN c.season_no IS NULL
            OR c.season_no = '' THEN ''
        ELSE ( SELECT TOP 1
                        t_bd_season_code.season_name
                FROM      t_bd_season_code
                WHERE     t_bd_season_code.season_id = c.season_no
            )
    END ) AS season_name,   
{2} AS main_sup,
(SELECT TOP 1 fabric_name FROM t_bd_fabric_code WHERE t_bd_fabric_code.fabric_id = c.fabric_no) AS fabric_name
FROM t_pc_branch_price a
INNER JOIN t_bd_item_info c
ON ( ( @as_ifilter = '0' ) OR ( {3} ) )
{1}
AND a.sale_flag = '0'--暂只查询正常状态的
AND a.item_no = c.item_no
AND ( ( @as_nfilter = '0' )
        OR ( @as_nfilter = '1'
        AND ( c.build_date <= ( CASE ( SELECT
        LEFT(sys_var_value,
        1)
        FROM
        t_sys_system
        WHERE
        sys_var_id = 'bi_auto_new_set'
        )
        WHEN '0'
        THEN DATEADD(day,
        -7, GETDATE())
        WHEN NULL
        THEN DATEADD(day,
        -7, GETDATE())
        ELSE DATEADD(day,
        -CONVERT(INTEGER, ( SELECT
        RIGHT(sys_var_value,
        LEN(sys_var_value)
        - 2)
        FROM
        t_sys_system
        WHERE
        sys_var_id = 'bi_auto_new_set'
        )), GETDATE())
        END )
        OR c.build_date IS NULL
        )
        ))
");
            // nfilterSql fills {3}, which matters only when @as_ifilter is not '0', because of the
            // OR in the item join. Dates are compared as style-121 text against @as_iedate, which
            // GetParams formats as yyyy-MM-dd, so the string order matches the date order.
            string nfilterSql = string.Empty;
            string iFilter = conditions["ifilter"].ToObject<string>().Trim();
            if (iFilter == "1")
            {
                // With ifilter "1", a row passes only if its last purchase or last distribution
                // date is on or after @as_iedate.
                nfilterSql = @"  @as_ifilter = '1'
                                  AND ((CONVERT(CHAR(10),a.last_pmdate,121) >= @as_iedate AND a.last_pmdate IS NOT NULL) OR ( CONVERT(CHAR(10),a.last_dmdate,121) >= @as_iedate AND a.last_dmdate IS NOT NULL))";
            }
            else if (conditions.ContainsKey("Day") && !string.IsNullOrEmpty(conditions["Day"].ToObject<string>().Trim()))
            {
                // With a Day value, the last sale date also counts as activity.
                nfilterSql = @" 1=1 AND ((CONVERT(CHAR(10),a.last_pmdate,121) >= @as_iedate AND a.last_pmdate IS NOT NULL)
                                    OR ( CONVERT(CHAR(10),a.last_dmdate,121) >= @as_iedate AND a.last_dmdate IS NOT NULL)
                                   OR ( CONVERT(CHAR(10),a.last_saledate,121) >= @as_iedate AND a.last_saledate IS NOT NULL))";
            }
            else
            {
                // With neither ifilter "1" nor a Day value, {3} applies no restriction, and
                // GetParams then adds no @as_iedate.
                nfilterSql = " 1=1 ";
            }

            // These flags only record whether each key exists. The blank check below still reads
            // the value, so a present but blank key adds no filter.
            var item_clsno = conditions.ContainsKey("item_clsno");
            var item_no = conditions.ContainsKey("item_no");
            var item_subno = conditions.ContainsKey("item_subno");
            var item_brand = conditions.ContainsKey("item_brand");
            var supcust_no = conditions.ContainsKey("supcust_no");
            var year_no = conditions.ContainsKey("year_no");
            var season_id = conditions.ContainsKey("season_id");
            if (item_clsno && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // These fragments land inside the ON clause of the item join, since no WHERE has
                // been written yet. Most parameters get a trailing % in GetParams, so LIKE matches
                // by prefix.
                sb.Append(@" AND c.item_clsno LIKE @as_item_clsno");

            }
            if (item_no && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.item_no LIKE @as_item_no ");
            }
            if (item_subno && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.item_subno like @as_item_subno ");
            }
            if (item_brand && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.item_brand LIKE @as_item_brand");
            }
            if (supcust_no && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // @supcust_no is passed without a %, so this LIKE matches the whole value unless
                // the caller includes wildcards.
                sb.Append(@" AND c.main_supcust LIKE @supcust_no");
            }
            if (year_no && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND  (c.year_no like @year_no)");
            }
            if (season_id && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is matched exactly, and GetParams likewise adds no %.
                sb.Append(@" AND  (c.season_no = @season_id)");
            }

            // Left joins resolve the six property codes by type_no S1 to S6, so items with no code
            // still appear, with NULL names.
            sb.Append(@" LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=c.pro_code1
                        LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=c.pro_code2
                        LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=c.pro_code3
                        LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=c.pro_code4
                        LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=c.pro_code5
                        LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=c.pro_code6
                        INNER JOIN t_bd_branch_info d ON a.branch_no = d.branch_no");
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // This is appended to the inner branch join's ON clause, so rows from branches
                // outside the area prefix are dropped.
                sb.Append(@" AND d.branch_clsno LIKE @branch_area");
            }
            // Stock is summed per item over branch numbers grouped by their first four characters,
            // then joined on the price row's branch and item. Rows with no stock row show 0
            // through ISNULL.
            sb.Append(@" INNER JOIN t_bd_item_cls t ON c.item_clsno = t.item_clsno
                        INNER JOIN t_bd_item_brand s ON s.item_brand = c.item_brand
                        LEFT JOIN dbo.t_bd_supcust_info n ON c.main_supcust = n.supcust_no
                        LEFT JOIN ( SELECT  item_no ,
                                            LEFT(branch_no, 4) AS branch_no ,
                                            SUM(stock_qty) AS stock_qty
                                    FROM  t_im_branch_stock");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This is the first condition of the stock subquery, so it starts with WHERE,
                // unlike the later branch filters.
                sb.Append(@" WHERE  branch_no LIKE @branch_no");

            }
            // Sales are summed per branch and item for daily summaries between @as_bdate and
            // @as_edate.
            sb.Append(@" GROUP BY item_no ,
                                            LEFT(branch_no, 4)
                                   -- HAVING  SUM(stock_qty) > 0
                                  ) e ON a.branch_no = e.branch_no
                                         AND a.item_no = e.item_no
                        LEFT JOIN ( SELECT  branch_no ,
                                            item_no ,
                                            sale_qty = SUM(pos_qty
                                                           - pos_ret_qty
                                                           + pos_send_qty
                                                           + so_qty) ,
                                            sale_amt = SUM(pos_amt
                                                           - pos_ret_amt
                                                           + so_amt) ,
                                            profit_amt = SUM(( pos_amt
                                                              - pos_ret_amt
                                                              + so_amt )
                                                             - ( pos_qty
                                                              - pos_ret_qty
                                                              + pos_send_qty
                                                              + so_qty )
                                                             * cost_price)
                                    FROM    t_da_jxc_daysum
                                    WHERE   oper_date BETWEEN @as_bdate AND @as_edate");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The template already has a WHERE here, so this adds with AND. The same branch
                // prefix is also kept for {1} on the item join.
                sb.Append(@" AND branch_no LIKE @branch_no");
                branchNoLikeSql = " AND a.branch_no like @branch_no ";
            }
            // ds1 to ds3 join the single daily summary row for the day of the last sale, purchase
            // and distribution dates, which gives the last_* columns. The datetime is converted to
            // style-23 text to match oper_date.
            sb.Append(@" GROUP BY branch_no, item_no
) b ON a.item_no = b.item_no AND a.branch_no = b.branch_no
LEFT JOIN t_da_jxc_daysum ds1 ON CONVERT(CHAR(10), a.last_saledate, 23) = ds1.oper_date AND a.item_no = ds1.item_no AND a.branch_no = ds1.branch_no
LEFT JOIN t_da_jxc_daysum ds2 ON CONVERT(CHAR(10), a.last_pmdate, 23) = ds2.oper_date AND a.item_no = ds2.item_no AND a.branch_no = ds2.branch_no
LEFT JOIN t_da_jxc_daysum ds3 ON CONVERT(CHAR(10), a.last_dmdate, 23) = ds3.oper_date AND a.item_no = ds3.item_no AND a.branch_no = ds3.branch_no
");
            // Keeps rows whose net sales quantity in the range is at most @an_qty, or that had no
            // sales at all. With the default of 0, only items with no net sales or with net
            // returns remain.
            sb.Append(@"WHERE 1 = 1 {0}
AND (b.sale_qty <= @an_qty OR b.sale_qty IS NULL)
");
            var condiactionSerial = new StringBuilder();

            // This is appended after the WHERE, so it ANDs into it. Rows with no stock row are
            // also excluded, because a NULL stock_qty fails the <> test.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sb.Append(@" AND e.stock_qty <> 0");
            }
            //门店数据权限
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, the rows kept are from branches whose
                            // branch_header equals branchNo, plus branchNo itself when its
                            // trade_type is '1'.
                            condiactionSerial.AppendFormat(@" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchNo);
                        }
                        else
                        {
                            condiactionSerial.AppendFormat(@" AND left(a.branch_no,4)={0}", branchNo);
                        }
                    }
                    else
                    {
                        // An empty grant adds an always-false condition, so the report returns no
                        // rows.
                        condiactionSerial.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // An area login at branch "0000" sees only the granted list, minus
                        // branches whose trade_type is '1'.
                        condiactionSerial.AppendFormat(@" AND left(a.branch_no,4) IN({0})", branchNo);
                        condiactionSerial.Append(@" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        condiactionSerial.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // A non-area login at branch "0000" sees branches whose header is "0000"
                        // and whose trade_type is not '1'. branchNo is only checked for being
                        // non-empty here.
                        condiactionSerial.Append(@" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        condiactionSerial.Append(@" AND 1=2");
                    }
                }
            }

            DataRightType rightType;
            string rightCodes;
            // Both checks run before the branch on hasDataAuthority, so CheckDataGrant is called
            // even when price data authorization is off, and its result is then ignored.
            bool hasDataAuthority = UsePriceDataAuthorization();
            bool canCheck = CheckDataGrant(currentOperId, out rightType, out rightCodes);
            if (hasDataAuthority)
            {
                if (canCheck)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // brand_one_level_6bit "1" compares full brand codes. Otherwise a right
                        // code matches the first two or the first one character of the brand, so
                        // code "01" admits brand "0123".
                        string bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (bit == "1")
                        {
                            condiactionSerial.AppendFormat(@" AND (c.item_brand IN({0})) ", rightCodes);
                        }
                        else
                        {
                            condiactionSerial.AppendFormat(@" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", rightCodes);
                        }
                    }
                    else if (rightType == DataRightType.Category)
                    {
                        // Category rights match the first two or the first one character of the
                        // class number, in the same way as brands.
                        condiactionSerial.AppendFormat(@" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightCodes);
                    }
                }
                else
                {
                    // Authorization is on but the operator has no usable grant, so no rows are
                    // returned.
                    condiactionSerial.Append(@" AND 1=2");
                }
            }

            // condiactionSerial is a StringBuilder, and string.Format uses its ToString text for
            // {0}.
            string sqlString = string.Format(sb.ToString(), condiactionSerial, branchNoLikeSql, isMainSupVisible ? @"dbo.fn_get_sup_name(c.main_supcust, 'S')" : "'****'", nfilterSql);
            return sqlString;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();
            // A missing, blank or null beginDate leaves a far-past default, so the sales range has
            // no lower bound.
            DateTime beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var tempBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tempBeginDate != null)
                {
                    beginDate = tempBeginDate.Value;
                }
            }
            list.Add(new SqlParameter("@as_bdate", beginDate));

            // A missing endDate leaves a far-future default, so the range has no upper bound.
            DateTime endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var tempTime = conditions["endDate"].ToObject<DateTime?>();
                if (tempTime != null)
                {
                    DateTime tempEndDate = tempTime.Value;
                    //如果今日
                    if (DateTime.Compare(tempEndDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // An end date of today or later, when the caller passes a time, is
                        // replaced by that exact moment.
                        endDate = time.Value;
                    }
                    else
                    {
                        //查询时间末尾自动补到当日最后时刻
                        endDate = tempEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            list.Add(new SqlParameter("@as_edate", endDate));
            // Both keys are indexed directly, so a missing "ifilter" or "nfilter" throws before
            // the query runs.
            list.Add(new SqlParameter("@as_ifilter", conditions["ifilter"].ToObject<string>().Trim()));
            list.Add(new SqlParameter("@as_nfilter", conditions["nfilter"].ToObject<string>().Trim()));

            if (conditions.ContainsKey("Day") && !string.IsNullOrEmpty(conditions["Day"].ToObject<string>().Trim()))
            {
                // int.Parse throws on a non-numeric Day. With Day 30, @as_iedate is the date 30
                // days ago as yyyy-MM-dd text, and rows with activity on or after that day pass
                // {3}.
                int day = int.Parse(conditions["Day"].ToObject<string>());
                var now = DateTime.Now;
                var value = now.AddDays(-day);
                list.Add(new SqlParameter("@as_iedate", value.ToString("yyyy-MM-dd")));
            }
            else
            {
                var value = conditions["ifilter"].ToObject<string>().Trim();
                if (value == "1")
                {
                    // With ifilter "1" and no Day, @as_iedate is tomorrow's date, so a row passes
                    // {3} only if a purchase or distribution date falls on or after tomorrow.
                    list.Add(new SqlParameter("@as_iedate", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")));
                }
            }

            if (!conditions.ContainsKey("an_qty") || string.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {
                // A missing or blank an_qty falls back to 0, matching only items with no or
                // negative net sales.
                list.Add(new SqlParameter("@an_qty", 0));
            }
            else
            {
                list.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"])));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns these LIKE filters into prefix matches. @branch_no is
                // shared by the stock subquery, the sales subquery and {1}.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return list;
        }
        #endregion
    }

}
