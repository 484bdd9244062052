/*
 * Builds a per-store, per-brand sales report from the daily sales summary table t_rm_daysum.
 * GetSqlString assembles one SQL statement and GetParams supplies the matching SqlParameters. The
 * grouping, sum, sort and parameter hooks overridden here are consumed by
 * BaseGroupReportAppService, and Query then drops subtotal rows on request. The filter
 * placeholders written into the SQL are added in GetParams under the same conditions. Both methods
 * read the system settings stock_quey_many_sel and brand_one_level_6bit, so a change to one
 * method's filter must be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    ///  门店商品商品品牌分析-应用服务:查询、删除、新增
    /// </summary>
    public class RptSaleAnalysisBrandAppService : BaseGroupReportAppService<RptSaleAnalysisBrandDTO>
    {
        #region 返回具体实现报表sql
        /// <summary>
        /// Returns one SELECT. Its inner subquery aggregates t_rm_daysum per branch class, branch
        /// and brand, and its outer query adds derived totals. Item and branch filters go into the
        /// ON clauses of the inner joins. Date, item number, counter, branch number, supplier and
        /// branch-grant filters go into a WHERE clause that is placed before GROUP BY.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Text is appended join by join, and position matters: each filter fragment becomes
            // part of whichever join's ON clause was appended last before it.
            StringBuilder sbSql = new StringBuilder();
            #region 主体sql
            // sum_qty adds gifts back (sale - ret + giv), but sum_amt is only sale_amt - ret_amt.
            // not_tax_amt divides each daily row's net amount by 1 + sale_tax, and tax_amt is the
            // remainder. For example, sale 113, ret 0 and sale_tax 0.13 give not_tax 100 and tax
            // 13. Missing amounts and tax rates count as 0 through isnull. The price join matches
            // p.branch_no against the first four characters of the branch number.
            sbSql.Append(@"
                select         cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                          
	                           cls.item_brand,
                               cls.item_brandname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,             
                               cls.pre_amt,                  
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt                 --税额                                                         
                        FROM
                        ( SELECT
                               t_bd_branch_info.branch_clsno,
                               t_bd_branch_area.branch_clsname, 
                               t_rm_daysum.branch_no,
	                           t_bd_branch_info.branch_name,
                               b.item_brand,item_brandname=max(bd.item_brandname),         
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                               isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(b.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(b.sale_tax,0)))),0) as tax_amt                                           
                               FROM t_rm_daysum 
                               left join t_pc_branch_price p  on t_rm_daysum.item_no=p.item_no and left(t_rm_daysum.branch_no,4)  =p.branch_no");
            #endregion
            //内链接:商品
            sbSql.Append(" inner join t_bd_item_info b on t_rm_daysum.item_no = b.item_no ");
            //商品分类权限过滤:要在m_t_sys_opergrant表里配置权限
            string sqlGrantByClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The class-grant fragment is appended right after the item join, so whatever it
            // returns becomes part of that join's ON clause.
            sbSql.Append(sqlGrantByClass);
            //商品品牌权限过滤:要在m_t_sys_opergrant表里配置权限
            string sqlGrantByBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The brand-grant fragment lands in the same item-join ON clause, after the
            // class-grant fragment.
            sbSql.Append(sqlGrantByBrand);

            ////商品条件检索
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Because this is an inner join, an item condition in its ON clause drops the
                // daily rows whose item fails it, just as a WHERE filter would. GetParams adds a
                // trailing % to @year_no, so this is a prefix match.
                sbSql.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is compared for equality, and its parameter carries no wildcard.
                sbSql.Append(" AND  (b.season_no = @season_id)");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // newprod_tiem is formatted with style 23 (year-month-day text) and matched
                // against online_year plus "%", so a year or year-month prefix selects items by
                // their launch time.
                sbSql.Append(" AND CONVERT(VARCHAR(15), b.newprod_tiem, 23) like @online_year");
            }

            //商品类别查询，具备为空处理
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // Item subtype is a prefix match; GetParams appends "%".
                sbSql.Append(" AND b.item_subno LIKE @item_subno");
            }
            //组合商品查询，具备为空处理
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // combine_sta uses LIKE, but its parameter gets no wildcard, so it matches the
                // given value exactly unless the caller includes a wildcard.
                sbSql.Append(" AND b.combine_sta LIKE @combine_sta");
            }

            // 选择多条记录进行查询
            string skill = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            ////商品类型，具备为空处理
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // When the multi-select setting is "1", item_clsno holds codes separated by ';'.
                // One OR'ed LIKE is written per code, named @item_clsno0, @item_clsno1 and so on,
                // and GetParams creates exactly those names. For example, "01;02" gives "(
                // b.item_clsno like @item_clsno0  or b.item_clsno like @item_clsno1)" with the
                // values "01%" and "02%".
                if (skill == "1")
                {
                    string should = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] shouldsplit = should.Split(';');
                    string str = "";
                    // String.Split always returns at least one element, and the value here is
                    // non-empty, so the loop runs at least once and str is never empty.
                    if (shouldsplit != null && shouldsplit.Length > 0)
                    {
                        for (int i = 0; i < shouldsplit.Length; i++)
                        {
                            if (i == 0)
                            {
                                str = str + " b.item_clsno like @item_clsno" + i;
                            }
                            else
                            {
                                str = str + "  or b.item_clsno like @item_clsno" + i;
                            }
                        }
                    }
                    // The parentheses keep the OR group from binding with the AND conditions
                    // before it in the ON clause.
                    sbSql.Append(" AND ( " + str + ") ");
                }
                else
                {
                    // In single-value mode the class is a prefix match; GetParams appends "%" to
                    // the whole value.
                    sbSql.Append(" AND b.item_clsno LIKE @item_clsno");
                }
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // brand_one_level_6bit switches brand matching to exact equality, but only when
                // multi-select is off, because multi-select is checked first.
                string fourdigit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // Same scheme as classes: "A;B" becomes two OR'ed LIKEs on @item_brand0 = "A%" and
                // @item_brand1 = "B%".
                if (skill == "1")
                {
                    string should = conditions["item_brand"].ToObject<string>().Trim();
                    string[] shouldsplit = should.Split(';');
                    string str = "";
                    if (shouldsplit != null && shouldsplit.Length > 0)
                    {
                        for (int i = 0; i < shouldsplit.Length; i++)
                        {
                            if (i == 0)
                            {
                                str = str + " b.item_brand like @item_brand" + i;
                            }
                            else
                            {
                                str = str + "  or b.item_brand like @item_brand" + i;
                            }
                        }
                    }
                    sbSql.Append(" AND ( " + str + ") ");
                }
                else if (fourdigit == "1")
                {
                    // Exact brand match; GetParams passes this value without "%".
                    sbSql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    // Default brand match is a prefix match, with "%" added in GetParams.
                    sbSql.Append(" AND b.item_brand LIKE @item_brand");
                }
            }

            //内链接:门店信息
            sbSql.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no ");
            ////门店分类，具备为空处理
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This is appended after the branch join, so it becomes part of that join's ON
                // clause and keeps only branches whose class starts with the given value.
                sbSql.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            //专卖店或商场使用机构类型控制，具备为空处理
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // 专卖店或商场使用机构类型控制，具备为空处理
                sbSql.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in" + "(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // {0} receives the WHERE clause at the end. It sits before GROUP BY, so those filters
            // restrict daily rows before they are summed. item_brandname is taken with max()
            // because it is not a grouping column. The brand table is left-joined, so an item
            // without a brand row still appears, with a null name.
            sbSql.Append(@" left join t_bd_item_cls on t_bd_item_cls.item_clsno = b.item_clsno               LEFT JOIN t_bd_item_brand bd ON bd.item_brand=b.item_brand    
                            left join t_bd_branch_area on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                t_bd_branch_area.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,  
                                b.item_brand
                        ) cls");
            #region site查询条件
            // WHERE conditions are gathered separately because they must be formatted into the {0}
            // slot of the text built above rather than appended at its end.
            StringBuilder sbConditionSql = new StringBuilder();

            //业务时间起始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The @beginDate and @endDate values are full date-times from GetParams. The end
                // bound is moved to the end of that day or to the supplied time.
                sbConditionSql.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            //业务时间截止时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            //商品编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbConditionSql.Append(" AND t_rm_daysum.item_no LIKE @item_no");
            }
            ////柜组编号
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // The counter filter reaches the counter through the branch price join and matches
                // it exactly.
                sbConditionSql.Append(" AND  p.counter_id = @rm_counter ");
            }
            //门店编号明细
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch number is a prefix match, so a short code selects every branch under it.
                sbConditionSql.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            ////供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Supplier is matched on the item's main_supcust as a prefix.
                sbConditionSql.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            //根据权限个性化定制主表
            string sqlGrantByBranch = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch-grant fragment is appended into the WHERE clause, not a join.
            sbConditionSql.Append(sqlGrantByBranch);

            // "1=1" lets every fragment begin with AND. With nothing collected, {0} is replaced by
            // an empty string and no WHERE is emitted.
            string sqlCondition = sbConditionSql.Length > 0
                ? string.Format(" WHERE 1=1 {0}", sbConditionSql.ToString())
                : "";

            // string.Format substitutes {0}. Any other brace in the built text, including in grant
            // fragments, would be read as a format item, so the SQL cannot contain literal braces.
            string sqlFinallyString = string.Format(sbSql.ToString(), sqlCondition);
            #endregion

            return sqlFinallyString;
        }
        #endregion
        #region 返回计算value列的表达式
        /// <summary>
        /// 返回计算value列的表达式
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Sums the nine report measures over the rows of the report query; not_tax_amt and
            // tax_amt are not among them.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        #endregion
        #region 获取计算合计值的key value 表达式
        /// <summary>
        /// 获取计算合计值的key value 表达式 
        /// 字段名 计算表达式
        /// 分组查询 必须维护此字典， other方法都可以复用  否则 其他的方法只能自己写返回结果集
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // The keys are result column names, and the expressions match GetSumSqlString column
            // for column, so a new measure needs adding to both.
            return new Dictionary<string, SumExpression>
            {
                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")}
            };
        }
        #endregion
        #region 返回分组字段
        /// <summary>
        /// 返回分组字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Groups by branch class, then branch, matching the default sort order.
            return new List<string>
            {
                "branch_clsno",
                "branch_no"
            };
        }
        #endregion
        #region 返回查询排序字段
        /// <summary>
        /// 返回查询排序字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // Returns an empty list, so this report adds no order fields of its own.
            var lstOrderBy = new List<string>();

            return lstOrderBy;
        }
        #endregion

        #region 此方法用来返回sql语句用到的参数

        /// <summary>
        /// 此方法用来返回sql语句用到的参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds parameters under the same conditions GetSqlString uses to write their
            // placeholders. Most text values get a trailing "%" so the matching LIKE is a prefix
            // match. SqlParameters bind by name, so the order in the list does not matter.
            var lstParam = new List<SqlParameter>();
            //业务日期起始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to null, a fixed early date serves as the lower bound.
                DateTime beginDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDate2 = beginDate.Value;
                }
                lstParam.Add(new SqlParameter("@beginDate", beginDate2));
            }
            //业务日期截止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to null, a far-future date serves as the upper bound.
                DateTime endDate2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // If the end date is today or later (by the server clock) and a time was
                    // given, that time is the cutoff. Otherwise the bound is the end of the chosen
                    // day: day D becomes D 23:59:59, so the whole of D's rows are included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate2 = time.Value;
                    }
                    else
                    {
                        endDate2 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lstParam.Add(new SqlParameter("@endDate", endDate2));
            }
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch prefix, matching the LIKE in the WHERE clause.
                lstParam.Add(new SqlParameter("@branch_no",
                    conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //商品编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item number prefix.
                lstParam.Add(new SqlParameter("@item_no",
                    conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //商品类型
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // Item subtype prefix.
                lstParam.Add(new SqlParameter("@item_subno",
                    conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            // 选择多条记录进行查询
            string skill = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // In multi-select mode the whole string is added as @item_clsno, plus one
                // "%"-suffixed parameter per part. An empty part, such as the trailing one in
                // "01;", yields "%", which matches any non-null class.
                if (skill == "1")
                {
                    lstParam.Add(new SqlParameter("@item_clsno",
                        conditions["item_clsno"].ToObject<string>().Trim()));
                    string[] clsnoSplit = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < clsnoSplit.Length; i++)
                    {
                        lstParam.Add(new SqlParameter("@item_clsno" + i, clsnoSplit[i] + "%"));
                    }
                }
                else
                {
                    lstParam.Add(new SqlParameter("@item_clsno",
                        conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string fourdigit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // Multi-select takes precedence over the exact-brand setting, mirroring the SQL
                // builder. Each part becomes @item_brandN with a trailing "%".
                if (skill == "1")
                {
                    lstParam.Add(new SqlParameter("@item_brand",
                        conditions["item_brand"].ToObject<string>().Trim()));
                    string[] brandSplit = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < brandSplit.Length; i++)
                    {
                        lstParam.Add(new SqlParameter("@item_brand" + i, brandSplit[i] + "%"));
                    }
                }
                else if (fourdigit == "1")
                {
                    // Exact-brand mode passes the value unchanged to the "=" comparison.
                    lstParam.Add(new SqlParameter("@item_brand",
                        conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    // Default brand mode is a prefix match.
                    lstParam.Add(new SqlParameter("@item_brand",
                        conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Supplier prefix on main_supcust.
                lstParam.Add(new SqlParameter("@supcust_no",
                    conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //组合商品
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // No wildcard, so the LIKE on combine_sta matches exactly.
                lstParam.Add(new SqlParameter("@combine_sta",
                    conditions["combine_sta"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Branch class prefix.
                lstParam.Add(new SqlParameter("@branch_clsno",
                    conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //专卖店或商场使用机构类型控制，具备为空处理
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The organization type from the request feeds @trade_type, which selects the
                // four-character branch prefixes in the branch-join subquery.
                lstParam.Add(new SqlParameter("@trade_type",
                    conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            FilterExactQueryFields(conditions, lstParam);

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Year prefix.
                lstParam.Add(new SqlParameter("@year_no",
                    conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is passed unchanged for the equality test.
                lstParam.Add(new SqlParameter("@season_id",
                    conditions["season_id"].ToObject<string>().Trim()));
            }
            //商品上市年
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Launch time prefix against the year-month-day text.
                lstParam.Add(new SqlParameter("@online_year",
                    conditions["online_year"].ToObject<string>().Trim() + "%"));
            }

            //柜组
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // Counter id is passed unchanged for the equality test on p.counter_id.
                lstParam.Add(new SqlParameter("@rm_counter",
                    conditions["rm_counter"].ToObject<string>().Trim()));
            }

            //判断是否精确查询(如果是 精确匹配  否则 模糊 )
            FilterExactQueryFields(conditions, lstParam);


            // The returned list must cover every placeholder written by GetSqlString for the same
            // conditions, or the query fails for a missing parameter.
            return lstParam;
        }
        #endregion

        #region Web前台请求报表数据
        /// <summary>
        /// 应用层将查询出的超大明细调用原型的DTOList技术返回给前端
        /// 方法需要传入默认的排序字段 这里默认值由业务逻辑层给出(是由应用层给出的默认值)
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The default sort is branch class, then branch, the same order as the grouping
            // fields.
            return "branch_clsno,branch_no";
        }
        #endregion

        #region  Web前台请求报表数据
        /// <summary>
        /// /// <summary>
        /// Web前台提供查询
        /// </summary>
        /// <param name="mapping">参数字典</param>
        /// <param name="pageIndex">页面编号</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="sort">排序</param>
        /// <param name="asc">是否升序</param>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">操作员</param>
        /// <param name="currentBranchNo">门店</param>
        /// <param name="currentBranchTradeType">门店类型</param>
        /// <param name="isAreaLogin">是否登录区域</param>
        /// <param name="currentAreaNo">区域号</param>
        /// <returns></returns>
        /// </summary>
        public override List<RptSaleAnalysisBrandDTO> Query(Dictionary<int, object> mapping,
        int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions,
        string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The base query runs the SQL built here with the parameters from GetParams; the rows
            // are then filtered below.
            List<RptSaleAnalysisBrandDTO> lstBase = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // A missing or null hasSum keeps subtotal rows. When hasSum is present, only the
            // string "1" keeps them.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;

            if (!hasSum)
            {
                // Removes rows whose branch_no or branch_clsno contains 小计 (subtotal). Rows with
                // null in those columns are kept.
                lstBase.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                lstBase.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }

            return lstBase;
        }
        #endregion
    }
}
