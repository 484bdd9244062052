/*
 * Builds the SQL text for an order-status report that returns one row per barcode line of approved
 * order sheets. Shipped quantities come from linked sheets and drive the amount,
 * remaining-quantity and completion-rate columns. The method then appends optional condition
 * filters, a branch restriction based on the operator's branch rights, and a brand or category
 * restriction from data grants. The finished WHERE clause replaces the {0} placeholder at the end
 * of the table list. Filters refer to named parameters such as @beginDate, but this method adds no
 * parameter values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class WsmOrderStatusAppService : BaseReportAppService<WsmOrderStatusDTO>
    {
        /// <summary>
        /// Returns SQL text only; it reads conditions just to decide which filter fragments to
        /// include, not to take their values.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Shipped quantity is the same subquery repeated: the sum of qty in
            // t_im_sheet_barcode_qty rows with trans_no 'SO', whose sheet is a t_wm_sheet_master
            // row with voucher_no equal to this order's sheet_no in the same branch, matching item
            // and barcode. With 10 ordered (sbq.qty), 4 shipped and valid_price 2.5, order_amt is
            // 10, real_amt is 25, unreal_qty is 6, unreal_amt is 15 and complete_rate is 4/10.
            // complete_rate is 0 when sbq.qty is 0. Only the season table is LEFT JOINed, so items
            // with no season keep their rows. The other tables are comma-joined and rely on the
            // WHERE conditions below. Because the text goes through string.Format, any brace added
            // to it must be doubled.
            string str = @"SELECT item_clsno = ii.item_clsno, ii.item_picture,
                     item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = ii.item_clsno),
		             branch_no = sm.branch_no,
                     branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = sm.branch_no),
                     sheet_no = sm.sheet_no, 
                     order_status = (case order_status when '0' then '未出货' when '1' then '部分出货' when '2' then '已完成' else '已终止' end), 
                    --- valid_date = sm.valid_date, 
                     --  valid_flag = (case when convert(varchar(10),sm.valid_date,121) >= convert(varchar(10),getdate-(),121) then '有效' else '过期' end),
		             supcust_no = sm.supcust_no,
                     supcust_name = (select sup_name from t_bd_supcust_info where supcust_flag='C' and t_bd_supcust_info.supcust_no = sm.supcust_no),
                     item_no = sd.item_no,   
                     item_subno = ii.item_subno,
                     item_name = ii.item_name,   			         
                     order_qty = ( SELECT    ISNULL(SUM(A.qty), 0)
                                      FROM      t_im_sheet_barcode_qty A
                                      WHERE     A.sheet_no IN (
                                                SELECT  sheet_no
                                                FROM    t_wm_sheet_master
                                                WHERE   voucher_no = sm.sheet_no
                                                        AND branch_no = sm.branch_no )
                                                AND A.trans_no = 'SO'
                                                AND A.item_no = sd.item_no
                                                AND A.item_barcode = sbq.item_barcode
                                    ) ,--出货数量
                    send_qty = ISNULL(sd.send_qty, 0) ,  --赠送数量
                    order_amt = ( SELECT    ISNULL(SUM(A.qty), 0)
                                    FROM      t_im_sheet_barcode_qty A
                                    WHERE     A.sheet_no IN (
                                            SELECT  sheet_no
                                            FROM    t_wm_sheet_master
                                            WHERE   voucher_no = sm.sheet_no
                                                    AND branch_no = sm.branch_no )
                                            AND A.trans_no = 'SO'
                                            AND A.item_no = sd.item_no
                                            AND A.item_barcode = sbq.item_barcode
                                ) * sd.valid_price ,   --出货金额
                    real_qty = sbq.qty ,   --订单数量
                    real_amt = sbq.qty * sd.valid_price ,  --订单金额 
                    unreal_qty = sbq.qty
                    - ( SELECT  ISNULL(SUM(A.qty), 0)
                        FROM    t_im_sheet_barcode_qty A
                        WHERE   A.sheet_no IN ( SELECT  sheet_no
                                                FROM    t_wm_sheet_master
                                                WHERE   voucher_no = sm.sheet_no
                                                        AND branch_no = sm.branch_no )
                                AND A.trans_no = 'SO'
                                AND A.item_no = sd.item_no
                                AND A.item_barcode = sbq.item_barcode
                        ) , --未出货数量  
                    unreal_amt = ( sbq.qty
                                    - ( SELECT   ISNULL(SUM(A.qty), 0)
                                        FROM     t_im_sheet_barcode_qty A
                                        WHERE    A.sheet_no IN (
                                                SELECT  sheet_no
                                                FROM    t_wm_sheet_master
                                                WHERE   voucher_no = sm.sheet_no
                                                        AND branch_no = sm.branch_no )
                                                AND A.trans_no = 'SO'
                                                AND A.item_no = sd.item_no
                                                AND A.item_barcode = sbq.item_barcode
                                        ) ) * sd.valid_price , --未出货金额
                    complete_rate = ( CASE sbq.qty
                                        WHEN 0 THEN 0
                                        ELSE ( SELECT   ISNULL(SUM(A.qty), 0)
                                                FROM     t_im_sheet_barcode_qty A
                                                WHERE    A.sheet_no IN (
                                                        SELECT  sheet_no
                                                        FROM    t_wm_sheet_master
                                                        WHERE   voucher_no = sm.sheet_no
                                                                AND branch_no = sm.branch_no )
                                                        AND A.trans_no = 'SO'
                                                        AND A.item_no = sd.item_no
                                                        AND A.item_barcode = sbq.item_barcode
                                                ) / sbq.qty
                                        END ) , --完成率
                     time =  sm.work_date ,
                (select code_name from t_bd_base_code where type_no = 'S1' 
                and code_id=ii.pro_code1) as pro_code1,
                (select code_name from t_bd_base_code where type_no = 'S2'
                 and code_id=ii.pro_code2) as pro_code2,  
                (select code_name from t_bd_base_code where type_no = 'S3' 
                and code_id=ii.pro_code3) as pro_code3,  
                (select code_name from t_bd_base_code where type_no = 'S4'
                 and code_id=ii.pro_code4) as pro_code4,  
                (select code_name from t_bd_base_code where type_no = 'S5'
                 and code_id=ii.pro_code5) as pro_code5,  
                (select code_name from t_bd_base_code where type_no = 'S6' 
                and code_id=ii.pro_code6) as pro_code6 ,
					 sbq.item_barcode,cc.color_name,sc.size_name,sn.season_name,ii.year_no 
               FROM t_bd_item_info ii LEFT JOIN t_bd_season_code sn ON sn.season_id = ii.season_no,   
                    t_wm_sheet_detail sd,   
                    t_wm_sheet_master sm,
					t_im_sheet_barcode_qty sbq,
					t_bd_item_barcode bc,
				    t_bd_color_code cc,
		            t_bd_size_code sc {0}";
            // Every fragment starts with AND because it is appended after "WHERE 1=1".
            var where = new StringBuilder();
            where.Append(@" AND sd.sheet_no = sm.sheet_no AND
                             ii.item_no = sd.item_no AND
                             sm.trans_no = 'SS' AND  
                             sm.approve_flag='1'");
            // Links barcode quantities to the detail line, and barcodes to color and size. A
            // barcode with no matching color or size row drops out of the report.
            string where2 = @" AND sbq.sheet_no=sd.sheet_no AND sbq.item_no=sd.item_no 
					AND bc.item_no=sbq.item_no AND bc.item_barcode=sbq.item_barcode
					AND cc.color_id=bc.color_id AND sc.size_id=bc.size_id ";
            where.Append(where2);
            // Each optional filter is added only when its key is present and its value is neither
            // null nor whitespace-only. A blank value means no filtering on that field.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND sm.work_date >= @beginDate ");
            }
            // The begin and end dates are inclusive bounds on the order's work_date.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND sm.work_date <= @endDate ");
            }
            // LIKE is used without wildcards in the SQL, so partial matching depends only on
            // wildcards inside the bound value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND sm.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND sm.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND ii.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND ii.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND sm.sheet_no LIKE @sheet_no");
            }
            // The key is spelled order_Status, with a capital S, in both the dictionary lookup and
            // the parameter name. It compares against the raw status code, not the text label
            // shown in the select list.
            if (conditions.ContainsKey("order_Status") && !string.IsNullOrEmpty(conditions["order_Status"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND sm.order_status = @order_Status");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND  (sbq.item_barcode like @item_barcode)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND  (ii.year_no like @year_no)");
            }
            // The season_id condition filters the item's season_no column.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                where.Append(" AND  (ii.season_no = @season_id)");
            }
            // Fetched before the operator check, although operator 1001 never uses it.
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction at all. Every other operator falls into one
            // of the branches below, keyed on the login branch.
            if (currentOperId != "1001")
            {
                // For a login branch other than 0000, an empty grant list adds "1=2", which yields
                // no rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees branches whose branch_header equals grantBranch,
                        // plus the trade_type '1' branch that equals it. Other branches match only
                        // the first four characters of branch_no. grantBranch is spliced in
                        // verbatim, so it must already be valid SQL literal text.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            where.Append(" AND left(sm.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            where.Append(" AND left(sm.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // For an area login at 0000, grantBranch is used directly as an IN list, and
                    // trade_type '1' branches are always excluded.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        where.Append(" AND left(sm.branch_no,4) IN(" + grantBranch + ")");
                        where.Append(" AND left(sm.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // For a plain 0000 login, grantBranch is only checked for being non-empty. Its
                    // content is not used. Branches whose header is not 0000, or whose trade_type
                    // is '1', are excluded.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        where.Append(" AND left(sm.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
            }
            // Both are set by CheckDataGrant and read only when price data authorization is on.
            DataRightType drt;
            string dataRightVal;
            // When this is off, no brand or category restriction is added, whatever grants exist.
            bool IsUse_PriceDataAuthorization = UsePriceDataAuthorization();//是否使用'价格数据授权'标志
            // Called even when authorization is off; its result is ignored in that case.
            bool hasDataGrant = this.CheckDataGrant(currentOperId, out drt, out dataRightVal);
            if (IsUse_PriceDataAuthorization)
            {
                // With authorization on but no grant, "1=2" empties the report.
                if (hasDataGrant)
                {
                    // Grant types other than Brand and SalesCategory add no restriction.
                    // dataRightVal is inserted as an IN list, and the {0} placeholder appears
                    // twice, so the same list fills both IN clauses.
                    if (drt == DataRightType.Brand)//按品牌授权
                    {
                        // The default "0" applies when the system setting is absent.
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With "1" the full brand code must be in the list. Otherwise a brand
                        // passes if its first two or first one characters are.
                        if (brand_one_level_6bit == "1")
                        {
                            where.AppendFormat(" AND (ii.item_brand IN({0})) ", dataRightVal);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(ii.item_brand,2) IN({0}) OR  left(ii.item_brand,1) IN({0})) ", dataRightVal);
                        }
                    }
                    else if (drt == DataRightType.SalesCategory)//按销售类别授权
                    {
                        where.AppendFormat(" AND (left(ii.item_clsno,2) IN({0}) OR left(ii.item_clsno,1) IN({0})) ", dataRightVal);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");//没有授权，则无数据
                }
            }
            // "1=1" lets every appended fragment begin with AND.
            string strWhere = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";

            // Places the WHERE clause right after the last table, sc, in the FROM list.
            string sql = string.Format(str, strWhere);
            return sql;
        }

    }
}
