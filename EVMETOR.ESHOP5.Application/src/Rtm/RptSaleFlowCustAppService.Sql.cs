/*
 * Builds the SQL for a sales-flow detail report that the grouped-report base class runs, and tells
 * that base class to group and order by the sell-way column and which columns to total.
 * GetSqlString picks the select list and joins over sales flow rows and their item, payment,
 * branch, member, operator and code tables. It then adds filters from the request conditions, from
 * the operator's branch grants and from brand or class data rights. The WHERE text and the
 * supplier-name expression are then put into the template's two placeholders. The filters emit
 * named placeholders such as @beginDate, and this method adds no parameter values itself.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleFlowCustAppService : BaseGroupReportAppService<RptSaleFlowCustDTO>
    {
        /// <summary>
        /// The grouping key is the sell_way output column, which holds the CASE result (a
        /// description for codes A, B and C, the raw code otherwise), not the stored code, so each
        /// description forms one group.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> result = new List<string>()
            {
               "sell_way"
            };
            return result;
        }

        /// <summary>
        /// Sorts by the same translated sell_way text, in descending text order rather than code
        /// order.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> result = new List<string>()
            {
                "sell_way desc"
            };
            return result;
        }

        /// <summary>
        /// Each key must match an alias produced in GetSqlString's select list. These columns are
        /// already signed there (returns negative), so SUM gives net figures: a sale of 3 and a
        /// return of 1 of the same item total 2.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> result = new Dictionary<string, SumExpression>()
            {
               {"sale_qty",new SumExpression("SUM(sale_qty)")},
               {"sale_amt",new SumExpression("SUM(sale_amt)")},
               {"source_amt",new SumExpression("SUM(source_amt)")},
               {"in_amt",new SumExpression("SUM(in_amt)")},
               {"discount_amt",new SumExpression("SUM(discount_amt)")}
            };
            return result;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Decides what fills the template's second placeholder: the supplier name when
            // visible, otherwise the literal '****'.
            bool is_sup_visible = false;

            BranchService branchService = new BranchService();
            // Branch "0000" always sees supplier names; any other branch sees them only when the
            // branch service returns "1" for it.
            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                is_sup_visible = true;
            }

            // The template has two composite-format placeholders, {0} for the WHERE clause and {1}
            // for the supplier-name expression, and is passed to string.Format at the end. Enum
            // descriptions are concatenated in beforehand, so a brace inside any of them would
            // break that call.
            string sqlStr = @"
SELECT
        
        flow_id = a.flow_id,
        flow_no=a.flow_no ,
        branch_no=a.branch_no ,
        branch_name=d.branch_name ,
        item_no=a.item_no ,b.item_picture,
        unit_no=b.unit_no ,
        spec_name="
        + "(" + @" CASE ISNULL(a.spec_flag, '')"
        + $"\r\n            WHEN '{ESpecName.PC.ToString().ToLower()}' THEN '{ESpecName.PC.GetDescription()}'"
        + $"\r\n            WHEN '{ESpecName.PD.ToString().ToLower()}' THEN '{ESpecName.PD.GetDescription()}'"
        + $"\r\n            WHEN '{ESpecName.PV.ToString().ToLower()}' THEN '{ESpecName.PV.GetDescription()}'"
        + @"
            WHEN ''
            THEN ( CASE WHEN LEN(ISNULL(a.plan_no, '')) > 0 THEN '方案促销'
                        ELSE ''
                   END )
            ELSE ''
          END ) ,
        sup_name={1},"
        + @"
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
        sale_amt = ( CASE a.sell_way " +
        $"\r\n\t\t\t\t\t\tWHEN 'A' THEN a.sale_money " +
        $"\r\n\t\t\t\t\t\tWHEN 'B' THEN -( a.sale_money )" +
        $"\r\n\t\t\t\t\t\tWHEN 'C' THEN a.sale_money " +
        $"\r\n\t\t\t\t\t\tWHEN 'D' THEN -( a.sale_money ) " +
        @"
					  END ) ,
        sell_way = ( CASE a.sell_way
                    WHEN  '" + ESellWay.A + $"\' THEN '{ESellWay.A.GetDescription()}'" +
        $"\r\n                    WHEN  '{ESellWay.B}\' THEN '{ESellWay.B.GetDescription()}'" +
        $"\r\n                    WHEN  '{ESellWay.C}\' THEN '{ESellWay.C.GetDescription()}'" +
        "\r\n                    ELSE a.sell_way" +
        @"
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
        pro_code1 = s1.code_name, 
        pro_code2 = s2.code_name, 
        pro_code3 = s3.code_name, 
        pro_code4 = s4.code_name, 
        pro_code5 = s5.code_name, 
        pro_code6 = s6.code_name,
        voucher_no=c.voucher_no,
        plan_no = a.plan_no ,
b.newprod_tiem,b.price,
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
        {0}";

            // Every filter is appended with a leading " AND ", so the text can later follow "WHERE
            // 1=1" unchanged.
            StringBuilder whereStr = new StringBuilder();

            // Each filter applies only when its key exists and its value is non-empty after
            // trimming; blank inputs add nothing.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.oper_date <= @endDate ");
            }
            /// <summary>
            /// 商品编号
            /// </summary>
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // LIKE filters act as exact matches unless the bound value carries wildcards,
                // which is left to whoever supplies the parameters.
                whereStr.Append(" AND b.item_subno LIKE @item_subno ");
            }
            if (conditions.ContainsKey("newprod_tiem_b") && !string.IsNullOrEmpty(conditions["newprod_tiem_b"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.newprod_tiem >= @newprod_tiem_b ");
            }
            if (conditions.ContainsKey("newprod_tiem_e") && !string.IsNullOrEmpty(conditions["newprod_tiem_e"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.newprod_tiem <= @newprod_tiem_e ");
            }
            /// <summary>
            /// 流水号
            /// </summary>
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.flow_no LIKE @sheet_no");
            }
            /// <summary>
            /// 柜台号
            /// </summary>
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.counter_id LIKE @rm_counter");
            }
            /// <summary>
            /// 售点号
            /// </summary>
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.branch_no LIKE @branch_no");
            }
            /// <summary>
            /// 商品编号
            /// </summary>
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.item_no LIKE @item_no");
            }
            /// <summary>
            /// 商品名称
            /// </summary>
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.item_name LIKE @item_name");
            }
            /// <summary>
            /// 商品类别
            /// </summary>
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            /// <summary>
            /// 商品品牌
            /// </summary>
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When the system setting is "1", brand must match exactly; otherwise LIKE is
                // used, so a wildcarded code can match a whole brand prefix.
                var one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");  //获取品牌一级编码是否为6位
                if (one_level_6bit == "1")
                {
                    whereStr.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    whereStr.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            /// <summary>
            /// 供应商编号
            /// </summary>
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            /// <summary>
            /// 操作员
            /// </summary>
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.oper_id LIKE @oper_id");
            }
            /// <summary>
            /// 营业员
            /// </summary>
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            /// <summary>
            /// 会员卡号
            /// </summary>
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND c.card_no LIKE @card_no");
            }

            /// <summary>
            /// 销售方式
            /// </summary>
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.sell_way=@sell_way");
            }
            /// <summary>
            /// POS号
            /// </summary>
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The POS number is compared with characters 5 to 8 of the flow number: for
                // "ABCD1234XYZ", LEFT(...,8) gives "ABCD1234" and RIGHT(...,4) gives "1234".
                whereStr.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }
            /// <summary>
            /// 门店分类
            /// </summary>
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }
            /// <summary>
            /// 促销种类
            /// </summary>
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                /// <summary>
                /// 方案促销
                /// </summary>
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    // The value "cx" selects rows that carry a plan number; any other value must
                    // equal spec_flag exactly.
                    whereStr.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    whereStr.Append(" AND a.spec_flag=@specType");
                }
            }

            /// <summary>
            /// 条码号
            /// </summary>
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND  (a.item_barcode like @item_barcode)");
            }
            /// <summary>
            /// 年份
            /// </summary>
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND  (b.year_no like @year_no)");
            }
            /// <summary>
            /// 季节
            /// </summary>
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND  (b.season_no = @season_id)");
            }
            // Branch grant restrictions are skipped entirely for operator "1001" and for operators
            // with the super-grant flag. All other cases below compare only the first four
            // characters of branch_no.
            bool isSuperGrant = _grantSrv.SuperGrant_flag(currentOperId);
            //当前操作员拥有的售点权限 
            var branchGrantValues = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001" && !isSuperGrant)
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchGrantValues))
                    {
                        // A header branch sees branches whose branch_header equals the grant
                        // value, plus a trade_type '1' branch whose number equals it.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereStr.Append($" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {branchGrantValues} or (trade_type = '1' and branch_no ={branchGrantValues}) )");
                        }
                        else
                        {
                            whereStr.Append(" AND left(a.branch_no,4)=" + branchGrantValues);
                        }
                    }
                    else
                    {
                        // An empty grant adds "1=2", so the report returns no rows rather than
                        // unrestricted data.
                        whereStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchGrantValues))
                    {
                        whereStr.Append($" AND left(a.branch_no,4) IN({branchGrantValues})");
                        // Area logins are limited to granted branches and also exclude every
                        // trade_type '1' branch.
                        whereStr.Append($" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchGrantValues))
                    {
                        // Here the grant value only has to be non-empty. Rows are limited to
                        // branches whose header is '0000' and whose trade_type is not '1',
                        // whatever the grant lists.
                        whereStr.Append($" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereStr.Append(" AND 1=2");
                    }
                }
            }
            DataRightType dataRight = DataRightType.Undefine;
            string dataRightValues;
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool isExistsGrant = CheckDataGrant(currentOperId, out dataRight, out dataRightValues);
            // Data-right filters apply only when price data authorization is on. If it is on and
            // the operator has no grant, "1=2" hides everything; if it is off, no data-right
            // filter is added.
            if (usePriceDataAuth && isExistsGrant)
            {
                /// <summary>
                /// 品牌权限
                /// </summary>
                if (dataRight == DataRightType.Brand)
                {
                    var one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");  //获取品牌一级编码是否为6位
                    if (one_level_6bit == "1")
                    {
                        // dataRightValues goes into IN(...) as raw SQL text, so it must already be
                        // a valid value list.
                        whereStr.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightValues);
                    }
                    else
                    {
                        // Matching on either the first two or the first one characters lets a
                        // right code such as '0' or '02' cover brand '0215'.
                        whereStr.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightValues);
                    }
                }
                /// <summary>
                /// 类别权限
                /// </summary>
                else if (dataRight == DataRightType.Class)
                {
                    // Class rights use the same one- or two-character prefix match: item_clsno
                    // '0203' passes when the list holds '02' or '0'. Data-right types other than
                    // Brand and Class add no filter.
                    whereStr.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightValues);
                }
            }
            else if (usePriceDataAuth && !isExistsGrant)
            {
                whereStr.Append(" AND 1=2");
            }
            // With no filters the WHERE clause is dropped entirely; otherwise "1=1" absorbs the
            // first appended " AND ".
            string where = whereStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStr.ToString()) : "";
            // Placeholder {0} receives the WHERE clause and {1} receives either the joined
            // supplier's sup_name or the quoted '****' literal, decided at the start of this
            // method.
            string sqlString = string.Format(sqlStr, where, is_sup_visible ? "sup.sup_name" : "'****'");
            return sqlString;
        }

    }
}
