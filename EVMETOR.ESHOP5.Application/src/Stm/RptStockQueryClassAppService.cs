/*
 * Builds the filters for the stock report grouped by item class. GetSqlCondtions turns the posted
 * form conditions into SQL WHERE fragments and checks whether the user may see any branch at all.
 * GetParams builds the matching SqlParameter list from the same conditions. The two must stay in
 * step, since most fragments name an @parameter that only GetParams supplies, usually with a
 * trailing '%' for prefix matching. The stock_quey_many_sel setting is read in both methods and
 * switches the class and brand filters between prefix LIKE and semicolon-separated IN lists.
 * GetSumSqlString and GetDefaultSort give the totals columns and the default order.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryClassAppService : BaseReportAppService<RptStockQueryClassDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Returns one WHERE fragment per filled-in condition; blank or whitespace values add
        /// nothing, so an absent field and an empty one act the same. When branch rights and the
        /// branch class filter leave no branch, it clears the list, sets hasDataGrant to false and
        /// returns at once; otherwise hasDataGrant keeps the value the caller passed in. An empty
        /// result alone is therefore ambiguous, and the caller must read the flag to tell "no
        /// filters" from "no data allowed".
        /// </summary>
        private List<string> GetSqlCondtions(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            // GetParams reads this setting again on its own, and both reads must agree, or the
            // class and brand fragments and their parameters stop matching.
            var isMultiSel = this._sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1"; //是否启用分类栏位的级联选择
            // Branch master rows, loaded only when the branch class filter needs them.
            List<t_bd_branch_info> branchInfos = null;
            // Branch codes collected from the branch class filter, later narrowed by the user's
            // granted branches and written into the final IN list.
            List<string> branches = new List<string>();
            List<string> wheres = new List<string>();
            if (conditions.ContainsKey("branch_no"))
            {
                if (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    // The text filters below only name a parameter, which GetParams binds with a
                    // trailing '%', so entering 'A1' matches every value starting with 'A1'. Any
                    // fragment added here needs its parameter added under the same test in
                    // GetParams, or SQL Server rejects the query for an undeclared variable.
                    wheres.Add("a.branch_no LIKE @branch_no");
                }
            }
            if (conditions.ContainsKey("item_no"))
            {
                if (!string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    wheres.Add("a.item_no LIKE @item_no");
                }
            }
            if (conditions.ContainsKey("supcust_no"))
            {
                if (!string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    // The supcust_no key filters b.main_supcust; GetParams unwraps a value written
                    // in brackets into one exact code.
                    wheres.Add("b.main_supcust LIKE @supcust_no");
                }
            }
            if (conditions.ContainsKey("item_subno"))
            {
                if (!string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                {
                    wheres.Add("b.item_subno LIKE @item_subno");
                }
            }
            if (conditions.ContainsKey("item_rem"))
            {
                if (!string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
                {
                    wheres.Add("b.item_rem LIKE @item_rem");
                }
            }
            if (conditions.ContainsKey("item_supcust"))
            {
                if (!string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
                {
                    wheres.Add("b.item_supcust LIKE @item_supcust");
                }
            }
            if (conditions.ContainsKey("item_name"))
            {
                if (!string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
                {
                    wheres.Add("b.item_name LIKE @item_name");
                }
            }
            if (conditions.ContainsKey("stock_more"))
            {
                var strLess = conditions["stock_more"].ToString().Trim();
                if (strLess.Length > 0)
                {
                    decimal lessNumber = 0;
                    if (decimal.TryParse(strLess, out lessNumber))
                    {
                        // The parsed number is written straight into the SQL text, and text that
                        // does not parse is ignored: '10' gives "a.stock_qty > 10", while 'ten'
                        // adds nothing.
                        wheres.Add(string.Format("a.stock_qty > {0}", lessNumber));
                    }
                }
            }
            if (conditions.ContainsKey("stock_less"))
            {
                var strLess = conditions["stock_less"].ToString().Trim();
                if (strLess.Length > 0)
                {
                    decimal lessNumber = 0;
                    if (decimal.TryParse(strLess, out lessNumber))
                    {
                        // Both bounds are exclusive, so stock_more 5 with stock_less 20 keeps only
                        // quantities strictly between them.
                        wheres.Add(string.Format("a.stock_qty < {0}", lessNumber));
                    }
                }
            }
            if (conditions.ContainsKey("rm_counter"))
            {
                if (!string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
                {
                    // The condition names @rm_counter, which GetParams adds with a trailing "%".
                    wheres.Add("c.counter_id LIKE @rm_counter");
                }
            }
            if (conditions.ContainsKey("year_no"))
            {
                if (!string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                {
                    wheres.Add("b.year_no LIKE @year_no");
                }
            }
            if (conditions.ContainsKey("season_id"))
            {
                if (!string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    // Matched with '=', and GetParams binds this value without '%'.
                    wheres.Add("b.season_no = @season_id");
                }
            }
            if (conditions.ContainsKey("only_validStock"))
            {
                var only_validStock = conditions["only_validStock"].ToObject<bool>();
                if (only_validStock)
                {
                    // Drops only zero rows; negative stock still appears.
                    wheres.Add("a.stock_qty <> 0");
                }
            }
            if (conditions.ContainsKey("obsolete_item"))
            {
                var obsolete_item = conditions["obsolete_item"].ToObject<bool>();
                if (!obsolete_item)
                {
                    // Obsolete items are excluded unless the flag is true; with the key absent
                    // they stay included.
                    wheres.Add("c.sale_flag <> '2'");
                }
            }
            if (conditions.ContainsKey("online_year"))
            {
                if (!string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                {
                    // Style 23 renders the date as yyyy-mm-dd, so the value must be a whole day in
                    // that form; a value holding only a year never matches.
                    wheres.Add("CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year");
                }
            }
            if (conditions.ContainsKey("fabric_id"))
            {
                if (!string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
                {
                    // The fabric_id key binds as @fabric_no, and pricefea_id below binds as
                    // @price_property; GetParams uses the same renaming.
                    wheres.Add("b.fabric_no = @fabric_no");
                }
            }
            if (conditions.ContainsKey("pricefea_id"))
            {
                if (!string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                {
                    wheres.Add("b.price_property = @price_property");
                }
            }
            if (conditions.ContainsKey("age_id"))
            {
                if (!string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                {
                    wheres.Add("b.age_id = @age_id");
                }
            }
            if (conditions.ContainsKey("item_clsno"))
            {
                var itemClasNo = ((JToken)conditions["item_clsno"]).ToString().Trim();
                if (itemClasNo.Length > 0)
                {
                    if (isMultiSel)
                    {
                        // Multi-select sends codes separated by ';', and they are inlined as a
                        // quoted list with single quotes doubled: '01;0203' becomes b.item_clsno
                        // IN ('01','0203'). Each code then matches exactly, with no prefix
                        // matching.
                        var array = itemClasNo.Split(new char[] { ';' });
                        itemClasNo = string.Join(",", array.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        wheres.Add(string.Format("b.item_clsno IN ({0})", itemClasNo));
                    }
                    else
                    {
                        // Single-select uses a prefix LIKE, so a parent class code also takes in
                        // every class whose code begins with it.
                        wheres.Add("b.item_clsno LIKE @item_clsno");
                    }
                }
            }
            if (conditions.ContainsKey("item_brand"))
            {
                var itemBrand = ((JToken)conditions["item_brand"]).ToString().Trim();
                if (itemBrand.Length > 0)
                {
                    // Brand follows the same multi-select rule as class. In single-select mode
                    // GetParams leaves out the '%' when brand_one_level_6bit is '1', which turns
                    // this LIKE into an exact match.
                    if (isMultiSel)
                    {
                        var array = itemBrand.Split(new char[] { ';' });
                        itemBrand = string.Join(",", array.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        wheres.Add(string.Format("b.item_brand IN ({0})", itemBrand));
                    }
                    else
                    {
                        wheres.Add("b.item_brand LIKE @item_brand");
                    }
                }
            }
            if (conditions.ContainsKey("branch_clsno"))
            {
                if (!string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                {
                    List<string> clsBranches = new List<string>();
                    List<string> exactFieldNames = new List<string>();
                    // exactFields lists the condition names the form wants matched exactly; only
                    // the branch_clsno entry is checked here.
                    if (conditions.ContainsKey("exactFields"))
                    {
                        exactFieldNames = conditions["exactFields"].ToObject<List<string>>();
                    }
                    if (branchInfos == null)
                    {
                        branchInfos = this.GetBranchInfo();
                    }
                    string clsNo = ((JToken)conditions["branch_clsno"]).ToString().Trim();
                    // Exact mode keeps branches whose class equals the code. Otherwise every class
                    // starting with it counts, so '01' also takes in '0101'.
                    if (exactFieldNames.Contains("branch_clsno"))
                    {
                        //精确匹配
                        clsBranches = branchInfos.Where(b => b.branch_clsno == clsNo).Select(b => b.branch_no).ToList();
                    }
                    else
                    {
                        //模糊匹配
                        clsBranches = branchInfos.Where(b => b.branch_clsno.StartsWith(clsNo)).Select(b => b.branch_no).ToList();
                    }
                    // The early return is needed because a class that names no branch would leave
                    // branches empty. The rights step below would then replace it with every
                    // granted branch and widen the result.
                    if (clsBranches.Count == 0)
                    {
                        wheres.Clear();
                        hasDataGrant = false;
                        return wheres;
                    }
                    branches.AddRange(clsBranches);
                }
            }

            //取得当前账号被授权的门店列表
            List<string> grantBranches = this.GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // A null list is treated as no branch restriction and skips this block; an empty list
            // means the account may see no branch.
            if (grantBranches != null)
            {
                if (grantBranches.Count == 0)
                {
                    wheres.Clear();
                    hasDataGrant = false;
                    return wheres;
                }
                // With no class filter the granted branches are used as they are. Otherwise only
                // branches in both lists remain: granted 0001,0002 with class 0002,0003 leaves
                // 0002.
                branches = branches.Count == 0 ? grantBranches : branches.Intersect(grantBranches).ToList();
                if (branches.Count == 0)
                {
                    wheres.Clear();
                    hasDataGrant = false;
                    return wheres;
                }
            }
            if (branches.Count > 0)
            {
                string strBranch = string.Join(",", branches.Select(b => string.Format("'{0}'", b)));
                // Only the first four characters of the stock row's branch code are compared, so
                // each listed code takes in every stock row whose branch code begins with it.
                wheres.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", strBranch));
            }
            return wheres;
        }

        /// <summary>
        /// Each sum is aliased back to its own column name so the totals line up with the DTO
        /// properties. The two per-unit average fields are left out, since a sum of averages is not
        /// an average.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }

        /// <summary>
        /// Binds most text values as the trimmed value plus '%' for prefix LIKE; season, online
        /// date, fabric, price property and age are bound exactly. Each test mirrors the one in
        /// GetSqlCondtions, so a parameter exists whenever its fragment does.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no"))
            {
                if (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("item_no"))
            {
                if (!string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("item_subno"))
            {
                if (!string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
                }
            }

            // A form without supcust_no reads it as blank, and a blank value still adds "%".
            string supcustNo = conditions.ContainsKey("supcust_no") ? conditions["supcust_no"].ToObject<string>().Trim() : "";
            // A value starting with a bracket asks for one exact supplier code: '[S01]' is bound
            // as 'S01' with no wildcard, while 'S01' is bound as 'S01%'. Any text after the first
            // closing bracket is dropped.
            if (supcustNo.IndexOf('[') == 0 && supcustNo.Contains('[') && supcustNo.Contains(']'))
            {
                supcustNo = supcustNo.Substring(1, supcustNo.IndexOf(']') - 1);
                parameters.Add(new SqlParameter("@supcust_no", supcustNo));
            }
            else
                parameters.Add(new SqlParameter("@supcust_no", supcustNo + "%"));

            if (conditions.ContainsKey("rm_counter"))
            {
                if (!string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_rem"))
            {
                if (!string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("item_name"))
            {
                if (!string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_supcust"))
            {
                if (!string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("year_no"))
            {
                if (!string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("season_id"))
            {
                if (!string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("online_year"))
            {
                if (!string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("branch_clsno"))
            {
                if (!string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            var isMultiSel = this._sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno"))
            {
                if (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    if (isMultiSel == "1")
                    {
                        parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                    }
                }
            }
            if (conditions.ContainsKey("item_brand"))
            {
                if (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    // brand_one_level_6bit defaults to '0' and is read only when a brand was
                    // given. When it is '1', the brand is bound without '%', so the single-select
                    // LIKE matches the code exactly.
                    var brandOneLevel6Bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                    if (isMultiSel == "1")
                    {
                        parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else if (brandOneLevel6Bit == "1")
                    {
                        parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                    }
                }
            }
            if (conditions.ContainsKey("stock_less"))
            {
                if (!string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
                {
                    var stockLess = conditions["stock_less"].ToObject<decimal?>();
                    if (stockLess.HasValue)
                    {
                        parameters.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                    }
                }
            }
            if (conditions.ContainsKey("stock_more"))
            {
                if (!string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
                {
                    var stockMore = conditions["stock_more"].ToObject<decimal?>();
                    if (stockMore.HasValue)
                    {
                        parameters.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                    }
                }
            }

            if (conditions.ContainsKey("fabric_id"))
            {
                if (!string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("pricefea_id"))
            {
                if (!string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("age_id"))
            {
                if (!string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
                }
            }

            // Called last, once the list holds every parameter built above.
            this.FilterExactQueryFields(conditions, parameters);

            return parameters;
        }

        /// <summary>
        /// The class code column from RptStockQueryClassDTO.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }
}
