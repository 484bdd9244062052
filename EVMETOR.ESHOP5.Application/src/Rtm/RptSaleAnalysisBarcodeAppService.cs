/*
 * Builds a sales analysis report per branch, item and barcode, with the barcode giving colour and
 * size. GetParams turns the request's conditions into SQL parameters, and GetSqlString builds the
 * SQL text whose WHERE fragments name those parameters. Both methods test each condition key with
 * the same present-and-non-blank check, so a filter added to one must be added to the other in the
 * same way, or the SQL names a parameter that was never supplied. The summed columns, the
 * branch_no grouping and the default sort are supplied to BaseGroupReportAppService through the
 * overrides. Query calls the base Query and can then drop the subtotal rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Sales analysis per branch, item, colour and size, with subtotal rows grouped by branch.
    /// </summary>
    public class RptSaleAnalysisBarcodeAppService : BaseGroupReportAppService<RptSaleAnalysisBarcodeDTO>
    {
        /// <summary>
        /// Each summed column here must match a key in GetSumDictionary so totals and subtotals
        /// agree.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Ten sums, each aliased back to its own column name; pre_amt is the inner query's
            // alias for the summed dct_amount, and stock_qty comes from the joined barcode stock
            // rather than from the daily sums.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,SUM(stock_qty) AS stock_qty";
        }

        /// <summary>
        /// Holds the same ten keys as GetSumSqlString, each mapped to the SUM over the column of
        /// that name; a column added to one method needs a matching entry in the other.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")},
                {"stock_qty",new SumExpression("SUM(stock_qty)")}
            };
        }

        /// <summary>
        /// Subtotals are produced per branch_no; Query below can drop those rows by their branch_no
        /// marker.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // Only one grouping field, so each subtotal covers one branch across all of its items
            // and barcodes.
            var fields = new List<string>() { "branch_no" };
            return fields;
        }

        /// <summary>
        /// A new empty list on each call, so no extra ordering fields are given and a caller that
        /// adds to it does not change later calls.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            var fields = new List<string>();
            return fields;
        }

        /// <summary>
        /// Builds SQL parameters only for conditions that are present and non-blank after trimming;
        /// the query text is expected to use only the parameters that exist. Text filters ending in
        /// '%' are prefix LIKE matches, and the others are exact.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            // Parameters are named, so the order in which they are added does not have to match
            // their order in the SQL text.
            var paralist = new List<SqlParameter>();
            // A blank string is skipped before parsing, so only a non-blank value that still gives
            // no date falls back to 1900-01-01.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var x = conditions["beginDate"].ToObject<DateTime?>();
                // The fallback is set before the parse result is checked and is replaced only when
                // a date came back.
                var replaceDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (x.HasValue)
                {
                    replaceDate = x.Value;
                }
                paralist.Add(new SqlParameter("@beginDate", replaceDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var x = conditions["endDate"].ToObject<DateTime?>();
                // A non-blank end date that gives no date falls back to an open upper bound of
                // 9999-01-01.
                var replaceDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // Worked cases: an end date before today gives 23:59:59 of that day; an end date
                // of today or later gives the caller's time when one is passed, and otherwise
                // 23:59:59 of the date given. DateTime.Now is the server's local clock.
                if (x.HasValue)
                {
                    // For today or a later end date, the caller's time is used as the cutoff when
                    // one is given, so the range stops at that moment instead of the end of the
                    // day.
                    if (DateTime.Compare(x.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        replaceDate = time.Value;
                    }
                    else
                    {
                        // Stretches a date-only value to the last second of that day, e.g.
                        // 2020-05-03 becomes 2020-05-03 23:59:59.
                        replaceDate = x.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // Added whenever the endDate condition is non-blank, even when the fallback date
                // is used.
                paralist.Add(new SqlParameter("@endDate", replaceDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A char is appended to the trimmed text, so a branch of "01" becomes "01%" and
                // under LIKE matches every branch number that starts with 01.
                paralist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + '%'));
            }
            // Read once and shared by the class and brand filters. "1" passes their values
            // unchanged, without a '%' suffix.
            string stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            // Unless the setting is "1", a class of "05" becomes "05%" and matches every class
            // number that starts with 05; GetSqlString uses LIKE in both cases.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    paralist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {

                    paralist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
                }
            }
            // The brand setting is read only when a brand filter is actually present.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When set to "1", brand is matched exactly even in single-select mode;
                // multi-select takes precedence over this setting.
                string classValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    if (classValue == "1")
                    {
                        paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        paralist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
                    }

                }

            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The condition key and the parameter name differ: divOrganizationType is sent as
                // @trade_type.
                paralist.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            // Passed without a wildcard, so the LIKE in the SQL behaves as an equality test unless
            // the value itself contains LIKE wildcards.
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            // Item number and sub-number are prefix matches; the item number filters the daily
            // rows before grouping, and the sub-number filters the item table after.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }
            // Prefix match that GetSqlString compares with ISNULL(bi.branch_clsno,''), so branches
            // with no class number match only a blank prefix, which is never sent.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }

            // Called again at the end of the method; both calls receive the same conditions and
            // list.
            FilterExactQueryFields(conditions, paralist);
            //商品独有的查询条件
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // The barcode prefix filters the daily sales rows before they are grouped, not the
                // joined barcode table.
                paralist.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season, colour and size are matched exactly, while barcode, year and online year
                // are prefix matches.
                paralist.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Colour and size are compared with the barcode table's columns, so they restrict the
            // report to those barcodes of an item.
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            // The counter is compared with counter_id from the branch price row, which is joined
            // on the first four characters of the sales branch number.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paralist.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            }
            FilterExactQueryFields(conditions, paralist);
            return paralist;
        }

        protected override string GetDefaultSort()
        {
            // These four columns all appear in the query's output: branch_no and item_no through
            // e.*, and color_id and size_id from the colour and size joins.
            return "branch_no,item_no,color_id,size_id";
        }

        /// <summary>
        /// 行查询：同不分门店的条码报表（RptSaleAnalysisBarcodeNoBranch），再按门店分开；
        /// {0} 为日汇总（按门店+商品+条码合计前）的条件，{1} 为供应商名称，{2} 为合计后的商品与权限条件
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query e sums t_rm_daysum per branch, item and barcode after {0} has
            // filtered the daily rows; sum_qty is sale minus return plus gift quantity, while
            // sum_amt is sale minus return amount, leaving gifts out. The inner joins drop rows
            // whose barcode or item is not found. Tax split example: sum_amt 113 with sale_tax
            // 0.13 gives not_tax_amt 100 and tax_amt 13. real_sale_price falls back to the list
            // price when sum_qty is 0, which avoids dividing by zero.
            string sqlTemplate = @"select f.branch_clsno,f.branch_clsname,bi.branch_name,
                b.item_name as item_name, 
                b.item_subname,   
                b.unit_no,   
                b.item_size,
                b.item_clsno as item_clsno,
                c.item_clsname,
                b.item_brand,
				b.year_no,b.season_no,sn.season_name, CONVERT(VARCHAR(15), b.newprod_tiem, 23) AS newprod_tiem,
				(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta,
                d.item_brandname,
                b.sale_price AS sale_branch_price,
                b.main_supcust, 
                cc.color_id,cc.color_name,
                sc.size_id,sc.size_name,
                b.item_subno,   
                 {1} as sup_name,
                round(isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0),4) as not_tax_amt,
                round(e.sum_amt - (isnull(e.sum_amt/(1 + isnull(b.sale_tax,0)),0)),4) as tax_amt,
                b.sale_tax  , h.stock_qty, 
                b.sale_price * e.sum_qty as ori_sale_amt,
                case when e.sum_qty = 0 then b.sale_price else round(e.sum_amt / e.sum_qty, 4) end as real_sale_price,   
                e.*
                FROM (
                select a.branch_no,a.item_no,a.item_barcode,
                round(sum(a.sale_qty),4) as sale_qty,   
                round(sum(a.sale_amt),4) as sale_amt,
                round(sum(a.ret_qty),4) as ret_qty, 
                round(sum(a.ret_amt),4) as ret_amt,   
                round(sum(a.giv_qty),4) as giv_qty,   
                round(sum(a.giv_amt) ,4) as giv_amt,  
                round(sum(a.dct_amount),4) as pre_amt,
                round(sum(a.sale_qty)-sum(a.ret_qty) +sum(a.giv_qty),4) as sum_qty,
                round(sum(a.sale_amt)-sum(a.ret_amt),4) as sum_amt
                from t_rm_daysum a 
                left join t_pc_branch_price g on g.branch_no = left(a.branch_no,4) and g.item_no=a.item_no
                {0} 
                group by a.branch_no,a.item_no,a.item_barcode )e  
                inner join t_bd_item_barcode bc ON bc.item_no= e.item_no AND bc.item_barcode=e.item_barcode
				inner join t_bd_item_info b on b.item_no = bc.item_no 
                left join t_bd_branch_info bi on bi.branch_no = e.branch_no
                left join t_bd_branch_area f on f.branch_clsno = bi.branch_clsno
                left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                left join t_bd_item_brand d on b.item_brand=d.item_brand
                left join t_bd_season_code sn  ON sn.season_id=b.season_no
                left join t_bd_color_code cc ON  cc.color_id=bc.color_id 				
				left join t_bd_size_code sc ON sc.size_id=bc.size_id
				left join (select branch_no,item_no,item_barcode, sum(stock_qty) as stock_qty  from t_im_barcode_stock
				group by branch_no,item_no,item_barcode) h  on e.branch_no=h.branch_no and e.item_no=h.item_no  and e.item_barcode=h.item_barcode
                {2}";
            // These fragments go into {0} because they name the aliases a and g, which exist only
            // inside the inner grouped query.
            StringBuilder sbCondition = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.oper_date >= @beginDate ");
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.oper_date <= @endDate ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.branch_no LIKE @branch_no");
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.item_no LIKE @item_no");
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
                sbCondition.Append(" AND a.item_barcode LIKE @item_barcode");
            // Filtering on the branch price row here means daily rows with no price row for their
            // branch and item are excluded whenever a counter is requested.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
                sbCondition.Append(" AND  g.counter_id = @rm_counter ");

            // These fragments go into {2} because they name the outer aliases e, b, bc and bi,
            // which are only visible after the grouping and joins.
            StringBuilder sbCondition2 = new StringBuilder();
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND ISNULL(bi.branch_clsno,'') LIKE @branch_clsno");
            // Compares the first four characters of the report branch with branches of the
            // requested trade type, so sub-branches are included through their four-character
            // parent number.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND LEFT(ISNULL(e.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.item_subno LIKE @item_subno");
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.combine_sta LIKE @combine_sta");
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND  (b.year_no like @year_no)");
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND  (b.season_no = @season_id)");
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND  (bc.color_id = @color_id)");
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND  (bc.size_id = @size_id)");
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND CONVERT(VARCHAR(15), b.newprod_tiem, 23) like @online_year");
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.main_supcust LIKE @supcust_no");
            // 类别与品牌：GetParams 已按设置决定是否加 %（多选时为原值）
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.item_clsno LIKE @item_clsno");
            // With many-select on, or the brand setting "1", the value has no '%' and this LIKE
            // acts as an exact match.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                sbCondition2.Append(" AND b.item_brand LIKE @item_brand");
            // The access-rights text is appended after all filters, with e.branch_no as the branch
            // column and b as the item alias; if it is not empty, it alone is enough to give the
            // outer query a WHERE clause.
            sbCondition2.Append(new RptProfitAnalysisBranchNoGroupAppService().GrantWhere("e.branch_no", "b", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));

            // WHERE 1=1 lets every fragment begin with AND; an empty builder yields no WHERE
            // clause at all.
            string strCondition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition) : "";
            string strCondition2 = sbCondition2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition2) : "";
            // Branch "0000" always sees supplier names, and because of the short-circuit
            // BranchService is not called for it; any other branch sees them only when its setting
            // returns "1".
            bool supVisible = currentBranchNo == "0000" || new BranchService().GetIsSupVisible(currentBranchNo) == "1";
            // Arguments fill {0}, {1} and {2} in order; when suppliers are hidden, the literal
            // '****' replaces the supplier-name function in every row.
            return string.Format(sqlTemplate, strCondition, supVisible ? "dbo.fn_get_sup_name(b.main_supcust, 'S')" : "'****'", strCondition2);
        }

        //自己重写查询分页方法
        public override List<RptSaleAnalysisBarcodeDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort,
          bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {

            // All paging, sorting and grouping is done by the base class; the filtering below
            // works only on the list it returns.
            var result = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // A missing or null hasSum counts as "1", so subtotals are kept by default; only an
            // explicit value other than "1" removes them.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            // Removal is done in place on the returned list, so no second query is run when
            // subtotals are turned off.
            if (!hasSum)
            {
                // Subtotal rows carry the marker "小计" inside branch_no; rows with a null branch_no
                // are always kept.
                result.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
            }
            // The same list object returned by the base Query, with any subtotal rows removed.
            return result;
        }
    }

}
