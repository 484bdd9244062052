/*
 * Builds the SQL text and the SQL parameters for a report that sums, per branch and item, the
 * luggage quantity still held (limit_qty minus real_qty) and values it at a cost price.
 * GetSqlString picks one of two query templates, assembles a WHERE clause from the optional
 * conditions, from the operator's branch grant and from brand or category data rights, and formats
 * it into the template's {0} slot. GetParams reads the same condition keys and supplies a value
 * for every @placeholder that GetSqlString may emit, so the two methods must stay in step key for
 * key.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptLuggageQuerySumAppService : BaseReportAppService<RptLuggageQuerySumDTO>
    {


        /// <summary>
        /// Returns the full report query. Filter placeholders are added only for non-blank
        /// conditions, while branch and data-right restrictions are concatenated as literal SQL
        /// from grant lookups.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            
            // The remaining quantity is SUM(limit_qty) minus the summed real_qty, which counts as
            // 0 when every real_qty is NULL. For example, limit 10 and real 4 gives 6, and 6 ×
            // cost gives cost_amt. Cost is the branch stock average cost, falling back to the
            // price row of the branch whose number is the first four characters of branch_no. Both
            // cost columns are in GROUP BY, so differing costs give separate rows. HAVING drops
            // rows whose remainder is 0, negative or NULL.
            string sqlTemplate = @" 
            SELECT 
                         t_bd_branch_info.branch_no, 
                         t_bd_branch_info.branch_name as branch_name,
                         t_bd_item_info.item_no,       
                         (sum(t_rm_tend_luggage_info.limit_qty) - isnull(sum(t_rm_tend_luggage_info.real_qty), 0) ) as limit_qty,   
                         isnull(t_im_branch_stock.avg_cost,t_pc_branch_price.cost_price) as cost_price,
                         ((sum(t_rm_tend_luggage_info.limit_qty) - isnull(sum(t_rm_tend_luggage_info.real_qty), 0) ) * isnull(t_im_branch_stock.avg_cost,t_pc_branch_price.cost_price)) AS cost_amt,
                         t_bd_item_info.item_name,  
                         t_bd_item_info.item_subno, 
                         t_bd_item_info.item_clsno,
                         t_bd_item_cls.item_clsname  as item_clsname,
                         t_bd_item_info.item_brand,
                         t_bd_item_brand.item_brandname  as item_brandname,
                         t_bd_item_info.unit_no
            FROM t_rm_tend_luggage_info  
            left join t_bd_item_info  on (t_rm_tend_luggage_info.item_no = t_bd_item_info.item_no)
            LEFT JOIN t_bd_branch_info ON t_rm_tend_luggage_info.branch_no = t_bd_branch_info.branch_no            
            LEFT JOIN t_bd_item_cls ON t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno
            LEFT JOIN t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
            LEFT JOIN t_im_branch_stock ON t_rm_tend_luggage_info.branch_no = t_im_branch_stock.branch_no and t_rm_tend_luggage_info.item_no=t_im_branch_stock.item_no
            LEFT JOIN t_pc_branch_price ON LEFT(t_rm_tend_luggage_info.branch_no,4) = t_pc_branch_price.branch_no and t_rm_tend_luggage_info.item_no = t_pc_branch_price.item_no
            {0}
            group by      t_bd_branch_info.branch_no,     
                          t_bd_branch_info.branch_name,
                          t_bd_item_info.item_no,
                          t_bd_item_info.item_name,  
                          t_bd_item_info.item_subno, 
                          t_bd_item_info.item_clsno, 
                          t_bd_item_cls.item_clsname,                   
                          t_bd_item_info.item_brand, 
                          t_bd_item_brand.item_brandname,
                          t_bd_item_info.unit_no,
                          t_im_branch_stock.avg_cost,       
                          t_pc_branch_price.cost_price            
            having (sum(t_rm_tend_luggage_info.limit_qty) - isnull(sum(t_rm_tend_luggage_info.real_qty), 0) )>0";

            //单品查询要考虑组合拆分物料，其成本取对应组合商品的成本
            if (isWT)
            {
                // Same shape as the default query, plus cs, which maps a split item to its
                // combination item when that item has combine_sta '4'. s1 and p1 fetch that
                // combination item's cost at the same branch and at the four-character price
                // branch. When cs matches, cost_price and cost_amt use that cost instead. Because
                // cs columns are grouped, an item listed under several such combinations yields
                // one row per combination, each with the full remaining quantity.
                sqlTemplate = @"
SELECT  t_bd_branch_info.branch_no ,
        t_bd_branch_info.branch_name AS branch_name ,
        t_bd_item_info.item_no ,
        ( SUM(t_rm_tend_luggage_info.limit_qty)
          - ISNULL(SUM(t_rm_tend_luggage_info.real_qty), 0) ) AS limit_qty ,
        CASE WHEN cs.comb_item_no IS NOT NULL
             THEN ISNULL(s1.avg_cost, p1.cost_price)
             ELSE ISNULL(t_im_branch_stock.avg_cost,
                         t_pc_branch_price.cost_price)
        END AS cost_price ,
        ( ( SUM(t_rm_tend_luggage_info.limit_qty)
            - ISNULL(SUM(t_rm_tend_luggage_info.real_qty), 0) )
          * ( CASE WHEN cs.comb_item_no IS NOT NULL
                   THEN ISNULL(s1.avg_cost, p1.cost_price)
                   ELSE ISNULL(t_im_branch_stock.avg_cost,
                               t_pc_branch_price.cost_price)
              END ) ) AS cost_amt ,
        t_bd_item_info.item_name ,
        t_bd_item_info.item_subno ,
        t_bd_item_info.item_clsno ,
        t_bd_item_cls.item_clsname AS item_clsname ,
        t_bd_item_info.item_brand ,
        t_bd_item_brand.item_brandname AS item_brandname ,
        t_bd_item_info.unit_no
FROM    t_rm_tend_luggage_info
        LEFT JOIN t_bd_item_info ON ( t_rm_tend_luggage_info.item_no = t_bd_item_info.item_no )
        LEFT JOIN t_bd_branch_info ON t_rm_tend_luggage_info.branch_no = t_bd_branch_info.branch_no
        LEFT JOIN t_bd_item_cls ON t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno
        LEFT JOIN t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
        LEFT JOIN t_im_branch_stock ON t_rm_tend_luggage_info.branch_no = t_im_branch_stock.branch_no
                                       AND t_rm_tend_luggage_info.item_no = t_im_branch_stock.item_no
        LEFT JOIN t_pc_branch_price ON LEFT(t_rm_tend_luggage_info.branch_no,
                                            4) = t_pc_branch_price.branch_no
                                       AND t_rm_tend_luggage_info.item_no = t_pc_branch_price.item_no
        LEFT JOIN ( SELECT  c.comb_item_no ,
                            c.item_no
                    FROM    t_bd_item_combsplit c
                            INNER JOIN t_bd_item_info i ON c.comb_item_no = i.item_no
                                                           AND i.combine_sta = '4'
                  ) cs ON t_rm_tend_luggage_info.item_no = cs.item_no
        LEFT JOIN t_im_branch_stock s1 ON s1.item_no = cs.comb_item_no
                                          AND s1.branch_no = t_rm_tend_luggage_info.branch_no
        LEFT JOIN t_pc_branch_price p1 ON p1.item_no = cs.comb_item_no
                                          AND p1.branch_no = LEFT(t_rm_tend_luggage_info.branch_no,
                                                              4)
{0}
GROUP BY t_bd_branch_info.branch_no ,
        t_bd_branch_info.branch_name ,
        t_bd_item_info.item_no ,
        t_bd_item_info.item_name ,
        t_bd_item_info.item_subno ,
        t_bd_item_info.item_clsno ,
        t_bd_item_cls.item_clsname ,
        t_bd_item_info.item_brand ,
        t_bd_item_brand.item_brandname ,
        t_bd_item_info.unit_no ,
        t_im_branch_stock.avg_cost ,
        t_pc_branch_price.cost_price ,
        cs.comb_item_no ,
        cs.item_no ,
        s1.avg_cost ,
        p1.cost_price
HAVING  ( SUM(t_rm_tend_luggage_info.limit_qty)
          - ISNULL(SUM(t_rm_tend_luggage_info.real_qty), 0) ) > 0
";
            }

            // The fixed sell_way 'A' clause means the builder is never empty, so a WHERE is always
            // produced.
            StringBuilder whereBuilder = new StringBuilder();
            whereBuilder.Append(" AND t_rm_tend_luggage_info.sell_way='A' ");
            // Each optional filter is added only when the key exists and its trimmed value is
            // non-blank. GetParams applies the identical test, so every placeholder written here
            // gets a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty((conditions["beginDate"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_rm_tend_luggage_info.oper_date >= @beginDate ");

            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty((conditions["endDate"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_rm_tend_luggage_info.oper_date <= @endDate ");

            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty((conditions["flow_no"].ToObject<string>()).Trim()))
            {
                // LIKE is combined with the trailing % that GetParams appends, making this a
                // prefix match. For example, "01" becomes "01%".
                whereBuilder.Append(" AND t_rm_tend_luggage_info.flow_no LIKE @flow_no");

            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty((conditions["oper_id"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_rm_tend_luggage_info.oper_id LIKE @oper_id");

            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty((conditions["branch_no"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_rm_tend_luggage_info.branch_no LIKE @branch_no");

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty((conditions["item_no"].ToObject<string>()).Trim()))
            {
                // Item filters use t_bd_item_info columns, so luggage rows with no matching item
                // record drop out whenever these filters are set.
                whereBuilder.Append(" AND t_bd_item_info.item_no LIKE @item_no");

            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty((conditions["item_clsno"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");

            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty((conditions["item_brand"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");

            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty((conditions["other2"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_rm_tend_luggage_info.other2 LIKE @other2");

            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty((conditions["card_no"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_rm_tend_luggage_info.card_no LIKE @card_no");

            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty((conditions["cust_tel"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_rm_tend_luggage_info.cust_tel LIKE @cust_tel");

            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty((conditions["sell_way"].ToObject<string>()).Trim()))
            {
                // This is ANDed with the fixed sell_way = 'A' clause, so a prefix that does not
                // match 'A' returns no rows.
                whereBuilder.Append(" AND t_rm_tend_luggage_info.sell_way LIKE @sell_way");

            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty((conditions["item_barcode"].ToObject<string>()).Trim()))
            {
                whereBuilder.Append(" AND t_rm_tend_luggage_info.item_barcode LIKE @item_barcode");

            }


            // The grant string is spliced into the SQL verbatim in the branches below, so it must
            // already be valid SQL text, such as quoted values or a comma list.
            string back_grant_branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction at all. Every other operator falls into
            // one of the three branch cases.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(back_grant_branch))
                    {
                        // For a header branch, allowed branches are those whose branch_header
                        // equals the grant plus a trade_type '1' branch equal to it. Otherwise the
                        // four-character branch prefix must equal the grant.
                        if (IsBranchHeader(currentBranchNo))
                            whereBuilder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + back_grant_branch + " or (trade_type = '1' and branch_no =" + back_grant_branch + ") )");
                        else
                            whereBuilder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4)=" + back_grant_branch);
                    }
                    else
                    {
                        // 1=2 is always false, so an operator with no granted branch gets an empty
                        // report instead of an error.
                        whereBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//0000为总部店,如果为总部店长，只能查本区域的门店
                {
                    if (!string.IsNullOrEmpty(back_grant_branch))
                    {
                        // A headquarters operator with area login is limited to the granted branch
                        // list, and branches of trade_type '1' are then excluded even if granted.
                        whereBuilder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4) IN(" + back_grant_branch + ")");
                        whereBuilder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Without area login, headquarters sees only branches whose header is '0000'
                    // and that are not trade_type '1'. The grant's content is not used beyond
                    // being non-empty.
                    if (!string.IsNullOrEmpty(back_grant_branch))
                        whereBuilder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
            }
            //数据权限
            DataRightType grantType;
            string grantCode;

            // Data rights apply only when this switch is on. CheckDataGrant runs either way, but
            // its result matters only inside the need branch.
            bool need = UsePriceDataAuthorization();
            bool grant_flag = CheckDataGrant(currentOperId, out grantType, out grantCode);

            string dataReServer = "";

            if (need)
            {
                if (grant_flag)
                {
                    if (grantType == DataRightType.Brand)
                    {
                        // The system value decides how brand codes in the grant are compared. It
                        // defaults to "0" when unset.
                        dataReServer = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (dataReServer == "1")
                        {
                            // With setting "1", item_brand must appear exactly in grantCode, which
                            // is inserted verbatim as an IN list.
                            whereBuilder.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantCode);

                        }
                        else
                        {
                            // Otherwise, a brand qualifies when its first two or first one
                            // characters appear in the grant list. For example, grant '12' admits
                            // brand "1234".
                            whereBuilder.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantCode);
                        }
                    }
                    else if (grantType == DataRightType.Category)
                    {
                        // Categories always use the one- or two-character prefix rule. A grant
                        // type other than Brand or Category adds no restriction.
                        whereBuilder.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantCode);

                    }
                }
                else
                {
                    // Price data rights are required, but the operator has no grant, so nothing is
                    // returned.
                    whereBuilder.Append(" AND 1=2");
                }
            }

            // The leading 1=1 lets every appended clause begin with AND.
            string whereString = whereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereBuilder.ToString()) : "";
            // string.Format fills {0}, so any literal brace added to either template would need to
            // be doubled.
            string sqlString = string.Format(sqlTemplate, whereString);

            return sqlString;
        }

        /// <summary>
        /// Produces the parameters matching the placeholders GetSqlString emits, using the same key
        /// tests. Text filters become trimmed prefix patterns, and dates get inclusive bounds.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty((conditions["beginDate"].ToObject<string>()).Trim()))
            {

                // The variable named endDate here holds the begin bound. When the value converts
                // to null, a fixed early default stands in, so the lower bound is effectively
                // open.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    endDate = beginDate.Value;
                }
                ret.Add(new SqlParameter("@beginDate", endDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty((conditions["endDate"].ToObject<string>()).Trim()))
            {

                // Without a usable value the upper bound is the fixed far-future default in the
                // next line.
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate1 = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // If the end day is today or later and the caller passed a time, that moment
                    // becomes the cap.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate1 = time.Value;
                    }
                    else
                    {
                        // Any other end day is widened to 23:59:59 of that day, so the <=
                        // comparison includes the whole day.
                        endDate1 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ret.Add(new SqlParameter("@endDate", endDate1));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty((conditions["flow_no"].ToObject<string>()).Trim()))
            {
                // Trimming matches the blank test above, and the trailing % makes the LIKE a
                // prefix search. For example, " F01 " becomes "F01%".
                ret.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty((conditions["branch_no"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty((conditions["oper_id"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty((conditions["item_no"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty((conditions["item_clsno"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty((conditions["item_brand"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty((conditions["other2"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@other2", conditions["other2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty((conditions["card_no"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty((conditions["cust_tel"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@cust_tel", conditions["cust_tel"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty((conditions["sell_way"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty((conditions["item_barcode"].ToObject<string>()).Trim()))
            {
                ret.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            // Conditions that were absent or blank contribute no parameter, just as GetSqlString
            // wrote no placeholder for them.
            return ret;
        }

    
    }

}
