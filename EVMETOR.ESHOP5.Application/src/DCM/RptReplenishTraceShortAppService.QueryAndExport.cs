/*
 * Builds and runs a report of replenishment sheets that still have quantity outstanding, grouped
 * by sending branch, receiving branch, item and barcode, and exports it to Excel with an optional
 * picture column. GetSqlString fills two placeholders in one fixed query: {0} gets the inner
 * WHERE, with the join conditions and optional filters, and {1} gets the outer WHERE, with branch
 * scope and brand or class grants. GetParams must add a parameter for every @name that
 * GetSqlString emits, under the same key tests, so the two change together. QueryBranchById and
 * QueryBranches stack LINQ filters on t_bd_branch_info, then left-join the apply branch into
 * BranchDTO.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptReplenishTraceShortAppService: BaseReportAppService<RptReplenishTraceShortDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region

            // The inner SELECT sums per group: order_qty = SUM(qty2), real_qty = SUM(qty), num1 =
            // received SUM(qty3), with NULL counted as 0. refused_qty is order_qty minus num1 and
            // ce_qty is real_qty minus num1. For example, rows with qty2 6 and 4 and qty3 3 and
            // NULL give num1 3 and refused_qty 7. stock_qty adds barcode stock from branches whose
            // number starts with the trimmed sending branch and is longer than 4 characters, or 0
            // if there are none. Join conditions live only in {0}. Any literal brace added here
            // must be doubled for string.Format.
            string strSQL = @" 
SELECT  d_branch_no ,
        dbranch_name ,
        branch_no ,
        branch_name ,
        item_no ,
        item_subno ,
        item_name ,
        unit_no ,
        item_clsno ,
        item_brand ,
        clsName ,
        item_size ,
        price ,
        sale_price ,
        main_supcust ,
        purchase_spec ,
        item_sup_flag ,
        item_stock ,
        order_qty ,
        real_qty ,
        num1 ,
        refused_qty ,item_picture,
        ce_qty ,
        stock_qty ,    
        pro_code1,  pro_code2,   pro_code3,   pro_code4,    pro_code5,  pro_code6,   
        brandName,item_barcode,year_no,season_name,color_name,size_name 
FROM    ( ( SELECT  a.d_branch_no ,  --配送分店编号 
                    ( SELECT    branch_name
                      FROM      t_bd_branch_info
                      WHERE     t_bd_branch_info.branch_no = a.d_branch_no
                    ) AS dbranch_name ,---发货仓库名称     
                    a.branch_no ,  ---要货分店名称 
                    ( SELECT    branch_name
                      FROM      t_bd_branch_info
                      WHERE     t_bd_branch_info.branch_no = a.branch_no
                    ) AS branch_name ,---收货仓库名称  
                    b.item_no ,   --款号
                    c.item_subno ,--自编码   
                    c.item_name , --款号名称  
                    c.item_clsno ,  --类别 
                    item_picture=max(c.item_picture),
                    dbo.fn_get_brand_name(c.item_brand) AS brandName ,
                    c.item_brand ,
                    c.unit_no ,
                    ( SELECT    item_clsname
                      FROM      t_bd_item_cls
                      WHERE     t_bd_item_cls.item_clsno = c.item_clsno
                    ) AS clsName ,---类别名称
                    c.item_size ,   ---规格 
                    c.price ,  ---进价 
                    c.sale_price ,  --零售价  
                    ( SELECT    sup_name
                      FROM      t_bd_supcust_info
                      WHERE     t_bd_supcust_info.supcust_no = c.main_supcust
                                AND supcust_flag = 'S'
                    ) AS main_supcust ,---主供应商    
                    c.purchase_spec ,----进货规格   
                    ( CASE c.item_sup_flag
                        WHEN 'A' THEN '购销'
                        WHEN 'B' THEN '代销'
                        WHEN 'C' THEN '联营'
                        WHEN 'D' THEN '租赁'
                        WHEN 'E' THEN '自产'
                        WHEN 'F' THEN '扣率代销'
                        ELSE ''
                      END ) AS item_sup_flag ,---经营方式    
                    ( CASE c.item_stock
                        WHEN '1' THEN '是'
                        WHEN '0' THEN '否'
                        ELSE '否'
                      END ) AS item_stock ,---维护库存    
                    SUM(bq.qty2) AS order_qty ,  ---发货数量  
                    SUM(bq.qty) AS real_qty , ---要货数量    
                    SUM(ISNULL(bq.qty3, 0)) AS num1 ,  ---收货数量  
                    SUM(bq.qty2) - SUM(ISNULL(bq.qty3, 0)) AS refused_qty ,--未收货数量
                    ( SUM(bq.qty) - SUM(ISNULL(bq.qty3, 0)) ) AS ce_qty ,---差额数量
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_barcode_stock bs
                                         WHERE  bs.item_no = b.item_no AND bs.item_barcode=bq.item_barcode
                                                AND bs.branch_no LIKE RTRIM(a.d_branch_no)
                                                + '%'
                                                AND LEN(bs.branch_no) > 4
                                       ), 0),   ---配送库存 
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=c.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=c.pro_code2) as pro_code2,
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=c.pro_code3) as pro_code3,
                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=c.pro_code4) as pro_code4,
                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=c.pro_code5) as pro_code5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=c.pro_code6) as pro_code6,
                bq.item_barcode,MIN(c.year_no) year_no,MIN(sn.season_name) season_name,
	            MIN(cc.color_name) color_name,MIN(sc.size_name) size_name                     
            FROM    t_pm_sheet_detail b ,
                    t_pm_sheet_master a ,
                    t_bd_item_info c
                    LEFT JOIN t_bd_season_code sn ON sn.season_id = c.season_no ,
                    t_im_sheet_barcode_qty bq,t_bd_item_barcode bc,t_bd_size_code sc,
		            t_bd_color_code cc                            
            {0}    
            GROUP BY a.d_branch_no ,
                    a.branch_no ,
                    b.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_brandname ,
                    c.item_brand ,
                    c.item_size ,
                    c.unit_no ,
                    c.price ,
                    c.sale_price ,
                    c.main_supcust ,
                    c.purchase_spec ,
                    c.item_sup_flag ,
                    c.item_stock,
                    c.pro_code1,   --属性1
                    c.pro_code2,   --属性2
                    c.pro_code3,   --属性3
                    c.pro_code4,   --属性4
                    c.pro_code5,   --属性5
                    c.pro_code6,
                    bq.item_barcode                
          ) ) aa
{1}";
            #endregion;

            // Inner conditions go before GROUP BY, so they filter raw rows and can use the a, b,
            // c, bq, bc, sc and cc aliases. Outer conditions apply to the aggregated result and
            // can only use columns of aa.
            StringBuilder whereConditionInner = new StringBuilder();
            StringBuilder whereConditionOuter = new StringBuilder();

            // These join predicates are always appended, and they turn the comma-separated FROM
            // list into inner joins. They also mean whereConditionInner is never empty.
            whereConditionInner.Append(" AND b.sheet_no = a.sheet_no");
            whereConditionInner.Append(" AND b.item_no = c.item_no");
            // The report keeps only approved sheets whose trans_no is 'DY' and whose order_status
            // is neither '5' nor '3'. ISNULL maps a NULL status to '', so sheets with no status
            // stay in.
            whereConditionInner.Append(" AND a.trans_no = 'DY'");
            whereConditionInner.Append(" AND ISNULL(a.order_status, '') <> '5'");
            whereConditionInner.Append(" AND a.approve_flag = '1'");
            // A detail line stays only while real_qty exceeds come_num. Once come_num reaches
            // real_qty, the line drops out of the report.
            whereConditionInner.Append(" AND b.real_qty>b.come_num");
            whereConditionInner.Append(" AND ISNULL(a.order_status, '') <> '3'");
            // bq is tied to the detail line by sheet and item, and bc to bq by barcode and item.
            whereConditionInner.Append(" AND bq.sheet_no=b.sheet_no AND bq.item_no=b.item_no ");
            whereConditionInner.Append(" AND bc.item_barcode=bq.item_barcode AND bc.item_no=bq.item_no ");
            // Size and color names come through the item barcode row. Because these are inner
            // joins, a barcode with no matching size or color row is left out.
            whereConditionInner.Append(" AND sc.size_id=bc.size_id AND cc.color_id=bc.color_id ");
           
            // Each optional filter needs the key to be present and its trimmed value to be
            // non-empty. GetParams uses the same test, so a placeholder and its parameter always
            // appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Compared on work_date. GetParams supplies @beginDate from the same condition.
                whereConditionInner.Append(" AND a.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // GetParams may replace this bound with the snapshot time or with the end of the
                // given day.
                whereConditionInner.Append(" AND a.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // branch_no_from filters the sending branch (d_branch_no). GetParams adds '%', so
                // "01" matches "0101".
                whereConditionInner.Append(" AND a.d_branch_no LIKE @branch_no_from");
            }

            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                // branch_no_to filters the receiving branch (a.branch_no), also as a prefix match.
                whereConditionInner.Append(" AND a.branch_no LIKE @branch_no_to");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no, item_clsno, item_brand and item_barcode are all prefix matches, because
                // GetParams appends '%'.
                whereConditionInner.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereConditionInner.Append(" AND c.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereConditionInner.Append(" AND c.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Filters on the barcode-quantity row, so only matching barcodes are summed.
                whereConditionInner.Append(" AND bq.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // year_no is a prefix match as well.
                whereConditionInner.Append(" AND  (c.year_no like @year_no)");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is an exact match; GetParams adds no wildcard for it.
                whereConditionInner.Append(" AND  (c.season_no = @season_id)");
            }

            // Used only in the area-login branch below. The returned text is spliced into IN(...)
            // as it is, so it must already be a valid SQL value list.
            string dataRightBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled because branchNoSql is interpolated into SQL string
            // literals below. For example, ab'c becomes ab''c.
            string branchNoSql = (currentBranchNo ?? string.Empty).Replace("'", "''");
            //let administrator login see all data, ignore the data right

            if (currentOperId != "1001")
            {
                // left(aa.branch_no,4) maps a longer sub-branch number onto its four-character
                // parent. All scope checks below compare that prefix.
                if (isAreaLogin)//area login.
                {
                    // Area login sees rows whose receiving-branch prefix is in the granted list.
                    whereConditionOuter.Append($" AND left(aa.branch_no,4) IN({dataRightBranches})");
                }
                else
                {
                    if (currentBranchNo == "0000")//main store login,can see the data of all the main store and the header store.
                    {
                        // Removes rows whose receiving-branch prefix is a branch with a
                        // branch_header other than '0000'.
                        whereConditionOuter.Append(@"  and (left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000'))  ");
                    }
                    else if (IsBranchHeader(currentBranchNo))//header store/mall login,can see the data of the mall and all its child stores.
                    {
                        // Keeps branches headed by the login branch, plus the login branch itself
                        // when its trade_type is '1'.
                        whereConditionOuter.Append($" and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='{branchNoSql}' or ( trade_type='1' and branch_no='{branchNoSql}')) ");
                    }
                    else//child store login.
                    {
                        // Any other login sees only rows whose receiving-branch prefix equals its
                        // own branch number.
                        whereConditionOuter.Append($" and left(aa.branch_no,4) = '{branchNoSql}' ");
                    }
                }
            }

            #region Brand/Catagory date grant

            // Both values are filled by CheckDataGrant's out parameters and are read only when a
            // grant exists.
            DataRightType dataRightType;
            string dataRight;

            // Both checks run every time, but the grant result only matters when price data
            // authorization is on.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool isGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRight);
            // With authorization off, no brand or class restriction is added at all.
            if (usePriceDataAuthorization)
            {
                if (isGrant)
                {
                    //品牌权限
                    if (dataRightType == DataRightType.Brand)
                    {
                        //品牌权限三级管理 查询条件取表里面的品牌编号 item_brand
                        string brandOneLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When the setting is "1", brands are matched exactly on c.item_brand
                        // inside the inner query. The setting defaults to "0" if unset.
                        if (brandOneLevel6bit == "1")
                        {
                            // dataRight is spliced into IN({0}), so it must be comma-separated SQL
                            // literals.
                            whereConditionInner.AppendFormat(" AND (c.item_brand IN({0})) ", dataRight);
                        }
                        else
                        {
                            // Otherwise, the brand's first two or first character is compared with
                            // the grant list. Brand "0312" passes if the list holds '03' or '0'.
                            whereConditionOuter.AppendFormat(" AND (left(aa.item_brand,2) IN({0}) OR  left(aa.item_brand,1) IN({0})) ", dataRight);
                        }

                    }
                    else if (dataRightType == DataRightType.Class)//类别权限
                    {
                        // Class grants use the same one- or two-character prefix test on
                        // item_clsno.
                        whereConditionOuter.AppendFormat(" AND (left(aa.item_clsno,2) IN({0}) OR left(aa.item_clsno,1) IN({0})) ", dataRight);
                    }
                }
                else
                {
                    // Authorization is on but no grant was found, so the always-false test returns
                    // no rows.
                    whereConditionOuter.Append(" AND 1=2");
                }
            }
            #endregion

            // whereInner is never empty, because of the fixed join predicates.
            var whereInner = whereConditionInner.Length > 0 ? $" WHERE 1=1 {whereConditionInner.ToString()}" : "";
            // whereOuter can be empty, for example for operator "1001" with authorization off. In
            // that case {1} becomes an empty string.
            var whereOuter = whereConditionOuter.Length > 0 ? $" WHERE 1=1 {whereConditionOuter.ToString()}" : "";

            // Placeholder 0 sits before GROUP BY and placeholder 1 after the aa alias.
            var sql = string.Format(strSQL, whereInner, whereOuter);

            return sql;
        }

        /// <summary>
        /// Builds the parameters that match the placeholders GetSqlString emits for the same
        /// conditions. time is the snapshot moment used to cap the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value does not convert to a date, the early fallback below stays in
                // place.
                DateTime? argBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 00, 00, 00);
                if (argBeginDate.HasValue)
                {
                    beginDate = argBeginDate.Value;
                }
                listParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If the value does not convert, the far-future fallback stays as the upper bound.
                DateTime? argEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime ednDate = new DateTime(9999, 1, 1, 00, 00, 00);
                if (argEndDate.HasValue)
                {
                    // If the end date is today or later and a snapshot time is given, that time
                    // becomes the bound, so rows entered after the snapshot stay out.
                    if (DateTime.Compare(argEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        ednDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the bound moves to 23:59:59 on the given day, so a midnight
                        // value covers the whole day.
                        ednDate = argEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                listParams.Add(new SqlParameter("@endDate", ednDate));
            }
            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // The value is trimmed and '%' is appended for the prefix LIKE in GetSqlString.
                listParams.Add(new SqlParameter("@branch_no_from", conditions["branch_no_from"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@year_no",  conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No '%' here, because the SQL compares season_no with '='.
                listParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return listParams;
        }

        #region
        /// <summary>
        /// 获取门店
        /// </summary>
        /// <param name="id">门店编号</param>
        /// <param name="loginTradeType">登录门店类型</param>
        /// <param name="tradeType">门店类型：0框盟店，1直营店，2商场店，3送货店，4办事处,5仓库，4加盟店,6电商</param>
        /// <param name="filterTradeType">过滤门店类型</param>
        /// <param name="clsNo">门店类别(书店,服装)</param>
        /// <param name="branchNo">门店号码</param> 
        /// <param name="isArea">区域账户登录</param>
        /// <param name="areaNo">区域代码</param>
        /// <param name="currentOperId">操作员代码</param>
        /// <param name="chainStoreType">0包括主连锁1不包括主连锁</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // A blank id returns null, not an empty list, so callers must handle null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            IQueryable<t_bd_branch_info> result = Repository.t_bd_branch_info;
            // Matches open branches (IsClose not "1") whose number contains id anywhere, not only
            // at the start.
            result = result.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));

            //区域过滤
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Area filter: here branch_clsno must equal areaNo exactly, while QueryBranches
                // uses a prefix.
                result = result.Where(b => b.branch_clsno == areaNo.Trim());

                // The trade_type "1" branch numbers are loaded into memory first. Contains on that
                // list then becomes an IN list in the generated SQL.
                var chainStoreBranches = Repository.t_bd_branch_info
                    .Where(e => e.trade_type=="1")
                    .Select(e => e.branch_no).ToList();
                // For "1", the result keeps branches headed by '0000' that are neither trade_type
                // "1" nor under a trade_type "1" prefix. For "0", it keeps '0000'-headed branches
                // or those under such a prefix. Any other value adds no filter.
                switch (chainStoreType)
                {
                    case "1":
                        result = result.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        result = result.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                //是否主商场门店查询
                if (branchNo.Trim() != "0000")
                {
                    //门店类型：1直营店
                    if (loginTradeType == "1")
                    {
                        // A trade_type "1" login sees its own prefix, the branches it heads, and
                        // every trade_type "0" or "2" branch.
                        result = result.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim() || b.branch_header == branchNo.Trim() || b.trade_type == "0" || b.trade_type == "2");
                    }
                    else
                    {
                        // Any other non-'0000' login sees only branches with its own
                        // four-character prefix.
                        result = result.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
                else
                {
                    // Operator "1001" on a '0000' login gets no scope filter. Other operators get
                    // the chain-store filter.
                    if (currentOperId != "1001")
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info
                            .Where(e => e.trade_type == "1")
                            .Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                result = result.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                result = result.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(tradeType))
            {
                // Pipe-separated list of allowed types: "1|5" becomes ["1","5"].
                List<string> arr = tradeType.Split('|').ToList<string>();
                result = result.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeType))
            {
                // Pipe-separated list of excluded types, applied after the allowed list.
                List<string> arr = filterTradeType.Split('|').ToList<string>();
                result = result.Where(s => !arr.Contains(s.trade_type));
            }

            // Contains matches any string containing the character 5.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {

                // Joins each row to the branch rows with the same branch_no and keeps pairs whose
                // joined trade_type is neither "8" nor "6". The result is ordered by branch
                // number.
                result = result.Join(Repository.t_bd_branch_info, b => b.branch_no, b1 => b1.branch_no,
                    (b, b1) => new { b, b1 }).Where(p => p.b1.trade_type != "8" && p.b1.trade_type != "6").OrderBy(t => t.b.branch_no).Select(s => s.b);
            }

            // GroupJoin plus SelectMany with DefaultIfEmpty forms a left outer join on
            // apply_branch_no. Branches with no matching apply branch still appear, with empty
            // apply fields.
            var list = result
                .GroupJoin(Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null),
                    p => p.apply_branch_no, b => b.branch_no, (p, left1) => new { p, left1 }).SelectMany(
                    t => t.left1.DefaultIfEmpty(),
                    (t, l1) => new BranchDTO()
                    {
                        id = t.p.branch_no ,
                        name = t.p.branch_name,
                        man = t.p.branch_man,
                        tel = t.p.branch_tel,
                        apply_branch_no = l1.branch_no,
                        apply_branch_name = l1.branch_name
                    });
            // The query runs here; everything above only composes it.
            return list.ToList();
        }
        #endregion

        #region
        /// <summary>
        /// 获取门店
        /// </summary>
        /// <param name="loginBranchNo">登录门店号码</param>
        /// <param name="loginTradeType">登录门店类型</param>
        /// <param name="isArea">区域账户登录</param>
        /// <param name="areaNo">区域代码</param>
        /// <param name="clsNo">门店类别</param>
        /// <param name="contrainTradeTypes">包含门店类型</param>
        /// <param name="filterTradeTypes">过滤门店类型</param>
        /// <param name="query">门店编号或名称</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="total">总数</param>
        /// <param name="currentOperId">操作员代码</param>
        /// <param name="chainStoreType">0包括主连锁1不包括主连锁</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            // The out parameter must be assigned on every path. This value is replaced by the real
            // count before returning.
            total = 1;
            IQueryable<t_bd_branch_info> result = Repository.t_bd_branch_info;
            result = result.Where(b => b.IsClose != "1");
            // The search text matches anywhere in the branch number or the name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                result = result.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Branch class is a prefix match.
                result = result.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            //区域过滤
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Area filter by prefix: areaNo "01" matches branch_clsno "0102". A branch_clsno
                // shorter than areaNo cannot match.
                result = result.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                var chainStoreBranches = Repository.t_bd_branch_info
                    .Where(e => e.trade_type == "1")
                    .Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "1":
                        result = result.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        result = result.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {//门店过滤
                // Same login-scope rules as QueryBranchById.
                if (loginBranchNo.Trim() != "0000")
                {//门店类型：1直营店
                    if (loginTradeType == "1")
                    {
                        result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                            || e.branch_header == loginBranchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // Operator "1001" on a '0000' login skips the chain-store filter.
                    if (currentOperId != "1001")
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info
                        .Where(e => e.trade_type == "1")
                        .Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                result = result.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                result = result.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }
                }
            }

            // Keeps only the pipe-separated trade types that are listed.
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                List<string> arr1 = contrainTradeTypes.Split('|').ToList<string>();
                result = result.Where(s => arr1.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                List<string> arrf = filterTradeTypes.Split('|').ToList<string>();
                // Joins on trimmed branch numbers to branch rows whose trade_type is outside the
                // excluded list. Only results that pair with such a row remain.
                result = result.Join(Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") &&
                        (t.branch_no.Trim()).Length == 4) || true) && !arrf.Contains(t.trade_type)),
                        q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            // Left outer join to the apply branch, as in QueryBranchById.
            var list = result
              .GroupJoin(Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null),
                  p => p.apply_branch_no, b => b.branch_no, (p, left1) => new { p, left1 }).SelectMany(
                  t => t.left1.DefaultIfEmpty(),
                  (t, l1) => new BranchDTO()
                  {
                      id = t.p.branch_no,
                      name = t.p.branch_name,
                      man = t.p.branch_man,
                      tel = t.p.branch_tel,
                      apply_branch_no = l1.branch_no,
                      apply_branch_name = l1.branch_name
                  });

            // Counted before paging, so total is the full number of matches, not the size of the
            // page.
            total = list.Count();

            // Paging happens only when both values are given. pageIndex is 1-based: page 3 of size
            // 20 skips 40 and takes 20. Entity Framework needs the OrderBy before Skip, and
            // without paging no order is applied.
            if (pageIndex != null && pageSize != null)
            {
                list = list.OrderBy(i => i.id).Skip((int)(pageSize * (pageIndex - 1))).Take((int)pageSize);
            }

            return list.ToList();
        }
        #endregion

        #region
        /// <summary>
        /// Any rpt_a403_export_img value other than "1", including unset, uses the base export.
        /// Otherwise this method builds the workbook itself with pictures. Failures are reported
        /// through error and a false return, not thrown.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptReplenishTraceShortDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            string export = _sysSetSrv.GetSystemValByVarId("rpt_a403_export_img", null);
            if (export != "1")
            {
                return base.Export(sort, asc, sum, columns, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref filePath, ref error);
            }
            else
            {
                try
                {
                    // The snapshot time carried in sum is passed to Query, so the end-date cap in
                    // GetParams can use it.
                    DateTime? time = null;

                    if (sum != null)
                    {
                        time = sum.time;
                    }

                    var list = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                    // An empty result produces an error message and no file.
                    if (list.Count == 0)
                    {
                        error = "没有数据导出！";
                        return false;
                    }

                    // Data rows are prepared before the sum row is added. The sum row is prepared
                    // separately and then appended last.
                    HandleExportDatas(list);

                    if (sum != null && sum.row != null)
                    {
                        HandleExportSumDatas(sum.row);
                        list.Add(sum.row);
                    }

                    var columnFormatterDic = CreateExcelColumnFormatterDic();
                    Dictionary<string, string> columnStyleDic = CreateExcelColumnStyleDic();

                    // Columns are sorted by orderIndex. A picture column is appended if it is
                    // missing, so it ends up last.
                    var columnList = columns.OrderBy(e => e.orderIndex).ToList();
                    if (!columns.Exists(c => c.field == "item_picture"))
                    {
                        columnList.Add(new ExcelColumn{ field = "item_picture", title ="图片" });
                    }

                    // ExcelColumn is a reference type, so this renumbering to 0..n-1 also changes
                    // the objects in the caller's columns list.
                    for (int i = 0; i < columnList.Count; i++)
                    {
                        columnList[i].orderIndex = i;
                    }

                    // This loop also touches the appended sum row if its item_picture is
                    // non-empty.
                    foreach(var row in list)
                    {
                        if (!string.IsNullOrEmpty(row.item_picture))
                        {
                            // MapPath turns each stored picture path into a physical file path. It
                            // depends on HttpContext.Current, so this only works inside a web
                            // request.
                            row.item_picture = System.Web.HttpContext.Current.Server.MapPath(row.item_picture);
                        }
                    }

                    // createExcel writes the workbook, and its path is handed back through the ref
                    // filePath.
                    filePath = createExcel(list, columnList, columnFormatterDic, columnStyleDic, conditions);
                    return true;

                }
                catch (Exception ex)
                {
                    // Any failure above, including MapPath or createExcel, ends here with the
                    // message in error.
                    error = ex.Message;
                    return false;
                }
            }
        }
        #endregion
    }
}
