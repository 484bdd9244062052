/*
 * Builds a salesperson commission report grouped by store (the first four characters of
 * branch_no), salesperson and item brand. Returns (B) negate money and quantity, and the
 * commission is the signed money times the flow row's brand_rate, where a null rate counts as
 * zero. The WHERE clause comes from CommissionWhere, which is internal so the brand-sum report can
 * apply identical filtering. GetParams supplies parameters for the same six optional conditions
 * with the same presence test. Filters cover the date range, prefix matches, granted branches and,
 * when price data authorization is on, the operator's brand or class data rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsBrandAppService : BaseReportAppService<RptSalemanCommissionsBrandDTO>
    {
        /// <summary>
        /// 同类别业务员提成（RptSalemanCommissionsClass）：销售流水 A/B（B 为负）按门店（四位）、营业员、品牌汇总，
        /// 提成 = 金额 × 流水的品牌提成率 brand_rate（同批发的品牌业务员提成取 t_im_flow.brand_rate）
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner joins drop flow rows whose item has no t_bd_item_info record or whose
            // four-character branch prefix has no branch record. The left joins keep rows that
            // have no brand or salesperson record. Example: A 200 at rate 0.05 plus B 50 at 0.05
            // gives sale_money 150 and dpfm_amt 10 - 2.5 = 7.5.
            string sqlTemple = @"
SELECT br.branch_no,br.branch_name,
       sale_man = a.sale_man,
       sale_name = isnull(sm.sale_name,'默认营业员'),
       b.item_brand,brand.item_brandname,
       sum((case a.sell_way  when 'B' then ((-1)*a.sale_money) else a.sale_money end)* isnull(a.brand_rate,0)) as dpfm_amt,
       sum(case a.sell_way  when 'B' then ((-1)*a.sale_money) else a.sale_money end) as sale_money,
       sum(case a.sell_way when 'B' then ((-1)*a.sale_qnty) else a.sale_qnty end) as sale_qty
FROM t_rm_saleflow a
INNER JOIN t_bd_item_info b ON b.item_no=a.item_no
INNER JOIN t_bd_branch_info br ON br.branch_no= SUBSTRING(a.branch_no,1,4)
LEFT JOIN t_bd_item_brand brand ON brand.item_brand=b.item_brand
LEFT JOIN t_rm_saleman sm ON sm.sale_id= a.sale_man
{0}
GROUP BY br.branch_no,br.branch_name,a.sale_man,sm.sale_name,b.item_brand,brand.item_brandname ";
            // The template's only braces are {0}, which string.Format replaces with the full WHERE
            // clause.
            return string.Format(sqlTemple, CommissionWhere(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
        }

        /// <summary>
        /// 条件同类别业务员提成：流水 a（只取 A/B）、商品 b，门店权限按授权门店，启用价格权限时按品牌/类别数据权限
        /// </summary>
        internal string CommissionWhere(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Starting with a sell-way filter limits the report to sales and returns, so gifts and
            // other ways never count. It also lets every later condition begin with AND.
            StringBuilder where = new StringBuilder(" WHERE ( a.sell_way = 'A' or a.sell_way = 'B')");
            // Compares the full timestamp, so the end bound's time of day matters, for example D
            // 23:59:59 or the supplied time.
            if (HasCondition(conditions, "beginDate")) where.Append(" AND a.oper_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) where.Append(" AND a.oper_date <= @endDate ");
            // The whole branch_no is matched as a prefix because GetParams appends '%'.
            if (HasCondition(conditions, "branch_no")) where.Append(" AND a.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "sale_man")) where.Append(" AND a.sale_man LIKE @sale_man");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND b.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND b.item_brand LIKE @item_brand");

            // The grant string is placed unquoted inside IN(...), so it has to already be a SQL
            // value list.
            string branchfilter = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The restriction is skipped for operator "1001" and for branch "0000" without an area
            // login, which therefore sees every branch. An empty grant gives no rows.
            if (currentOperId != "1001" && (currentBranchNo != "0000" || isAreaLogin))
            {
                where.Append(string.IsNullOrEmpty(branchfilter) ? " AND 1=2" : " AND left(a.branch_no,4) IN(" + branchfilter + ")");
            }

            // CheckDataGrant runs every time, but its outputs are read only when price data
            // authorization is enabled.
            DataRightType rightType;
            string dataRightCode;
            bool dataGrant = CheckDataGrant(currentOperId, out rightType, out dataRightCode);
            // With authorization on, no grant means no rows. Brand rights match the exact brand
            // when system value brand_one_level_6bit is "1", which defaults to "0" when unset.
            // Otherwise they match the brand's first two or first one characters against the list.
            // Class rights always use the first two or one characters. Example: with 01 in the
            // list, brand 0135 passes the prefix rule. Any other right type adds nothing.
            if (UsePriceDataAuthorization())
            {
                if (!dataGrant)
                {
                    where.Append(" AND 1=2");
                }
                else if (rightType == DataRightType.Brand)
                {
                    where.AppendFormat(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1"
                        ? " AND (b.item_brand IN({0})) " : " AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightCode);
                }
                else if (rightType == DataRightType.Class)
                {
                    where.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightCode);
                }
            }
            return where.ToString();
        }

        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        protected override string GetDefaultSort()
        {
            return "sale_man";
        }

        /// <summary>
        /// Adds each parameter under the same trimmed-non-empty test as HasCondition, so every name
        /// CommissionWhere can reference is present exactly when it is used.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date;
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date;
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    // An end day of today or later uses the supplied time when one is given.
                    // Otherwise day D becomes D 23:59:59.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                    }
                }

                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man")
                && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            // The class and brand codes get a trailing '%' for the prefix LIKE in CommissionWhere.
            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }

        /// <summary>
        /// Total-row columns, using the select's aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }
    /// <summary>
    /// Property names match the query's aliases. dpfm_amt holds the commission, and item_brandname
    /// is null when the brand has no record.
    /// </summary>
    public class RptSalemanCommissionsBrandDTO : BaseReportDTO
    {

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string sale_man { get; set; }

        public string sale_name { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public decimal? sale_qty { get; set; }

        public decimal? sale_money { get; set; }

        public decimal? dpfm_amt { get; set; }


    }
}
