/*
 * Builds the SQL text and the matching parameter list for a report with one row per t_rm_saleflow
 * sale line, joined to item, barcode, payment, branch, member, operator, supplier, brand, class,
 * salesman and attribute tables. GetSqlString turns the optional conditions into AND fragments and
 * adds branch and item data-right filters for the current operator. It then fills a fixed template
 * with the WHERE clause and the supplier-name column. GetParams walks the same condition keys and
 * creates one SqlParameter for each placeholder that GetSqlString wrote, so a filter added to one
 * method needs its partner in the other.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleFlowNoGroupCustAppService : BaseReportAppService<RptSaleFlowCustDTO>
    {
        /// <summary>
        /// Returns the finished query text. Filter values entered by the user are not written into
        /// it; GetParams supplies them. A condition counts only when its key is present and its
        /// trimmed text is non-empty, which is the same test GetParams uses, and this keeps
        /// placeholders and parameters in step. Branch and item rights are read from services on
        /// each call, so the text can differ by operator and branch even when the conditions are
        /// the same.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown when the login branch is "0000" or when the branch service
            // returns "1" for the current branch. The check on "0000" comes first, so the service
            // is not called for that branch. In every other case the sup_name column becomes the
            // literal '****' in place of sup.sup_name.
            bool supVisible = false;
            EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService branchServer = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService();
            if (currentBranchNo == "0000" || branchServer.GetIsSupVisible(currentBranchNo) == "1")
            {
                supVisible = true;
            }

            // Composite format: {0} takes the whole WHERE clause and {1} the supplier-name
            // expression. Any literal brace added to this SQL must be doubled or string.Format
            // will throw. Returns (B) are negated in sale_qty, sale_amt and every price-based
            // amount, but D is negated only in sale_qty and sale_amt. Example for B with
            // source_price 100, sale_price 80 and qty 2: sale_qty -2, source_amt -200,
            // discount_amt -40, discount 0.8. The sell_way label CASE names A, B and C; D rows
            // keep their code. discount is 0 when source_price is 0, which avoids a divide
            // by zero. The payflow join is limited to flow_id = 1 so that card_no and voucher_no
            // come from a single payment row and not from every payment of the sheet.
            string sqlFormat = @"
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
        vip_name=ISNULL(i.vip_name, ''),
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
        voucher_no=c.voucher_no,
        plan_no = a.plan_no ,s7.fabric_name, s8.lining_name,b.newprod_tiem,b.price,
        a.item_barcode,cc.color_name,sc.size_name,b.year_no,sn.season_name
FROM    t_rm_saleflow a       
        inner JOIN t_bd_item_info b ON a.item_no = b.item_no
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

            // Collects filter fragments, each starting with a space and AND. They can be appended
            // in any order because the WHERE 1=1 prefix is added only at the end.
            StringBuilder sb = new StringBuilder();
            // Only the placeholder is written here. GetParams converts the text to a DateTime and
            // may move a bare end date to the last second of that day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            //2020 4月25日 加入新品时间条件
            if (conditions.ContainsKey("newprod_tiem_b") && !string.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                // This pair filters on the item's newprod_tiem column, not on the sale's
                // oper_date, and both bounds are inclusive.
                sb.Append(" AND b.newprod_tiem >= @newprod_tiem_b ");
            }
            if (conditions.ContainsKey("newprod_tiem_e") && !string.IsNullOrEmpty(conditions["newprod_tiem_e"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.newprod_tiem <= @newprod_tiem_e ");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // These LIKE filters get their wildcard from GetParams, which appends % to the
                // value, so they work as prefix matches. item_name gets % on both sides and
                // matches anywhere in the name.
                sb.Append(" AND b.item_subno LIKE @item_subno ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // sheet_no is matched as a prefix of the sale's flow_no.
                sb.Append(" AND a.flow_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit setting, default "0", chooses between exact equality
                // and a LIKE prefix match. GetParams reads the same setting again and adds % only
                // in the LIKE case, so the two calls must see the same value for the text and the
                // parameter to agree.
                var brandParameterValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brandParameterValue == "1")
                {
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // c is the payment join limited to flow_id = 1. A sale line with no such payment
                // row has a null c.card_no and is dropped once this filter is set.
                sb.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Compares the stored sell_way code exactly, not the description label that the
                // SELECT puts in the sell_way column for A, B and C.
                sb.Append(" AND a.sell_way=@sell_way");
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // counter_no also comes from the flow_id = 1 payment row and is compared exactly
                // with the unpadded value.
                sb.Append(" AND c.counter_no=@rm_counter");
            }
            //添加收银机号
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters 5 to 8 of flow_no with pos_no. For a flow_no of ABCD1234XYZ,
                // LEFT gives ABCD1234 and RIGHT gives 1234.
                sb.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }
            //添加店铺类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // The value cx selects rows with any non-empty plan_no and uses no parameter,
                // which is why GetParams skips @specType for cx. Any other value must equal
                // spec_flag exactly.
                if(conditions["specType"].ToObject<string>().Trim()=="cx")//新增方案查询条件
                {
                    sb.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    sb.Append(" AND a.spec_flag=@specType");
                }               
            }
            //增加货号过滤
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (a.item_barcode like @item_barcode)");                
            }            
            // year_no is a prefix match, while season_id must equal season_no exactly.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (b.season_no = @season_id)");
            }
          

            #region 数据权限

            // Operator "1001" and operators that SuperGrant_flag marks skip every branch filter
            // below. The item-right filters after this block still apply to them.
            bool superFlag = _grantSrv.SuperGrant_flag(currentOperId);
            // branchNos is written into the SQL text as returned, not passed as a parameter. Each
            // use below therefore needs it to be valid SQL at that spot: a single value after =
            // and a list inside IN.
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//获取数据权限连锁店
            if (currentOperId != "1001" && !superFlag)
            {
                //非总部登录
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))

                    {//总部登录拥有运营中心或加盟公司权限
                        // For a branch that IsBranchHeader accepts, a row passes when the first
                        // four characters of its branch_no name a branch whose branch_header
                        // equals branchNos, or name branchNos itself when that branch has
                        // trade_type '1'. Other branches see only rows whose four-character prefix
                        // equals branchNos.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(a.branch_no,4)=" + branchNos);
                        }
                    }
                    else
                    {
                        // With no granted branches, AND 1=2 makes the query return no rows instead
                        // of leaving the data unfiltered. The same rule is used in both cases
                        // below.
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {//总部区域登录
                    // Area logins on branch "0000" see only the granted branches, minus any branch
                    // whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        sb.Append(" AND left(a.branch_no,4) IN(" + branchNos + ")");
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                //总部登录
                else if (currentBranchNo == "0000")
                {
                    // Here branchNos only decides between this filter and 1=2; its value is not
                    // used. Rows are kept unless their four-character prefix is a listed branch
                    // with a branch_header other than '0000' or with trade_type '1'. A prefix with
                    // no row in t_bd_branch_info is therefore kept.
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        //连锁过滤
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }

            #region 商品权限
            DataRightType dataRightType;
            string codes;
            // Item rights apply only when UsePriceDataAuthorization is on. In that case an
            // operator without a grant sees nothing, a brand grant limits b.item_brand, a class
            // grant limits b.item_clsno, and a grant of any other DataRightType adds no item
            // filter.
            bool IsUsePriceDataAuthorization = this.UsePriceDataAuthorization();
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out codes);
            if (IsUsePriceDataAuthorization)
            {
                if (hasDataGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        var brandParameterValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandParameterValue == "1")
                        {
                            // codes goes into IN(...) as text, so it must already be a SQL list.
                            // With the setting at "1", brands must match a code in full.
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", codes);
                        }
                        else
                        {
                            // Without the setting, a row matches when the first two or the first
                            // one character of item_brand is among codes. Both {0} slots take
                            // codes, so a code A matches brand AB01 through the one-character
                            // test.
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", codes);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClass)
                    {
                        // Class rights use the same one- or two-character prefix test on
                        // item_clsno. With a code of 01, every class whose number starts with 01
                        // is visible.
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", codes);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            #endregion
            #endregion

            // With no fragments the WHERE clause is left out entirely. Otherwise 1=1 gives the
            // first fragment's leading AND something to join. The template is then filled with
            // this clause for {0} and, for {1}, with sup.sup_name or the literal '****' as chosen
            // by supVisible.
            string whereCondition = sb.Length > 0 ? (string.Format(" WHERE 1=1 {0}", sb.ToString())) : "";

            //供应商显示状态
            var sqlString = string.Format(sqlFormat, whereCondition, supVisible ? "sup.sup_name" : "'****'");
            return sqlString;
        }

        /// <summary>
        /// Builds the parameters for the placeholders that GetSqlString wrote, using the same
        /// key-present and non-empty test for each condition. time is used only for the end date.
        /// LIKE filters get a trailing %, and item_name also gets a leading %. sell_way, pos_no,
        /// rm_counter, season_id, specType, and the brand when the setting is "1", are passed
        /// exactly as entered.
        /// </summary>
        protected override System.Collections.Generic.List<SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraSqlParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion gives null, the lower bound falls back to a fixed early date
                // and excludes nothing in practice.
                var date = conditions["beginDate"].ToObject<DateTime?>();
                var day = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    day = (DateTime)date;
                }
                paraSqlParam.Add(new SqlParameter("@beginDate", day));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If the conversion gives null, the upper bound falls back to a fixed far-future
                // date.
                var date = conditions["endDate"].ToObject<DateTime?>();
                var day = new DateTime(9999, 1, 1, 0, 0, 0);

                if (date != null)
                {
                    // An end date of today or later uses the time argument when one is given, so
                    // the range stops at that moment and not at the end of the day.
                    if (DateTime.Compare((DateTime)date, DateTime.Now.Date) >= 0 && time != null)
                    {
                        day = (DateTime)time;
                    }
                    else
                    {
                        // An earlier end date that carries a time of day is used as is. A bare
                        // date at 00:00:00 becomes 23:59:59 of that day, so the inclusive <=
                        // covers the whole day.
                        if (((DateTime)date).TimeOfDay.Ticks > 0)
                        {
                            day = (DateTime)date;
                        }
                        else
                        {
                            day = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                paraSqlParam.Add(new SqlParameter("@endDate", day));
            }
            //2020 4月25日 加入新品时间条件
            if (conditions.ContainsKey("newprod_tiem_b") && !string.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                // The new-product bounds are used as given, without the end-of-day extension that
                // the sale end date gets.
                var date = conditions["newprod_tiem_b"].ToObject<DateTime?>();
                var day = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    day = (DateTime)date;
                }
                paraSqlParam.Add(new SqlParameter("@newprod_tiem_b", day));
            }
            if (conditions.ContainsKey("newprod_tiem_e") && !string.IsNullOrEmpty(conditions["newprod_tiem_e"].ToObject<string>().Trim()))
            {
                var date = conditions["newprod_tiem_e"].ToObject<DateTime?>();
                var day = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    day = (DateTime)date;
                }
                paraSqlParam.Add(new SqlParameter("@newprod_tiem_e", day));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brandParameterValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brandParameterValue == "1")
                {
                    // This must match the choice made in GetSqlString: no % when the SQL uses =,
                    // and a trailing % when it uses LIKE.
                    paraSqlParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    paraSqlParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // For cx the SQL contains no @specType, so no parameter is added.
                if(conditions["specType"].ToObject<string>().Trim()!= "cx")//新增方案查询条件
                {
                    paraSqlParam.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paraSqlParam.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Runs after every filter parameter has been added and receives both the conditions
            // and the full list.
            FilterExactQueryFields(conditions, paraSqlParam);
            return paraSqlParam;
        }
    }
}
