/*
 * Builds the SQL text for a customer sales detail report, totalling approved sales (SO) and return
 * (RI) sheets per customer, item, barcode, price and tax into quantities, amounts, cost and gross
 * margin. GetSqlString fills the {0} slot of a fixed template with one string that holds the WHERE
 * conditions, the GROUP BY list and the close of the derived table a, so the outer select can work
 * out profit_per over the grouped rows. The user's filters come first, then branch limits from the
 * operator's granted branches, then brand or category limits when price data authorization is on.
 * HandleExportSumDatas reformats the margin of the row passed as sum.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryDetailAppService : BaseReportAppService<RptCustSaleQueryDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // profit_per is avg_amt / sml_amt rounded to 2 places as text, or '0' when sml_amt is
            // 0 to avoid dividing by zero. For example, avg_amt 250 and sml_amt 1000 give '0.25'.
            // tax_amt is sml_amt minus sub_amt_tax: qty 1 at price 113 with tax 0.13 gives 100
            // without tax and 13 tax. Cost uses cost_price, falling back to fn_get_avg_cost when
            // it is null. The cost quantity is (qty + send_qty) / tr1.item_qty, with 1 when the
            // item is not a combination component; qty 10, send 2 and item_qty 4 cost 3 units.
            string sql = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
              SELECT t_wm_sheet_master.supcust_no,  
                         t_bd_supcust_info.sup_name, 
                            (select isnull(supcust_clsno,'') from t_bd_supcust_info where supcust_flag ='C' and supcust_no = t_wm_sheet_master.supcust_no) as supcust_clsno,
                            ( select f.supcust_clsname from dbo.t_bd_supcust_cls f , t_bd_supcust_info g 
                            where g.supcust_no = t_wm_sheet_master.supcust_no and g.supcust_flag ='C' and f.supcust_flag ='C' and
                             g.supcust_clsno =  f.supcust_clsno   ) as supclsno_name,
                         t_bd_item_info.item_no,item_picture=max(t_bd_item_info.item_picture),
						 t_wm_sheet_detail.valid_price,
                         t_wm_sheet_detail.tax,
                         t_bd_item_info.item_name,   
                         t_bd_item_info.item_subno, 
                         t_bd_item_barcode.item_barcode, --子码
                         t_bd_item_barcode.color_id, --花色
                         t_bd_item_barcode.size_id, --尺码
                         (select color_name from t_bd_color_code c where c.color_id=t_bd_item_barcode.color_id )as color_name, 
                         (select size_name from t_bd_size_code s where s.size_id=t_bd_item_barcode.size_id )as size_name, 
                         t_bd_item_info.year_no,  --年份
                         t_bd_season_code.season_name, --季节
                         sum(case t_wm_sheet_master.trans_no when 'SO' then t_im_sheet_barcode_qty.qty else 0 end) as real_qty,  --销售数量
                         (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_im_sheet_barcode_qty.qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)-
                         sum(case t_wm_sheet_master.trans_no when 'RI' then (t_im_sheet_barcode_qty.qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)) as sml_qty, --小计数量
                         sum(case t_wm_sheet_master.trans_no when 'RI' then t_im_sheet_barcode_qty.qty else 0 end)*-1 as return_qty, ---退货数量  
                         sum(case t_wm_sheet_master.trans_no when 'SO' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price  else 0 
                        end ) as sub_amt,  --销售金额
                    (sum(case t_wm_sheet_master.trans_no when 'SO' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price  else 0 
                end ) -sum(case t_wm_sheet_master.trans_no when 'RI' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price  else 0 
                end )) as  sml_amt,--小计金额
                         sum(case t_wm_sheet_master.trans_no when 'RI' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price  else 0 
                end )*-1 as return_amt  ,--退货金额


               sum((case t_wm_sheet_master.trans_no when 'SO' then 1 else -1 end)* isnull(t_wm_sheet_detail.send_qty,0)) as send_qty,  
		       sum((case t_wm_sheet_master.trans_no when 'SO' then 1 else -1 end)* isnull(t_wm_sheet_detail.send_qty,0) * t_wm_sheet_detail.valid_price) as send_amt,  
               sum(case when t_wm_sheet_master.trans_no ='SO' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price / (1 + 
                t_wm_sheet_detail.tax)
		                  when t_wm_sheet_master.trans_no ='RI' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price / (1 + 
                t_wm_sheet_detail.tax) * -1
		                  when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='SO' then 
                t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax)
		                  when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='RI' then 
                t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
		                  else 0 end) as sub_amt_tax,  --不含销售价金额
                sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_im_sheet_barcode_qty.qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) 
                        when 'RI' then -(isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_im_sheet_barcode_qty.qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                 sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price - 
                        isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_im_sheet_barcode_qty.qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                ((sum(case t_wm_sheet_master.trans_no when 'SO' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price  else 0 
                end ) -sum(case t_wm_sheet_master.trans_no when 'RI' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price  else 0 
                end ))-
                sum(case when t_wm_sheet_master.trans_no ='SO' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price / (1 + 
                t_wm_sheet_detail.tax)
		                  when t_wm_sheet_master.trans_no ='RI' then t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price / (1 + 
                t_wm_sheet_detail.tax) * -1
		                  when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='SO' then 
                t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax)
		                  when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='RI' then 
                t_im_sheet_barcode_qty.qty * t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
		                  else 0 end)) as tax_amt,--税额 
                --profit_per='0.00%',---毛利率
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=t_bd_item_info.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=t_bd_item_info.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=t_bd_item_info.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=t_bd_item_info.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=t_bd_item_info.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=t_bd_item_info.pro_code6) as pro_code6,
                --t_wm_sheet_detail.item_barcode,--批次号去掉
                convert(varchar(10),t_wm_sheet_detail.produce_date,121) as produce_date,
                convert(varchar(10),t_wm_sheet_detail.valid_date,121) as valid_date
                    FROM t_bd_item_info 
                    left join t_bd_season_code on t_bd_item_info.season_no = t_bd_season_code.season_id 
                    left join t_bd_supcust_info on 1=1                       
                    inner join t_wm_sheet_master on t_wm_sheet_master.supcust_no = t_bd_supcust_info.supcust_no 
                    inner join t_wm_sheet_detail on t_wm_sheet_master.sheet_no = t_wm_sheet_detail.sheet_no and  t_bd_item_info.item_no = t_wm_sheet_detail.item_no 
                    inner join t_im_sheet_barcode_qty on t_wm_sheet_detail.sheet_no = t_im_sheet_barcode_qty.sheet_no and t_im_sheet_barcode_qty.item_no= t_wm_sheet_detail.item_no
                    inner join t_bd_item_barcode on t_im_sheet_barcode_qty.item_barcode = t_bd_item_barcode.item_barcode 
                    outer apply (  select top 1 tc.item_qty 
                                from t_bd_item_info ti 
                                join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                where ti.combine_sta='4' and tc.item_no=t_wm_sheet_detail.item_no
                                ) as tr1 
            {0}";

            // Every condition is collected as an ' AND ...' fragment. The GROUP BY and the closing
            // parenthesis are appended only after all conditions, because everything in this
            // builder ends up after WHERE 1=1.
            StringBuilder sbWhere = new StringBuilder();
            // Limits rows to sales and returns. The column expressions depend on this, since
            // send_qty and send_amt treat every trans_no other than SO as a return (-1).
            sbWhere.Append(@" AND ( t_wm_sheet_master.trans_no = 'SO' or t_wm_sheet_master.trans_no = 'RI' )");
            // Only approved sheets (approve_flag '1') are counted.
            sbWhere.Append(" AND t_wm_sheet_master.approve_flag='1' ");
            // The join on 1=1 plus the match on supcust_no makes t_bd_supcust_info act as an inner
            // join to the sheet's customer. This flag then keeps only rows flagged 'C', the same
            // flag the customer class subqueries use.
            sbWhere.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            // Each optional filter is added only when its key exists and its value is non-blank
            // after trimming, so a value of only spaces adds nothing. The two dates bound
            // work_date inclusively at both ends.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            // Branch, customer, customer class, item, area, item class, barcode and year filters
            // use LIKE, so the bound values may carry wildcards. Color, size and season use plain
            // equality.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // Customer class is matched through the customer master rather than the sheet,
                // keeping sheets of customers flagged 'C' whose class matches.
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_detail.item_no like @item_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Area is tested on the first four characters of the sheet's branch_no against
                // branches whose class matches; for example a sheet branch '000101' is tested as
                // '0001'.
                sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The item class filter reads the item master, not the sheet detail.
                sbWhere.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // The barcode filter reads the per-barcode quantity table, the same rows the
                // quantities are summed from.
                sbWhere.Append(" AND  (t_im_sheet_barcode_qty.item_barcode like @item_barcode)");
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  (t_bd_item_barcode.color_id = @color_id)");
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  (t_bd_item_barcode.size_id = @size_id)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  (t_bd_item_info.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }
            // grantSql is later spliced straight into the SQL, both after = and inside IN(...), so
            // it has to be ready-made SQL text. An empty result is treated as no access and
            // produces AND 1=2, which returns no rows.
            string grantSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // When currentOperId is "1001", none of the branch clauses below are added, so sheets
            // from all branches are included.
            if (currentOperId != "1001")
            {

                // A login branch other than "0000" is limited to grantSql. Which clause is used
                // depends on IsBranchHeader.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantSql))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a branch header, this keeps sheets whose four-character branch
                            // prefix is a branch headed by grantSql. It also keeps grantSql itself
                            // when that branch has trade_type '1'.
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                        }
                        else
                        {
                            // Otherwise only sheets whose branch prefix equals grantSql pass.
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantSql);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantSql))
                    {
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantSql + ")");
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantSql))
                    {
                        // A plain "0000" login uses grantSql only as an on/off test; its content
                        // is not spliced in. This clause drops any branch whose header is not
                        // '0000' or whose trade_type is '1'. What remains are branches headed by
                        // '0000' with another trade_type, plus prefixes not found in
                        // t_bd_branch_info.
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            #region 品牌、类别授权
            DataRightType type;
            string dataRights;
            //授权查看成本价（销售价）
            bool IsUsePriceDataAuthorization = this.UsePriceDataAuthorization();
            // CheckDataGrant reports whether the operator has data rights and, through out
            // parameters, their kind and a list. That list is inserted into IN(...) unchanged, so
            // it must already be SQL list text.
            bool hasDR = this.CheckDataGrant(currentOperId, out type, out dataRights);
            string brand_one_level_6bit;
            if (IsUsePriceDataAuthorization)
            {
                if (hasDR)
                {
                    // Only BRAND and ITEMCATEGORY add clauses; any other DataRightType leaves the
                    // query unrestricted here.
                    if (type == DataRightType.BRAND)
                    {
                        // The setting defaults to "0" when missing, which selects the prefix match
                        // below.
                        brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");//系统设置品牌是否6位一级
                        if (brand_one_level_6bit == "1")//系统设置品牌为按6位一级
                        {
                            // When first-level brands are six characters, the whole item_brand
                            // must appear in the list.
                            sbWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRights);
                        }
                        else
                        {
                            // Otherwise a brand passes when its first two or first one characters
                            // are listed. For example, with a list of '01','2', brand '0105'
                            // passes on '01' and brand '230' passes on '2'.
                            sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRights);
                        }

                    }
                    else if (type == DataRightType.ITEMCATEGORY)
                    {
                        // Categories use the same one- or two-character prefix match on
                        // item_clsno.
                        sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRights);
                    }
                }
                else
                {
                    // When price authorization is on but the operator has no data rights, AND 1=2
                    // makes the report empty.
                    sbWhere.Append(" AND 1=2");
                }

            }
            #endregion
            // Any new non-aggregated column in the inner select must be added here. Columns
            // computed by correlated subqueries on grouped columns (color_name, supclsno_name,
            // pro_code1 and the like) need not be. item_picture is wrapped in max() because it is
            // not grouped. The trailing ')a' closes the derived table opened after 'from ('.
            sbWhere.Append(@"
            group by t_wm_sheet_master.supcust_no,
	        t_bd_supcust_info.sup_name,
            t_bd_item_info.item_no,
            t_wm_sheet_detail.valid_price,
            t_wm_sheet_detail.tax,
	        t_bd_item_info.item_name,
	        t_bd_item_info.item_subno, 
	        t_bd_item_barcode.item_barcode, --子码
	        t_bd_item_barcode.color_id, --花色
	        t_bd_item_barcode.size_id, --尺码
	        t_bd_item_info.year_no,  --年份
	        t_bd_season_code.season_name, --季节
            t_bd_item_info.pro_code1,   --属性1
            t_bd_item_info.pro_code2,   --属性2
            t_bd_item_info.pro_code3,   --属性3
            t_bd_item_info.pro_code4,   --属性4
            t_bd_item_info.pro_code5,   --属性5
            t_bd_item_info.pro_code6,
            t_wm_sheet_detail.item_barcode,
            t_wm_sheet_detail.produce_date,
            t_wm_sheet_detail.valid_date  )a
            ");

            // The SO/RI clause is always appended, so sbWhere is never empty and the result always
            // starts with WHERE 1=1. The 1=1 lets each fragment begin with AND.
            string strWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            // string.Format treats braces in the template as placeholders. A literal { or } added
            // to the SQL text would need doubling to survive this call.
            string sqlStr = string.Format(sql, strWhere);

            return sqlStr;
        }

        /// <summary>
        /// Turns the text ratio in profit_per into a percentage string. For example, '0.25' becomes
        /// 25.00%, with the layout following the current culture, since both Parse and ToString use
        /// it. A null value stays null, and a non-numeric string makes decimal.Parse throw.
        /// </summary>
        protected override void HandleExportSumDatas(RptCustSaleQueryDetailDTO sum)
        {
            string profit_per = sum.profit_per == null ? null : decimal.Parse(sum.profit_per).ToString("p");
            sum.profit_per = profit_per;
        }

    }
}
