/*
 * Builds the SQL text for a detail report of approved wholesale sales and returns, giving one row
 * per sheet line and barcode along with item, customer, class, season, color and size attributes.
 * GetSqlString overrides a base report method. It holds a fixed SELECT with a {0} placeholder and
 * gathers join predicates and optional filters in a StringBuilder. It then adds branch and
 * data-right restrictions using base-class helpers and puts the finished WHERE clause into the
 * placeholder. Filters refer to named parameters such as @beginDate that are bound elsewhere, so
 * every name appended here must match a parameter the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleItemClsQueryDetailAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptWholesaleItemClsQueryDetailDTO>
    {
        /// <summary>
        /// Each filter key is read as a string, and a key that is missing, or present but blank
        /// after Trim, adds no condition.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // FROM lists its tables with commas and no ON clauses, so every join condition comes
            // from the WHERE text built below. Derived table b maps a detail line to its
            // combination item when a combsplit row with combine_sta '4' exists: quantities are
            // divided by item_qty and valid_price is multiplied by it, so the amount is unchanged
            // (12 at 2.00 with item_qty 6 becomes 2 at 12.00, still 24). RI rows are multiplied by
            // -1, so qty 3 at 10 gives sub_amt -30.
            string sql = @" 
              SELECT a.sheet_no,
		                    a.trans_no,  
		                    (case a.trans_no when 'SS' then '批发订单' when 'SO' then '批发销售单' when 'RI' then '批发退货单' else '其它' end) as trans_name,  
		                    a.branch_no,  
		                    a.supcust_no, 
                dbo.fn_get_sup_name(c.main_supcust,'S') AS main_supcust, 
                            (select isnull(supcust_clsno,'') from t_bd_supcust_info where supcust_flag ='C' and supcust_no = a.supcust_no) as supcust_clsno,
                            ( select f.supcust_clsname from t_bd_supcust_cls f , t_bd_supcust_info g where g.supcust_no = a.supcust_no and g.supcust_flag ='C' and f.supcust_flag ='C' 
                             and g.supcust_clsno =  f.supcust_clsno   ) as supclsno_name,

		                    (case a.approve_flag when 1 then '已审核' else '未审核' end) as approve_flag,  
		                    a.oper_date, 
                            a.work_date, 
		                    b.item_no,  c.item_picture,
		                    c.item_subno,  
		                    c.item_name,  
		                    c.item_clsno,  
		                    (case a.trans_no when 'RI' then -1 else 1 end)* qty.qty as real_qty, 
                            (case a.trans_no when 'RI' then -1* qty.qty else qty.qty end)/isnull(c.purchase_spec,1) as large_qty, 
		                    b.valid_price,  
		                    (case a.trans_no when 'RI' then -1 else 1 end)* qty.qty * b.valid_price as sub_amt,  
		                    (case a.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty,0) as send_qty,  
		                    (case a.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty * b.valid_price,0) as send_amt, 
		                    (case a.trans_no when 'RI' then -1 else 1 end)* isnull( (isnull((b.cost_price), dbo.fn_get_avg_cost(b.item_no,a.branch_no)) *qty.qty) ,0) as cost_amt,  
                            (case a.trans_no when 'RI' then -1 else 1 end)* (qty.qty * b.valid_price - isnull((b.cost_price), dbo.fn_get_avg_cost(b.item_no,a.branch_no)) *qty.qty)  as avg_amt, 
		                    c.unit_no,  
		                    c.item_size,
                            a.memo as master_memo,
                            b.memo as detail_memo,
		                    c.sale_price , 
		                    c.item_subname, 
		                    b.memo,
		                    (select sup_name from t_bd_supcust_info where supcust_no = a.supcust_no and supcust_flag = 'C') as sup_name, 
		                    (select item_clsname from t_bd_item_cls where item_clsno = c.item_clsno) as item_clsname,      
		                    a.pay_way,      
		                    pay_name=(select top 1 pay_name from t_bd_payment_info where pay_way =a.pay_way and ( t_bd_payment_info.pay_flag = '2'  OR t_bd_payment_info.pay_flag = '0' )), 
		                   --c.pro_code1,
		                   -- c.pro_code2,
		                   -- c.pro_code3,
		                    --c.pro_code4,
		                    --c.pro_code5,
		                   -- c.pro_code6 
                (select code_name from t_bd_base_code where type_no = 'S1' 
                and code_id=c.pro_code1) as pro_code1,
                (select code_name from t_bd_base_code where type_no = 'S2'
                 and code_id=c.pro_code2) as pro_code2,  
                (select code_name from t_bd_base_code where type_no = 'S3' 
                and code_id=c.pro_code3) as pro_code3,  
                (select code_name from t_bd_base_code where type_no = 'S4'
                 and code_id=c.pro_code4) as pro_code4,  
                      c.year_no,
						seasonCode.season_name,
						colorCode.color_name,
						sizeCode.size_name,
						itemBarcode.item_barcode,
                (select br.branch_name from t_bd_branch_info br where br.branch_no= a.branch_no ) as branch_name,
                (select  o.oper_name from t_sys_operator o where o.oper_id=a.order_man  ) as order_man, 
                profit_per='0.00%'---毛利率
                --(case when abs((case a.trans_no when 'RI' then -1 else 1 end)* b.sub_amt)=0 then 1.00 else ((case a.trans_no when 'RI' then -1 else 1 end)*(b.sub_amt - isnull(b.cost_price, dbo.fn_get_avg_cost(b.item_no,a.branch_no))))/((case a.trans_no when 'RI' then -1 else 1 end)* b.sub_amt) end ) as avg_rate
		                    FROM  t_wm_sheet_master a,
                                   --t_wm_sheet_detail b ,
(select w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,
                      w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty,
                      w.sale_price,
                      w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,
                      w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,
                      isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t left join t_bd_item_info i on t.comb_item_no = i.item_no
                    		where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail w) b,
t_im_sheet_barcode_qty qty,
                                    t_bd_item_info c  ,
t_bd_item_barcode itemBarcode,
						t_bd_color_code colorCode,
						t_bd_size_code sizeCode,
						t_bd_season_code seasonCode
            {0}";

            // These predicates join the comma-listed tables: master to detail by sheet, detail to
            // barcode quantity by item and sheet, and the barcode to its color, size and item
            // season. They also keep only approved RI and SO sheets.
            StringBuilder where = new StringBuilder();
            where.Append(" AND a.sheet_no = b.sheet_no ");
            where.Append(" AND b.item_no=qty.item_no and b.sheet_no=qty.sheet_no ");
            where.Append(" AND qty.item_no=c.item_no  AND a.approve_flag='1'  ");
            where.Append(" AND a.trans_no in ('RI','SO') ");
            where.Append(" AND qty.item_barcode=itemBarcode.item_barcode ");
            where.Append("\tAND itemBarcode.color_id=colorCode.color_id ");
            where.Append("\tAND itemBarcode.size_id=sizeCode.size_id ");
            where.Append("\tAND seasonCode.season_id=c.season_no ");
            // convert style 120 into char(10) yields 'yyyy-mm-dd', so the comparison is on text by
            // day and includes both ends. @beginDate compares correctly only in that same form.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(@" AND convert(char(10),a.work_date,120) >= @beginDate ");
            }
            // The upper bound uses the same day-text form, so every time on the end date is still
            // included.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(@" AND convert(char(10),a.work_date,120) <= @endDate ");
            }
            // The LIKE filters add no wildcards, so a value without % or _ in the bound parameter
            // behaves as an exact match.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.supcust_no like @supcust_no ");
            }
            // The customer class is resolved through t_bd_supcust_info rows with supcust_flag 'C',
            // and it filters the master's supcust_no.
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.item_no like @item_no");
            }
            // isnull turns a null branch class into an empty string, so such branches can still
            // match a pattern like '%'.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no in(select branch_no from t_bd_branch_info where isnull(branch_clsno, '') like @branch_area )");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.sheet_no like @sheet_no");
            }
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.item_brand like @brand_no");
            }
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.trans_no like @ddlSheetType");
            }
            // The key year_no binds to the parameter named @year_No.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.year_no LIKE @year_No");
            }
            // The key season_id filters the item's season_no column.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.season_no LIKE @season_id");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                where.Append(" \tAND itemBarcode.item_barcode LIKE @item_barcode");
            }
            // grantBranch comes from the base class, and only the branches below use it. It is
            // placed into the statement as literal SQL text, not as a parameter, so it must
            // already be in SQL literal form.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch restriction.
            if (currentOperId != "1001")
            {
                // All branch checks compare the first four characters of a.branch_no.
                if (currentBranchNo != "0000")
                {
                    // An empty grant appends 1=2, which returns no rows instead of leaving
                    // branches unrestricted.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a header branch, the match covers branches whose branch_header
                        // equals the grant, plus the grant branch itself when its trade_type is
                        // '1'. Otherwise only the granted prefix matches.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            where.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            where.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // On an area login at "0000", grantBranch is used as an IN list. Branches with
                    // trade_type '1' are then removed from it.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        where.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        where.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // On a plain "0000" login, only the emptiness of grantBranch is checked. The
                    // filter excludes branches whose header is not '0000' or whose trade_type is
                    // '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        where.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");

                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
            }
            // rType and grantValue are set by CheckDataGrant and read only when it returns true.
            DataRightType rType;
            // grantValue goes inside IN(...) as literal text, so it must already be a SQL value
            // list.
            string grantValue;
            // Data-right filtering applies only when UsePriceDataAuthorization is on. Otherwise
            // items are not restricted by brand or class.
            if (UsePriceDataAuthorization())
            {
                // With authorization on, an operator without a data grant gets 1=2 and sees
                // nothing. A grant of any type other than the two handled adds no filter.
                if (CheckDataGrant(currentOperId, out rType, out grantValue))
                {
                    if (rType == DataRightType.品牌)
                    {
                        // The system value brand_one_level_6bit defaults to "0" when unset.
                        string brandLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // "1" requires an exact brand match. Otherwise a brand matches when its
                        // first two or first one characters are granted: brand 'A105' matches
                        // grant 'A1' or grant 'A'.
                        if (brandLevel == "1")
                        {
                            where.AppendFormat(" AND (c.item_brand IN({0})) ", grantValue);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", grantValue);
                        }
                    }
                    else if (rType == DataRightType.款式分类)
                    {
                        where.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantValue);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }
            // where always holds the join predicates, so the WHERE clause is always produced. The
            // 1=1 lets every fragment begin with AND.
            string temp = where.Length > 0 ? String.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            // Only the template is parsed as a format string, so braces inside the WHERE text are
            // harmless, while a brace added to the SQL template would break Format.
            string finalSql = string.Format(sql, temp);
            // The returned text still contains the @ parameters, which must be bound before it
            // runs.
            return finalSql;
        }

    }
}
