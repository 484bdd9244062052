/*
 * Builds the SQL text for a sales flow line report and returns it unexecuted. Each non-blank
 * filter in conditions adds an AND clause that refers to a named parameter, so whoever runs the
 * text must bind parameters under those names. Branch scope and data-right clauses follow, built
 * from grant lookups made in this method. The joined clauses go into a SELECT over t_rm_saleflow
 * with item, payment, branch, code and lookup joins. Grouping and default ordering both use the
 * sell_way output column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Linq;

using EVMETOR.ESHOP5.Common.Extensions;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleFlowAppService : BaseGroupReportAppService<RptSaleFlowDTO>
	{
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前机构编号</param>
        /// <param name="currentBranchTradeType">当前机构交易类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域编号</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType ,bool isAreaLogin  , string currentAreaNo )
        {
            //条件获取字符串
            StringBuilder sbCondition = new StringBuilder();

            //SELECT语句
            string sqlFormat;

            //物料默认别名
            string _itemalias = "b";

            #region//显示供应商

            // Decides the sup_name column: when true the SELECT reads sup.sup_name, otherwise it
            // outputs the literal '****'. Because || short-circuits, GetIsSupVisible is not called
            // when currentBranchNo is "0000".
            bool allowViewSup = false;
            BranchService branchSrv = new BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                allowViewSup = true;
            }

            #endregion
            #region//条件拼接

            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A clause is added only when its key exists and its trimmed text is non-empty.
                // The value itself is never put into the text. Every clause starts with AND so
                // they can all be chained after WHERE 1=1.
                sbCondition.Append(" AND a.oper_date >= @beginDate ");
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // With both dates given, the range on a.oper_date is inclusive at both ends.
                sbCondition.Append(" AND a.oper_date <= @endDate ");
            }

            //物料编码
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // LIKE matches the whole column unless the bound value carries wildcards, so
                // partial matching depends on how the parameter is built.
                sbCondition.Append(" AND b.item_subno LIKE @item_subno ");
            }

            #region 新品期间

            // The new-product range uses the _b and _e parameters as inclusive lower and upper
            // bounds on b.newprod_tiem.
            if (conditions.ContainsKey("newprod_tiem_b") && !string.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND b.newprod_tiem >= @newprod_tiem_b ");
            }

            if (conditions.ContainsKey("newprod_tiem_e") && !string.IsNullOrEmpty(conditions["newprod_tiem_e"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND b.newprod_tiem <= @newprod_tiem_e ");
            }
            #endregion

            //单据号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The key and parameter are named sheet_no, but the column compared is a.flow_no.
                sbCondition.Append(" AND a.flow_no LIKE @sheet_no");
            }

            //销售柜台
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.counter_id LIKE @rm_counter");
            }

            //机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This filter ANDs with the branch scope clauses added later. A branch outside the
                // operator's scope still yields no rows.
                sbCondition.Append(" AND a.branch_no LIKE @branch_no");
            }

            //物料编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.item_no LIKE @item_no");
            }

            //物料名称
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND b.item_name LIKE @item_name");
            }

            //类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            //品牌    
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When system value brand_one_level_6bit is "1", brand matches exactly. Any other
                // value, including the default "0", uses LIKE. The same setting picks the form of
                // the brand data-right clause below.
                string isBrandLevelSix = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (isBrandLevelSix == "1")
                {
                    sbCondition.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sbCondition.Append(" AND b.item_brand LIKE @item_brand");
                }

            }

            //主供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            //营业员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.oper_id LIKE @oper_id");
            }

            //导购员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            //会员卡号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // c is the left-joined payment row with flow_id = 1. Filtering on c.card_no drops
                // sale lines that have no such payment row.
                sbCondition.Append(" AND c.card_no LIKE @card_no");
            }

            //交易类型
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.sell_way=@sell_way");
            }


            //POS号
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters 5 to 8 of flow_no. For flow_no "AB123456XY", LEFT gives
                // "AB123456" and RIGHT takes "3456".
                sbCondition.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }

            //店铺类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }

            //折扣
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim())
                       )
            {
                // The value "cx" selects lines with a non-empty plan_no instead of comparing
                // spec_flag. In that case @specType does not appear in the text.
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    sbCondition.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    sbCondition.Append(" AND a.spec_flag=@specType");
                }

            }

            //条形码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND  (a.item_barcode like @item_barcode)");
            }

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND  (b.year_no like @year_no)");
            }

            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The key is season_id, but it compares b.season_no for equality.
                sbCondition.Append(" AND  (b.season_no = @season_id)");
            }
            #region
            // Branch scope is skipped entirely for operator "1001" or when SuperGrant_flag is
            // true. Otherwise the clause depends on currentBranchNo and isAreaLogin. An empty
            // grant string yields 1=2 in every branch.
            bool superGrant = _grantSrv.SuperGrant_flag(currentOperId);
            string brandCode = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001" && !superGrant)
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(brandCode))
                    {
                        // brandCode is written into the SQL text rather than bound, so it must
                        // already be a valid SQL value here. Header branches match rows whose
                        // first four branch_no characters belong to branches under brandCode, or
                        // to the trade_type '1' branch brandCode. Other branches match those four
                        // characters exactly.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            sbCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + brandCode + " or (trade_type = '1' and branch_no =" + brandCode + ") )");
                        }
                        else
                        {
                            sbCondition.Append(" AND left(a.branch_no,4)=" + brandCode);
                        }
                    }
                    else
                    {
                        // 1=2 makes the WHERE always false, so the report returns no rows.
                        sbCondition.Append(" AND 1=2");
                    }


                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // For area login at "0000", brandCode is used as an IN list, so it may hold
                    // several comma-separated values. Branches with trade_type '1' are excluded.
                    if (!string.IsNullOrEmpty(brandCode))
                    {
                        sbCondition.Append(" AND left(a.branch_no,4) IN(" + brandCode + ")");
                        sbCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(brandCode))
                    {
                        // For non-area login at "0000", brandCode is only tested for emptiness and
                        // never inserted. The clause excludes branches whose header is not '0000'
                        // or whose trade_type is '1'.
                        sbCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }

                }

            }
            #endregion
            #region//数据权限


            DataRightType dataRight;
            string Value;
            bool usePriceRight = UsePriceDataAuthorization();
            // Data rights apply only when UsePriceDataAuthorization is true. CheckDataGrant fills
            // dataRight and Value. A granted right that is neither brand nor category adds no
            // clause.
            bool isGrant = CheckDataGrant(currentOperId, out dataRight, out Value);
            if (usePriceRight)
            {
                if (isGrant)
                {
                    if (dataRight == DataRightType.BrandDataRight)
                    {
                        // Value is placed raw inside IN(...). In the format, {0} is the column,
                        // {1} the alias b and {2} Value.
                        string isBrandLevelSix = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (isBrandLevelSix == "1")
                            sbCondition.AppendFormat(" AND ({1}.{0} IN({2})) ", "item_brand", _itemalias, Value);
                        else
                        {
                            // Prefix match: if item_brand is "1005" and Value is "'10'",
                            // LEFT(b.item_brand,2) = "10", so the line is kept.
                            sbCondition.AppendFormat(" AND (left({1}.{0},2) IN({2}) OR  left({1}.{0},1) IN({2})) ", "item_brand", _itemalias, Value);
                        }

                    }
                    else if (dataRight == DataRightType.CategoryDataRight)
                    {
                        // Category rights use the same one- or two-character prefix match on
                        // b.item_clsno.
                        sbCondition.AppendFormat(" AND (left({1}.{0},2) IN({2}) OR left({1}.{0},1) IN({2})) ", "item_clsno", _itemalias, Value);
                    }
                }
                else
                {
                    // The price data-right check is on but the operator has no data grant, so
                    // every row is excluded.
                    sbCondition.Append(" AND 1=2");
                }
            }
            #endregion
            #endregion

            //拼接SQL查询语句
            string conditionStr = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";


            //编辑sql语句
            sqlFormat = string.Format(@"
SELECT
        
        flow_id = a.flow_id,
        flow_no=a.flow_no ,
        branch_no=a.branch_no ,
        branch_name=d.branch_name ,
        item_no=a.item_no ,b.item_picture,
        unit_no=b.unit_no ,
        spec_name=( CASE ISNULL(a.spec_flag, '')
            WHEN '{2}' THEN '{3}'
            WHEN '{4}' THEN '{5}'
            WHEN '{6}' THEN '{7}'
            WHEN ''
            THEN ( CASE WHEN LEN(ISNULL(a.plan_no, '')) > 0 THEN '方案促销'
                        ELSE ''
                   END )
            ELSE ''
          END ) ,
        sup_name={1},
        item_brand = brand.item_brand,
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
                    WHEN  '{8}' THEN '{9}'
                    WHEN  '{10}' THEN '{11}'
                    WHEN  '{12}' THEN '{13}'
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
        vip_no=c.card_id,
        card_no=c.card_no,
        item_size = b.item_size,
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
        pro_code1 = s1.code_name, 
        pro_code2 = s2.code_name, 
        pro_code3 = s3.code_name, 
        pro_code4 = s4.code_name, 
        pro_code5 = s5.code_name, 
        pro_code6 = s6.code_name,
        voucher_no=c.voucher_no,
        plan_no = a.plan_no ,b.newprod_tiem,
s7.fabric_name, s8.lining_name,
a.item_barcode,cc.color_name,sc.size_name,b.year_no,sn.season_name
FROM    t_rm_saleflow a
        LEFT JOIN t_bd_item_barcode bc ON bc.item_no=a.item_no and bc.item_barcode=a.item_barcode
        inner JOIN t_bd_item_info b ON b.item_no=a.item_no
        LEFT JOIN t_rm_payflow c ON a.flow_no = c.flow_no AND c.oper_id = a.oper_id AND c.flow_id = 1                                    
        LEFT JOIN t_bd_branch_info d ON a.branch_no = d.branch_no
        LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
        LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
        LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
        LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
        LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
        LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6
        LEFT JOIN t_bd_fabric_code s7 ON  s7.fabric_id=b.fabric_no
        LEFT JOIN t_bd_lining_code s8 ON  s8.lining_id=b.lining_no
        LEFT JOIN t_rm_vip_info i ON a.card_id = i.card_id
        LEFT JOIN t_sys_operator o ON a.oper_id = o.oper_id     
        LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no=b.main_supcust AND sup.supcust_flag='S'
        LEFT JOIN t_bd_item_brand brand ON brand.item_brand = b.item_brand
        LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=b.item_clsno 
        LEFT JOIN t_rm_saleman sale ON sale.sale_id=a.sale_man
        LEFT JOIN t_pc_branch_price pc ON pc.branch_no=LEFT(a.branch_no, 4) AND pc.item_no=a.item_no        
		LEFT JOIN t_bd_color_code cc ON cc.color_id=bc.color_id
		LEFT JOIN t_bd_size_code sc ON sc.size_id=bc.size_id
		LEFT JOIN t_bd_season_code sn ON sn.season_id=b.season_no
        {0}",
            conditionStr
           , allowViewSup == true ? "sup.sup_name" : "'****'"
         , ESpecName.PC.ToString().ToLower(), EVMETOR.ESHOP5.Common.Extensions.EnumExtension.GetDescription(ESpecName.PC), ESpecName.PD.ToString().ToLower(), EVMETOR.ESHOP5.Common.Extensions.EnumExtension.GetDescription(ESpecName.PD)
         , ESpecName.PV.ToString().ToLower(), EVMETOR.ESHOP5.Common.Extensions.EnumExtension.GetDescription(ESpecName.PV), ESellWay.A, EVMETOR.ESHOP5.Common.Extensions.EnumExtension.GetDescription(ESellWay.A)
         , ESellWay.B, EVMETOR.ESHOP5.Common.Extensions.EnumExtension.GetDescription(ESellWay.B), ESellWay.C, EVMETOR.ESHOP5.Common.Extensions.EnumExtension.GetDescription(ESellWay.C));
            // If no clause was added, the SELECT has no WHERE. sale_qty and sale_amt are negated
            // for sell_way B and D and are NULL for codes other than A to D. source_amt,
            // discount_amt and in_amt are negated only for B. Example: B, source_price 100,
            // sale_price 80, qty 2 gives sale_qty -2, source_amt -200, discount_amt -40 and
            // discount 0.8. discount is 0 when source_price is 0. Placeholders {2} to {13} pair
            // lower-case spec names and sell-way codes with their descriptions.
            return sqlFormat;
        }


        /// <summary>
        /// 获得分组字段
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // Groups on the output column sell_way, which holds description text for codes A, B
            // and C and the raw code otherwise.
            List<string> groupByFields = new List<string>() { "sell_way" };
            return groupByFields;
        }

        /// <summary>
        /// 获得默认的排序字段
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            // Default ordering is the same sell_way output column, descending.
            List<string> groupByFields = new List<string>() { "sell_way desc" };
            return groupByFields;
        }

    }
}
