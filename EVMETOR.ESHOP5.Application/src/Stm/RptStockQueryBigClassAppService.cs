/*
 * Builds the pieces of a stock report that groups by item class: the WHERE predicates, the summed
 * columns and the sort column. GetSqlCondtions turns each non-blank filter in the conditions
 * dictionary into a SQL predicate string. Most predicates use named parameters, and a few put
 * their values straight into the text. It then narrows branches by branch class and by the
 * operator's granted branches, ending with an IN list on the first four characters of a.branch_no.
 * If any branch narrowing comes out empty, it clears the list, sets hasDataGrant to false and
 * returns early. The predicates use aliases a, b and c, so the query that receives them must use
 * those aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryBigClassAppService : BaseReportAppService<RptStockQueryBigClassDTO>
    {
        /// <summary>
        /// 系统设置
        /// </summary>
        private ISysSettingService _sysSetSrv = new SysSettingService();

        /// <summary>
        /// 获取Sql查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            // The "stock_quey_many_sel" setting is read with a default of "0" and is read again on
            // each call. When it is "1", item_clsno and item_brand switch from a single LIKE match
            // to a semicolon-separated IN list.
            bool isChoice = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";

            // branchList is loaded only when a branch class filter is given. grantBranchList
            // collects the branch numbers from that filter and is later intersected with the
            // operator's grants.
            List<t_bd_branch_info> branchList = null;
            List<string> grantBranchList = new List<string>();
            List<string> result = new List<string>();

            // Each text filter adds its predicate only when the key is present and the trimmed
            // value is non-empty. The value is bound through the named parameter, so any wildcard
            // depends on how that parameter is built.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add("a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add("a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                result.Add("b.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                result.Add("b.item_subno LIKE @item_subno");
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                result.Add("b.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                result.Add("b.item_supcust LIKE @item_supcust");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                result.Add("b.item_name LIKE @item_name");
            }

            // stock_more and stock_less are written into the SQL as numbers instead of being
            // bound. A value that fails decimal.TryParse is dropped with no error: "10" gives
            // "a.stock_qty > 10", while "abc" adds nothing.
            if (conditions.ContainsKey("stock_more"))
            {
                string stockMoreStr = conditions["stock_more"].ToString().Trim();
                if (stockMoreStr.Length > 0)
                {
                    decimal stockMore = 0;
                    if (decimal.TryParse(stockMoreStr, out stockMore))
                    {
                        result.Add(string.Format("a.stock_qty > {0}", stockMore));
                    }
                }
            }

            if (conditions.ContainsKey("stock_less"))
            {
                string stockLessStr = conditions["stock_less"].ToString().Trim();
                if (stockLessStr.Length > 0)
                {
                    decimal stockLess = 0;
                    if (decimal.TryParse(stockLessStr, out stockLess))
                    {
                        result.Add(string.Format("a.stock_qty < {0}", stockLess));
                    }
                }
            }

            // GetParams supplies @rm_counter with a trailing "%", so this is a prefix match.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                result.Add("c.counter_id LIKE @rm_counter");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                result.Add("b.year_no LIKE @year_no");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Unlike most text filters, this one uses equality, so the season code must match
                // exactly.
                result.Add("b.season_no = @season_id");
            }
            // Only a flag that is present and true adds this filter, which drops rows with zero
            // stock. An absent or false flag keeps them.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                result.Add("a.stock_qty <> 0");
            }
            // The sale_flag filter applies only when obsolete_item is present and false. When the
            // key is absent, nothing is filtered.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                result.Add("c.sale_flag <> '2'");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 23 formats the date as yyyy-mm-dd, so @online_year has to be a full date
                // in that form, not just a year.
                result.Add("CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year");
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // Here and in the next filter, the condition key differs from the parameter name:
                // fabric_id binds @fabric_no and pricefea_id binds @price_property. The bound
                // parameters must carry those latter names.
                result.Add("b.fabric_no = @fabric_no");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                result.Add("b.price_property = @price_property");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                result.Add("b.age_id = @age_id");
            }
            if (conditions.ContainsKey("item_clsno"))
            {
                string item_clsno = conditions["item_clsno"].ToString().Trim();
                if (item_clsno.Length > 0)
                {
                    // In multi-select mode the value is split on ';', and each code is quoted with
                    // any single quote doubled. For example, "01;0'2" becomes "b.item_clsno IN
                    // ('01','0''2')". Otherwise a LIKE against @item_clsno is used.
                    if (isChoice)
                    {
                        string[] clsNoArr = item_clsno.Split(';');
                        item_clsno = string.Join(",", clsNoArr.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        result.Add(string.Format("b.item_clsno IN ({0})", item_clsno));
                    }
                    else
                    {
                        result.Add("b.item_clsno LIKE @item_clsno");
                    }
                }
            }

            if (conditions.ContainsKey("item_brand"))
            {
                string item_brand = conditions["item_brand"].ToString().Trim();
                if (item_brand.Length > 0)
                {
                    // Brand codes get the same multi-select handling as item_clsno.
                    if (isChoice)
                    {
                        string[] clsNoArr = item_brand.Split(';');
                        item_brand = string.Join(",", clsNoArr.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        result.Add(string.Format("b.item_brand IN ({0})", item_brand));
                    }
                    else
                    {
                        result.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }

            // Branch class narrows the set of branches before grants are applied. By default it is
            // a prefix match, so "01" matches branches in class "0101". It becomes exact only when
            // exactFields contains "branch_clsno".
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                List<string> exactField = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactField = conditions["exactFields"].ToObject<List<string>>();
                }

                if (branchList == null)
                    branchList = GetBranchInfo();

                string clsNo = conditions["branch_clsno"].ToString().Trim();

                List<string> branchNos = new List<string>();

                if (exactField.Contains("branch_clsno"))
                {
                    // 精确匹配全编码
                    branchNos = branchList.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                }
                else
                {
                    // 按一级分类匹配编码
                    branchNos = branchList.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                }

                // If no branch is in the class, no row can match, and the caller learns this
                // through hasDataGrant. This method never sets hasDataGrant to true, so the
                // caller's starting value stands otherwise.
                if (branchNos.Count == 0)
                {
                    result.Clear();
                    hasDataGrant = false;
                    return result;
                }

                grantBranchList.AddRange(branchNos);
            }


            // A null list is treated as no grant restriction, while an empty list means the
            // operator may see no branch.
            List<string> branchNo = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (branchNo != null)
            {
                if (branchNo.Count == 0)
                {
                    result.Clear();
                    hasDataGrant = false;
                    return result;
                }

                // If the class filter produced branches, only those that are also granted remain:
                // {A,B} with grants {B,C} gives {B}. With no class filter, the grant list is used
                // as it is.
                grantBranchList = grantBranchList.Count > 0 ? grantBranchList.Intersect(branchNo).ToList() : branchNo;
                if (grantBranchList.Count == 0)
                {
                    result.Clear();
                    hasDataGrant = false;
                    return result;
                }
            }

            // The IN list is compared with the first four characters of a.branch_no, so only
            // four-character entries can match. If there is no class filter and no grant
            // restriction, no branch predicate is added.
            if (grantBranchList.Count > 0)
            {
                string branchList_IN = string.Join(",", grantBranchList.Select(b => string.Format("'{0}'", b)));
                result.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", branchList_IN));
            }

            return result;
        }

        /// <summary>
        /// Returns the aggregate column list for the totals. The DTO's stock_cost_per and
        /// stock_sale_per are not summed here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }

        /// <summary>
        /// Item class code is the fallback sort column handed to the base report service.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }
}
