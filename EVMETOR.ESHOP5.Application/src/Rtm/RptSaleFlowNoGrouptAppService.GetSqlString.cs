/*
 * Builds the T-SQL text for a sales-flow detail report, one row per t_rm_saleflow line joined to
 * item, barcode, payment, branch, member, operator, supplier, brand, category, salesman and code
 * tables. GetSqlString fills a composite-format template with two slots. Slot {0} takes a WHERE
 * clause built from the caller's conditions plus branch and data-right restrictions, and slot {1}
 * takes either the supplier name column or a masked literal. Filter values stay as named
 * parameters such as @beginDate, which whoever runs the text must bind, while branch-grant and
 * brand or category grant values are written straight into the SQL.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售流水明细
    /// </summary>
    public partial class RptSaleFlowNoGrouptAppService : BaseReportAppService<RptSaleFlowDTO>
    {
        /// <summary>
        /// Returns SQL text only; it reads grant and system settings through services but binds no
        /// values.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The supplier name is shown only when the current branch is "0000" or GetIsSupVisible
            // returns "1". For any other result the column is filled with the literal '****'.
            bool visibleSupName = false;
            BranchService branchService = new BranchService();
            if ((currentBranchNo == "0000") || (branchService.GetIsSupVisible(currentBranchNo) == "1"))
            {
                visibleSupName = true;
            }
            // The text is passed through string.Format, so any literal brace added here must be
            // doubled. Quantity and amount columns are negated for sell_way B and D. They are NULL
            // for other codes because those CASEs have no ELSE. source_amt, discount_amt and
            // in_amt negate only for B. Example: source 100, sale 80, qty 2, sell_way B gives
            // source_amt -200, discount_amt -40, sale_qty -2 and discount 0.8. The payment join
            // keeps only the flow_id 1 row, and ret_memo uses TOP (1) so the return-reason
            // subquery stays scalar.
            var sqlFormat = @"
SELECT 
        flow_id = a.flow_id,
        flow_no=a.flow_no ,
        branch_no=a.branch_no ,
        branch_name=d.branch_name ,
        item_no=a.item_no ,b.item_picture,
        unit_no=b.unit_no ,
        spec_name=( CASE ISNULL(a.spec_flag, '')
            WHEN 'pc' THEN '议价'
            WHEN 'pd' THEN '手工折扣'
            WHEN 'pv' THEN '会员价'
            WHEN ''
            THEN ( CASE WHEN LEN(ISNULL(a.plan_no, '')) > 0 THEN '方案促销'
                        ELSE ''
                   END )
            ELSE ''
          END ) ,
        sup_name={1},
        item_brand=brand.item_brand,
        item_brandname=brand.item_brandname,
        source_price=a.source_price ,
        source_amt=ISNULL(( a.source_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END )),0),
        discount_amt=  ISNULL(( (a.source_price-a.sale_price) * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END )),0),
        sale_price = a.sale_price ,
        sale_qty = ( CASE a.sell_way
                        WHEN 'A' THEN a.sale_qnty
                        WHEN 'B' THEN -( a.sale_qnty )
                        WHEN 'C' THEN a.sale_qnty
                        WHEN 'D' THEN -( a.sale_qnty )
                      END ) ,
        sale_amt = ( CASE a.sell_way 
						WHEN 'A' THEN a.sale_money 
						WHEN 'B' THEN -( a.sale_money )
						WHEN 'C' THEN a.sale_money 
						WHEN 'D' THEN -( a.sale_money ) 
					  END ) ,
           sell_way = ( CASE a.sell_way
                    WHEN  '" + ESellWay.A + "' THEN '" + ESellWay.A.GetDescription() + @"'
                    WHEN  '" + ESellWay.B + "' THEN '" + ESellWay.B.GetDescription() + @"'
                    WHEN  '" + ESellWay.C + "' THEN '" + ESellWay.C.GetDescription() + @"'
                    ELSE a.sell_way
                    END ) ,        
        in_price= a.in_price,
        in_amt=a.in_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END ),
        oper_id=a.oper_id ,
        oper_name=o.oper_name,
        sale_man=a.sale_man ,
        sale_name=ISNULL(sale.sale_name, '默认营业员'),
        oper_date=a.oper_date ,
        item_subno=b.item_subno ,
        item_clsname = cls.item_clsname ,
        item_name=b.item_name ,
        item_size=b.item_size ,
        vip_no=c.card_id,
        card_no=c.card_no,
        vip_name=dbo.fn_getName_Tel_Show('0',ISNULL(i.vip_name, '')),
        supcust_no=b.main_supcust,
        item_clsno=b.item_clsno ,       
        memo=a.memo ,
        ret_memo=( CASE a.sell_way
            WHEN 'B' THEN ( SELECT TOP ( 1 )
                                    code_name
                            FROM    t_bd_base_code
                            WHERE   type_no = 'RT'
                                    AND code_id = ISNULL(a.memo, '')
                          )
            ELSE ''
          END ) ,
        discount =( CASE a.source_price WHEN 0 THEN 0 ELSE ( a.sale_price / a.source_price )END ),
        produce_date=a.produce_date,
        valid_date=a.valid_date,
        a.oper_group voucher_no,
        plan_no = a.plan_no ,s7.fabric_name, s8.lining_name,b.newprod_tiem,
        a.item_barcode,cc.color_name,sc.size_name,b.year_no,sn.season_name
FROM    t_rm_saleflow a       
        left JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_bd_item_barcode bc ON bc.item_no=a.item_no and bc.item_barcode=a.item_barcode
        LEFT JOIN t_rm_payflow c ON a.flow_no = c.flow_no AND c.oper_id = a.oper_id AND c.flow_id = 1                                    
        LEFT JOIN t_bd_branch_info d ON a.branch_no = d.branch_no
        LEFT JOIN t_rm_vip_info i ON a.card_id = i.card_id
        LEFT JOIN t_sys_operator o ON a.oper_id = o.oper_id     
        LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no=b.main_supcust AND sup.supcust_flag='S'
        LEFT JOIN t_bd_item_brand brand ON brand.item_brand = b.item_brand
        LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=b.item_clsno 
        LEFT JOIN t_rm_saleman sale ON sale.sale_id=a.sale_man
        LEFT JOIN t_pc_branch_price pc ON pc.branch_no=LEFT(a.branch_no, 4) AND pc.item_no=a.item_no
        LEFT JOIN t_bd_fabric_code s7 ON  s7.fabric_id=b.fabric_no
        LEFT JOIN t_bd_lining_code s8 ON  s8.lining_id=b.lining_no
		LEFT JOIN t_bd_color_code cc ON cc.color_id=bc.color_id
		LEFT JOIN t_bd_size_code sc ON sc.size_id=bc.size_id
		LEFT JOIN t_bd_season_code sn ON sn.season_id=b.season_no
{0}";
            // Each fragment starts with " AND", so fragments can be appended in any order after
            // the "WHERE 1=1" prefix added at the end.
            StringBuilder whereClause = new StringBuilder();

            //构建where语句
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A condition applies only when its key exists and its trimmed value is non-empty,
                // so whitespace-only values are ignored. Both date bounds are inclusive.
                whereClause.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("newprod_tiem_b") && !String.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                // Both bounds on b.newprod_tiem are inclusive, as with the sale dates.
                whereClause.Append(" AND b.newprod_tiem >= @newprod_tiem_b ");
            }
            if (conditions.ContainsKey("newprod_tiem_e") && !String.IsNullOrEmpty(conditions["newprod_tiem_e"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND b.newprod_tiem <= @newprod_tiem_e ");
            }
            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // LIKE matches only by pattern if the bound parameter carries wildcards; without
                // them it behaves as an exact comparison.
                whereClause.Append(" AND b.item_subno LIKE @item_subno ");
            }
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.flow_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND b.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // System setting brand_one_level_6bit defaults to "0". Only "1" switches the brand
                // filter to exact equality; any other value keeps LIKE.
                string sBrandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (sBrandOneLevel == "1")
                {
                    whereClause.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    whereClause.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Filters on the item's main supplier from t_bd_item_info, not on any supplier
                // recorded on the sale line.
                whereClause.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // card_no comes from the left-joined payment row. Comparing it drops sale lines
                // with no flow_id 1 payment, because NULL never matches.
                whereClause.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("sell_way") && !String.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // This compares the raw stored code, not the description label that the SELECT
                // shows in the sell_way column.
                whereClause.Append(" AND a.sell_way=@sell_way");
            }
            if (conditions.ContainsKey("rm_counter") && !String.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // counter_no is also on the left-joined payment row, so this filter also excludes
                // sales without a matching payment row.
                whereClause.Append(" AND c.counter_no=@rm_counter");
            }
            if (conditions.ContainsKey("pos_no") && !String.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters 5 to 8 of flow_no: LEFT keeps 8 characters, then RIGHT keeps
                // the last 4 of those. For example, "ABCD1234XYZ" gives "1234".
                whereClause.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("specType") && !String.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // "cx" keeps every row with a non-empty plan_no. Unlike the spec_name label, it
                // does not also require spec_flag to be empty.
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    whereClause.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    // Any other specType is matched exactly against spec_flag, for example pc, pd
                    // or pv.
                    whereClause.Append(" AND a.spec_flag=@specType");
                }
            }
            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND  (a.item_barcode like @item_barcode)");
            }
            if (conditions.ContainsKey("year_no") && !String.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !String.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is an exact match, while year_no above uses LIKE.
                whereClause.Append(" AND  (b.season_no = @season_id)");
            }
            //加门店和区域的权限
            bool superFlag = _grantSrv.SuperGrant_flag(currentOperId);
            // The grant value is concatenated verbatim into SQL below, so it must already be valid
            // SQL text: a single value in the branch cases, a list inside IN for area login.
            string sGrantBranchCol = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            // Operator "1001" and operators with the super grant flag skip all branch
            // restrictions. Everyone else falls into one of three cases: a non-"0000" branch,
            // "0000" with area login, or "0000" without it.
            if (currentOperId != "1001" && !superFlag)
            {
                // In every case an empty grant value appends "1=2", so the report returns no rows
                // rather than unrestricted data.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(sGrantBranchCol))
                    {
                        //看下级店铺单子
                    if (IsBranchHeader(currentBranchNo))
                    {
                        // A branch header sees rows whose first four branch_no characters name a
                        // branch with branch_header equal to the grant value. It also sees a
                        // trade_type '1' branch whose number equals the grant value.
                        whereClause.Append(string.Concat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = ", sGrantBranchCol, " or (trade_type = '1' and branch_no =" , sGrantBranchCol, ") )"));
                    }
                    else
                    {
                        // A branch that is not a header sees only rows whose first four branch_no
                        // characters equal the grant value.
                        whereClause.Append(string.Concat(" AND left(a.branch_no,4)=", sGrantBranchCol));
                    }
                    }
                    else
                    {
                        whereClause.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(sGrantBranchCol))
                    {
                        // Area login limits rows to the granted list and then removes every
                        // trade_type '1' branch, even one that is in the list.
                        whereClause.Append(string.Concat(" AND left(a.branch_no,4) IN(", sGrantBranchCol, ")"));
                        whereClause.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");

                    }
                    else
                    {
                        whereClause.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(sGrantBranchCol))
                    {
                        // Here the grant value is only checked for emptiness and is not used in
                        // the text. Rows are kept unless their branch has a branch_header other
                        // than '0000' or trade_type '1'.
                        whereClause.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereClause.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataRightType;
            string grantFieldValue;

            // Brand and category restrictions apply only when UsePriceDataAuthorization is true.
            // CheckDataGrant is still called either way, and its outputs are ignored when the
            // switch is off.
            bool useDataAuthorization = UsePriceDataAuthorization();
            bool isDataAuth = CheckDataGrant(currentOperId, out dataRightType, out grantFieldValue);

            if (useDataAuthorization)
            {
                if (isDataAuth)
                {
                    // Only BrandsGrant and CategoriesGrant add a filter. Any other right type
                    // leaves the rows unrestricted by item.
                    if (dataRightType == DataRightType.BrandsGrant)
                    {
                        string sBrandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (sBrandOneLevel == "1")
                        {
                            // grantFieldValue goes inside IN(...) as written, so it must be a
                            // comma-separated list of SQL literals. With setting "1" the brand
                            // must appear in that list exactly.
                            whereClause.AppendFormat(" AND (b.item_brand IN({0})) ", grantFieldValue);
                        }
                        else
                        {
                            // Otherwise a brand passes when its first two or first one characters
                            // are in the list. For example, brand "0105" passes if the list holds
                            // '01' or '0'.
                            whereClause.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantFieldValue);
                        }
                    }
                    else if (dataRightType == DataRightType.CategoriesGrant)
                    {
                        // Categories use the same one- or two-character prefix test on item_clsno,
                        // with no system setting.
                        whereClause.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", grantFieldValue);
                    }
                }
                else
                {
                    // Authorization is on but the operator has no data grant, so "1=2" empties the
                    // result.
                    whereClause.Append(" AND 1=2");
                }
            }

            // When nothing was appended the WHERE keyword is left out, and the template's trailing
            // {0} becomes empty.
            string sWhereClause = whereClause.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereClause.ToString()) : "";

            // Argument order matters: the WHERE text fills {0} at the end of the template, and the
            // supplier column or the '****' literal fills {1} in the SELECT list.
            string sqlString = string.Format(sqlFormat, sWhereClause, visibleSupName ? "sup.sup_name" : "'****'");
            return sqlString;
        }

    }
}
