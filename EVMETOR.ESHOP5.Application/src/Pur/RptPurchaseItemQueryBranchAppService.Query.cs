/*
 * Builds the SQL text for a per-branch purchase report. Approved PI and RO sheets are totalled by
 * four-character branch code, with RO figures counted as negative. When the "ixsavel_customize"
 * setting is "1", the query also LEFT JOINs sales totals from t_da_jxc_daysum for the same branch
 * codes. Filters from the conditions dictionary become parameter references such as @beginDate,
 * but this method binds none of them. Purchase-side filters fill the {0} slot and sale-side brand
 * or class limits fill {1}. checkSupplyNo is a separate supplier lookup, and GetDefaultSort names
 * branch_no as the default order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptPurchaseItemQueryBranchAppService : BaseReportAppService<RptPurchaseItemQueryBranchDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // readAnew is true only for the exact value "1". It decides both the extra SELECT
            // columns and the LEFT JOIN aliased c, which is why both blocks test the same flag:
            // the columns refer to c.
            bool readAnew = _sysSetSrv.GetSystemValByVarId("ixsavel_customize") == "1";  //定制参数
            //主SQL串
            var SqlMainBuilder = new StringBuilder();
            SqlMainBuilder.Append("SELECT a.* ");
            if (readAnew)//采购月报需要带出总销售数量、总销售金额、总毛利润、总毛利润率。
            {
                // ISNULL covers branches that have purchases but no sales row in the LEFT JOIN.
                // The CASE avoids dividing by zero: a profit of 30 on sales of 200 gives a
                // profit_rate of 0.15, and zero sales gives 0.
                SqlMainBuilder.Append(@",ISNULL(c.total_sale_qty, 0) AS total_sale_qty,
ISNULL(c.total_sale_amt, 0) AS total_sale_amt, ISNULL(c.profit_amt, 0) AS profit_amt,
CASE WHEN ISNULL(c.total_sale_amt, 0) <> 0 THEN ISNULL(c.profit_amt, 0) / ISNULL(c.total_sale_amt, 0) ELSE 0 END AS profit_rate ");
            }
            else
            {
                // The constant zero columns keep the result column set the same whether or not the
                // sales join is used.
                SqlMainBuilder.Append(@",0.00 AS total_sale_qty, 0.00 AS total_sale_amt, 0.00 AS profit_amt, 0.00 AS profit_rate ");
            }
            // The inner query joins each sheet to the branch whose code equals the first four
            // characters of the sheet's branch_no, so sub-branch sheets roll up into the
            // four-character parent. The WHERE clause admits only PI and RO, so the ELSE arms act
            // as the RO case. For example, PI of 10 and RO of 3 at a valid_price of 5 give pi_qty
            // 10, return_qty -3 and sub_amt 35. {0} receives filter text that begins with AND.
            SqlMainBuilder.Append(@"FROM (
SELECT  a.branch_no,
        a.branch_name,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty ELSE 0 END) * -1 AS return_qty ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty * valid_price ELSE 0 END) AS pi_amt ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty * valid_price ELSE 0 END) * -1 AS return_amt ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.send_qty ELSE -b.send_qty END) AS give_qty ,
        SUM(CASE WHEN c.trans_no = 'PI' THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax ) * -1
                 ELSE 0
            END) AS sub_amt_tax ,
        SUM(CASE WHEN c.trans_no = 'PI'
                 THEN b.real_qty * ( b.sale_price - b.valid_price )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * ( b.sale_price - b.valid_price ) * -1
                 ELSE 0
            END) AS plus_amt ,
        ( SUM(CASE c.trans_no
                WHEN 'PI' THEN ISNULL(b.real_qty, 0)
                ELSE -ISNULL(b.real_qty, 0)
              END) + SUM(CASE c.trans_no
                           WHEN 'PI' THEN ISNULL(b.send_qty, 0)
                           ELSE -ISNULL(b.send_qty, 0)
                         END) ) AS sub_qty ,
        SUM(( CASE c.trans_no
                WHEN 'PI' THEN b.real_qty
                ELSE -b.real_qty
              END ) * b.valid_price) AS sub_amt ,
        SUM(( CASE c.trans_no
                WHEN 'PI' THEN b.real_qty
                ELSE -b.real_qty
              END ) * b.sale_price) AS sale_amt
FROM t_bd_branch_info a 
INNER JOIN t_pm_sheet_master c ON a.branch_no =SUBSTRING(c.branch_no,1,4)
INNER JOIN t_pm_sheet_detail b ON b.sheet_no = c.sheet_no
LEFT JOIN t_bd_item_info ON t_bd_item_info.item_no = b.item_no
WHERE c.approve_flag = '1'
AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
AND LEN(a.branch_no) = 4
{0}
GROUP BY a.branch_no,a.branch_name
) a
");

            // The sales subquery groups by LEFT(branch_no, 4) so its keys line up with the outer
            // branch_no in the join condition.
            if(readAnew)
            {
                SqlMainBuilder.Append(@"LEFT JOIN (
  SELECT LEFT(a.branch_no, 4) AS branch_no,
  SUM(a.so_qty + a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS total_sale_qty,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt) AS total_sale_amt,
  SUM(a.so_amt + a.pos_amt - a.pos_ret_amt - a.avg_cost_amt) AS profit_amt
  FROM t_da_jxc_daysum a WITH(NOLOCK)
  INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
  WHERE 1 = 1
");
                // Each filter is added only when its key is present and its trimmed value is
                // non-empty. The sales side filters on oper_date, while the purchase side uses
                // work_date.
                if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND b.item_brand LIKE @item_brand ");
                }

                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND b.item_clsno LIKE @item_clsno ");
                }

                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND a.oper_date >= @beginDate ");
                }

                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND a.oper_date <= @endDate ");
                }

                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND a.branch_no LIKE @branch_no ");
                }
                if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND b.item_no LIKE @item_no ");
                }

                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND b.main_supcust = @supcust_no ");
                }

                if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
                }

                if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND b.season_no = @season_id ");
                }

                if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                {
                    // The condition key is pricefea_id, but the SQL refers to @price_property.
                    SqlMainBuilder.Append("AND b.price_property = @price_property ");
                }
                if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                {
                    SqlMainBuilder.Append("AND b.age_id = @age_id ");
                }
                // {1} is replaced by the saleRight text, so brand or class data rights limit the
                // sales totals in the same way as the purchase rows.
                SqlMainBuilder.Append(@"{1}
GROUP BY LEFT(a.branch_no, 4)
) c ON a.branch_no = c.branch_no
");
            }
            // condBuilder fills {0} and saleRight fills {1}. saleRight stays empty unless data
            // authorization adds a brand or class limit.
            var condBuilder = new StringBuilder();
            var saleRight = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            // sheet_type and order_man restrict only the purchase side. The sales subquery has no
            // matching filter.
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND c.trans_no =@sheet_type");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND c.supcust_no = @supcust_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND c.order_man LIKE @order_man");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }
            //季节主键
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND t_bd_item_info.season_no = @season_id");
            }
            //价格特性
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND t_bd_item_info.price_property = @price_property");
            }
            //上架年份
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                condBuilder.Append(" AND t_bd_item_info.age_id = @age_id");
            }
            //获取门店所属区域
            String branch_area = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch restriction. Other operators are restricted unless
            // logged in at branch "0000" without area login. An empty grant list appends "1=2",
            // which returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(branch_area))
                    {
                        condBuilder.Append(" AND left(c.branch_no,4) IN(" + branch_area + ")");
                    }
                    else
                    {
                        condBuilder.Append(" AND 1=2");
                    }
                }
            }
           
            //获取品牌数据权限参数
             DataRightType rightType;
            string grantDatas;
            // CheckDataGrant runs even when authorization is off, but its results are used only
            // when useDataAuthrization is true. With authorization on and no grant data, "1=2"
            // hides every row.
            bool useDataAuthrization = UsePriceDataAuthorization();
            bool existData = CheckDataGrant(currentOperId, out rightType, out grantDatas);
            if (useDataAuthrization)
            {
                if (existData == true)
                {
                    if (rightType == DataRightType.Brand_Grant)
                    {
                        // The setting defaults to "0". Only "1" matches the full brand code
                        // against the grant list. Otherwise a brand passes when its first one or
                        // two characters are in the list.
                        string brandone = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandone == "1")
                        {
                            condBuilder.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantDatas);
                            saleRight.AppendFormat(" AND (b.item_brand IN({0})) ", grantDatas);
                        }
                        else
                        {
                            condBuilder.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantDatas);
                            saleRight.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantDatas);
                        }
                    }
                    else if (rightType == DataRightType.Class_Grant)
                    {
                        // Class rights match the first one or two characters of item_clsno against
                        // the granted codes, and the same limit goes to both the purchase and sale
                        // sides.
                        condBuilder.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantDatas);
                        saleRight.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", grantDatas);
                    }
                }
                else
                {
                    condBuilder.Append(" AND 1=2");
                }
            }
            // Only the main builder's text is parsed as a format. The filter and data-right texts
            // are inserted as they are, so braces inside them are harmless.
            return string.Format(SqlMainBuilder.ToString(), condBuilder.ToString(), saleRight.ToString());
        }

        /// <summary>
        /// Counts supplier rows whose supcust_no and supcust_flag both match. Null arguments are
        /// sent as empty strings. Returns true when at least one row matches.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            var repository = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> supcust = repository.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (supcust.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// branch_no is a column of the outer query, so it is always available for ordering.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
