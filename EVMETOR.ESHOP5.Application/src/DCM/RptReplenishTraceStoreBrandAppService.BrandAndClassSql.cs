/*
 * Builds the SQL text and the matching parameter list for two replenishment reports on top of
 * BaseReportAppService, one grouped by item brand and one by item class. In each report,
 * GetSqlString unions DY sheets from the t_pm tables with AP sheets from the t_im tables. The AP
 * half swaps its two branch columns so both halves share one row shape. The union is then wrapped
 * in an outer filter built from the operator's branch rights. GetParams supplies the @-parameters
 * those SQL fragments name, using the same key tests, so every placeholder that appears in the
 * text gets a value.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 分店跟单报表AppService
    /// </summary>
   public partial class RptReplenishTraceStoreBrandAppService : BaseReportAppService<RptReplenishTraceStoreBrandDTO>
    {
        /// <summary>
        /// Returns the brand report's SQL by filling three placeholders in strSQL: {0} is the WHERE
        /// clause of the DY half, {1} is the WHERE clause of the AP half, and {2} is the outer
        /// WHERE clause on the union. Filter and item-right conditions go into both inner halves.
        /// Branch rights go only into the outer clause. The parameters named in these fragments
        /// must be supplied by GetParams under the same conditions.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
             // Each half groups by requesting branch, sending branch, trans_no and brand. UNION
             // merges the two halves and drops rows that are exact duplicates. tax_amt takes the
             // tax share out of a gross amount at rate tax: 2 units at 11.3 with tax 0.13 give
             // 22.6 * 0.13 / 1.13 = 2.6. The name subqueries yield NULL when no row matches.
             // Because string.Format fills the template, any other brace in this text would be
             // read as a placeholder.
             string strSQL = @" 
SELECT  branch_no,branch_name ,d_branch_no,d_branch_name , item_brand, item_brandname as brand_name , 
                                   real_qty, real_amt,order_qty,order_amt,tax_amt,trans_no
                            FROM 
                            ((SELECT  b.branch_no, --要货分店
                                    branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.branch_no), ---要货分店名称
                                    b.d_branch_no,  -- 发货分店编码
                                    d_branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.d_branch_no),--发货分店名称  
                                    c.item_brand,---品牌
                                    item_brandname = (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand = c.item_brand),---品牌名称   
                                    isnull(sum(a.real_qty),0) as real_qty,--要货数量
                                    isnull(sum(a.real_qty*a.valid_price),0) as real_amt, --要货金额
                                    isnull(sum(a.order_qty),0) as order_qty, --调出数量
		                            isnull(sum(a.order_qty*a.valid_price),0) as order_amt, --调出金额
		                            isnull(sum(a.real_qty * a.valid_price * a.tax / (1 + a.tax)),0) as tax_amt,--税额
                                    b.trans_no
                            FROM t_pm_sheet_detail a,   
                                 t_pm_sheet_master b,   
                                 t_bd_item_info c 
                            {0}
                            GROUP BY    
                                     b.branch_no ,
                                     b.d_branch_no,
                                     b.trans_no,
                                     c.item_brand )
                            union
                            (SELECT  
                                    b.d_branch_no as branch_no, --要货分店
                                    branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.d_branch_no), ---要货分店名称
                                    b.branch_no as d_branch_no,  -- 发货分店编码
                                    d_branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.branch_no),--发货分店名称  
                                    c.item_brand,---品牌
                                    item_brandname = (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand = c.item_brand),---品牌名称   
                                    isnull(sum(a.real_qty),0) as real_qty,--要货数量
                                    isnull(sum(a.real_qty*a.valid_price),0) as real_amt, --要货金额
                                    isnull(sum(a.order_qty),0) as order_qty, --调出数量
		                            isnull(sum(a.order_qty*a.valid_price),0) as order_amt, --调出金额
		                            isnull(sum(a.real_qty * a.valid_price * a.tax / (1 + a.tax)),0) as tax_amt,--税额
                                    b.trans_no
                            FROM t_im_sheet_detail a,   
                                 t_im_sheet_master b,   
                                 t_bd_item_info c
                            {1}
                            GROUP BY    
                                     b.branch_no ,
                                     b.d_branch_no,
                                     b.trans_no,
                                     c.item_brand)
                             )aa 
{2}";
            // sbDy collects the DY half's conditions, sbAp the AP half's, and sbWhere the outer
            // branch-rights condition. Each fragment begins with AND so it can follow WHERE 1=1.
            StringBuilder sbDy = new StringBuilder();
            StringBuilder sbAp = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();

            // The FROM list joins its three tables with commas, so these two conditions are the
            // only join. Without them the detail, master and item tables would form a cross
            // product.
            sbDy.Append(" AND a.sheet_no = b.sheet_no");
            sbDy.Append(" AND a.item_no = c.item_no");
            // Each half keeps only its own sheet type, so a row's trans_no in the union tells
            // which half it came from.
            sbDy.Append(" AND b.trans_no = 'DY'");
            // ISNULL turns a NULL status into an empty string, which passes both <> tests. A bare
            // NULL <> '5' is not true and would drop that sheet.
            sbDy.Append(" AND ISNULL(b.order_status, '') <> '5'");
            sbDy.Append(" AND b.approve_flag = '1'");
            sbDy.Append(" AND ISNULL(b.order_status, '') <> '3'");

            // Same base conditions as the DY half, but restricted to AP sheets from the t_im
            // tables.
            sbAp.Append(" AND a.sheet_no = b.sheet_no");
            sbAp.Append(" AND a.item_no = c.item_no");
            sbAp.Append(" AND b.trans_no = 'AP'");
            sbAp.Append(" AND ISNULL(b.order_status, '') <> '5'");
            sbAp.Append(" AND b.approve_flag = '1'");
            sbAp.Append(" AND ISNULL(b.order_status, '') <> '3'");

            // The year and season conditions are built once and copied into both halves, so the
            // two halves always filter on the same item attributes.
            StringBuilder yearSeason = new StringBuilder();

            // year_no is matched with LIKE, and GetParams appends a trailing % to its value, so
            // the input acts as a prefix.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                yearSeason.Append(" AND  (c.year_no like @year_no)");
            }
            // season_id is an exact match, and GetParams adds no wildcard to it.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                yearSeason.Append(" AND  (c.season_no = @season_id)");
            }

            sbDy.Append(yearSeason.ToString());
            sbAp.Append(yearSeason.ToString());

            // This test must stay identical to the one in GetParams; if they differ, the query
            // names @beginDate without declaring it, or declares it unused.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND b.work_date >= @beginDate ");
                sbAp.Append(" AND b.work_date >= @beginDate ");
            }

            // The inclusive bound relies on GetParams pushing a bare end date to 23:59:59 of that
            // day, or to the time passed in.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND b.work_date <= @endDate ");
                sbAp.Append(" AND b.work_date <= @endDate ");
            }

            // The DY half tests b.branch_no while the AP half tests b.d_branch_no. In the union,
            // both of those land in the output's branch_no column, so the filter always applies to
            // the requesting branch shown in the report.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND b.branch_no LIKE @branch_no");
                sbAp.Append(" AND b.d_branch_no LIKE @branch_no");
            }

            // Prefix match; GetParams appends %, and any % or _ typed by the user also act as LIKE
            // wildcards.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND a.item_no LIKE @item_no");
                sbAp.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // item_clsno is a prefix LIKE, as in the class report, and its parameter gets a
                // trailing %. The SQL and GetParams must change together.
                sbDy.Append(" AND c.item_clsno LIKE @item_clsno");
                sbAp.Append(" AND c.item_clsno LIKE @item_clsno");
            }

            // Prefix match on the brand code, with the trailing % added in GetParams.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND c.item_brand LIKE @item_brand");
                sbAp.Append(" AND c.item_brand LIKE @item_brand");
            }

            //组装权限 
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // branchNos, computed just above, is placed as raw text inside IN(...) for area
            // logins. safeBranchNo doubles single quotes so the branch code can sit inside the
            // quoted literals below.
            string safeBranchNo = currentBranchNo == null ? null : currentBranchNo.Replace("'", "''");
            // Operator 1001 gets no branch condition at all, which leaves sbWhere empty and makes
            // {2} an empty string.
            if (currentOperId != "1001")
            {
                // Inside aa, aa.branch_no of a DY row and aa.d_branch_no of an AP row both hold
                // the master's b.branch_no, because the AP half swaps the columns. Every branch of
                // this rights check therefore tests the first four characters of the sheet
                // master's branch_no.
                if (isAreaLogin)
                {
                    sbWhere.Append(" AND ((trans_no='DY' and substring(aa.branch_no,1,4) IN(") .Append(branchNos).Append(")) or (trans_no='AP' and left(aa.d_branch_no,4) in (").Append(branchNos).Append(")))");
                }
                else
                {
                    // Head-office login keeps sheets whose four-character branch prefix is not any
                    // branch listed with a branch_header other than '0000'.
                    if (currentBranchNo == "0000")//总部人员登录，包含配送中心
                    {
                        sbWhere.Append("  and ((trans_no='DY' and substring(aa.branch_no,1,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and substring(aa.d_branch_no,1,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
                    }
                    else
                    {
                        // For a header branch, the allowed set is every branch whose branch_header
                        // is the current branch, plus the current branch itself when its
                        // trade_type is '1'. substring(x,1,4) and left(x,4) select the same four
                        // characters.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" and ((trans_no='DY' and substring(aa.branch_no,1,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (trans_no='AP' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                        }
                        else
                        {
                            // Any other branch sees only sheets whose master branch prefix equals
                            // its own code exactly.
                            sbWhere.Append(" and ((trans_no='DY' and substring(aa.branch_no,1,4) = '" + safeBranchNo + "') or (trans_no='AP' and substring(aa.d_branch_no,1,4) = '" + safeBranchNo + "')) ");
                        }
                    }
                }
            }
            //商品权限
            var dataRightType = default(DataRightType);    //权限类型
            // rightDatas is appended as raw SQL inside IN(...), so it must already be valid SQL
            // list text.
            var rightDatas = string.Empty;  //权限数据
            // The item-rights block below only takes effect when this setting is on. Otherwise
            // every item passes, whatever CheckDataGrant returns.
            bool usePriceDataAudit = UsePriceDataAuthorization();   //是否启用商品管理权限

            // dc, dataRightType and rightDatas are filled here on every call, but they are read
            // only inside the usePriceDataAudit branch.
            var dc = CheckDataGrant(currentOperId, out dataRightType, out rightDatas);
            if (usePriceDataAudit)
            {
                // With rights on, a granted operator is narrowed by brand or class. An operator
                // without a grant gets no rows at all.
                if (dc)   //门店工号登录，设置了权限才可以查询出相应的数据
                {
                    // Right types other than BRAND and CLASS add no item condition, so such an
                    // operator sees all items.
                    if (dataRightType == DataRightType.BRAND)    //按品牌
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When the setting is "1", brand rights list full brand codes. Any other
                        // value, including the default "0" used when the setting is absent,
                        // compares brand prefixes instead.
                        if (brand_one_level_6bit == "1")
                        {
                            // The same list is appended to both halves so DY and AP rows are
                            // narrowed alike.
                            sbDy.AppendFormat(" AND (c.item_brand IN({0})) ", rightDatas);
                            sbAp.AppendFormat(" AND (c.item_brand IN({0})) ", rightDatas);
                        }
                        else
                        {
                            // A brand passes if its first two or its first one characters are in
                            // the list. With a list of '01','2', brand 01A7 passes on two
                            // characters, 2B passes on one, and 31 fails.
                            sbDy.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", rightDatas);
                            sbAp.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", rightDatas);
                        }
                    }
                    else if (dataRightType == DataRightType.CLASS)   //按类别
                    {
                        // Class rights always compare one- or two-character class prefixes, the
                        // same way as the prefix form of brand rights.
                        sbDy.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightDatas);
                        sbAp.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightDatas);
                    }
                }
                else//总部登录，没有任何数据
                {
                    // AND 1=2 returns no DY or AP rows and still leaves the WHERE clause valid.
                    sbDy.Append(" AND 1=2");
                    sbAp.Append(" AND 1=2");
                }
            }

            // sbDy and sbAp always hold the join conditions, so these two clauses are never empty.
            // WHERE 1=1 lets every fragment keep its leading AND.
            string whereDy = sbDy.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbDy.ToString()) : "";
            string whereAp = sbAp.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbAp.ToString()) : "";
            // sbWhere is empty only for operator 1001, and then the outer query runs without a
            // WHERE clause.
            string whereWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            // The clauses fill {0}, {1} and {2} in that order, so the AP clause must stay second
            // to reach the t_im half.
            string sql = string.Format(strSQL, whereDy, whereAp, whereWhere);
            return sql;
        }

        /// <summary>
        /// Sorts by branch_no, a column of the outer select, which for both halves holds the
        /// requesting branch.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds the SqlParameter list for the placeholders GetSqlString emits. Each key is tested
        /// exactly as in GetSqlString, so a parameter exists exactly when its placeholder does.
        /// time is used only as the upper bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            // The string test mirrors GetSqlString. The typed value is read separately, because
            // the token may still convert to null.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to null, the lower bound falls back to 1900-01-01, which
                // leaves the range open at the bottom.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    beginDate = (DateTime)date;
                }

                // beginDate is passed exactly as parsed, including any time part, so work_date is
                // compared against that exact instant.
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to null, the upper bound falls back to 9999-01-01, which
                // leaves the range open at the top.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    // An end date of today or later, when time is given, is capped at time instead
                    // of the end of that day. An earlier date uses its end of day.
                    if (DateTime.Compare(((DateTime)date), (DateTime.Now).Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // Adds 23:59:59 to the parsed value, so a midnight date covers its whole
                        // day under the inclusive <= test. Any time already in the value is added
                        // to as well.
                        endDate = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parms.Add(new SqlParameter("@endDate", endDate));
            }

            // The trailing % turns the branch filter into a prefix match, applied to b.branch_no
            // for DY rows and b.d_branch_no for AP rows.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The trimmed item number plus % makes the prefix match used by a.item_no LIKE
                // @item_no.
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The trailing % here is the prefix match that the existing note in GetSqlString
                // ties to this line.
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // year_no gets a trailing % to match the LIKE in yearSeason, so the input is a year
            // prefix.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            // season_id gets no wildcard because GetSqlString compares c.season_no with =.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return parms;
        }
    }

    /// <summary>
    /// 分店跟单报表AppService
    /// </summary>
   public partial class RptReplenishTraceStoreClassAppService : BaseReportAppService<RptReplenishTraceStoreClassDTO>
    {
        /// <summary>
        /// Builds the class report's SQL the same way as the brand report. The only difference is
        /// that both halves group by c.item_clsno and look up item_clsname from t_bd_item_cls.
        /// Filters, branch rights and item rights match the brand version, and GetParams below
        /// supplies the same parameters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
             // Same union as the brand report, but keyed on item class. A class code with no row
             // in t_bd_item_cls yields a NULL item_clsname.
             string strSQL = @" 
SELECT  branch_no,branch_name ,d_branch_no,d_branch_name , item_clsno, item_clsname , 
                                   real_qty, real_amt,order_qty,order_amt,tax_amt,trans_no
                            FROM 
                            ((SELECT  b.branch_no, --要货分店
                                    branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.branch_no), ---要货分店名称
                                    b.d_branch_no,  -- 发货分店编码
                                    d_branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.d_branch_no),--发货分店名称  
                                    c.item_clsno,---类别
                                    item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = c.item_clsno),---类别名称   
                                    isnull(sum(a.real_qty),0) as real_qty,--要货数量
                                    isnull(sum(a.real_qty*a.valid_price),0) as real_amt, --要货金额
                                    isnull(sum(a.order_qty),0) as order_qty, --调出数量
		                            isnull(sum(a.order_qty*a.valid_price),0) as order_amt, --调出金额
		                            isnull(sum(a.real_qty * a.valid_price * a.tax / (1 + a.tax)),0) as tax_amt,--税额
                                    b.trans_no
                            FROM t_pm_sheet_detail a,   
                                 t_pm_sheet_master b,   
                                 t_bd_item_info c     
                            {0}                        
                            GROUP BY    
                                     b.branch_no ,
                                     b.d_branch_no,
                                     b.trans_no,
                                     c.item_clsno)
                            union
                            (SELECT  
                                    b.d_branch_no as branch_no, --要货分店
                                    branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.d_branch_no), ---要货分店名称
                                    b.branch_no as d_branch_no,  -- 发货分店编码
                                    d_branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.branch_no),--发货分店名称  
                                    c.item_clsno,---类别
                                    item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = c.item_clsno),---类别名称   
                                    isnull(sum(a.real_qty),0) as real_qty,--要货数量
                                    isnull(sum(a.real_qty*a.valid_price),0) as real_amt, --要货金额
                                    isnull(sum(a.order_qty),0) as order_qty, --调出数量
		                            isnull(sum(a.order_qty*a.valid_price),0) as order_amt, --调出金额
		                            isnull(sum(a.real_qty * a.valid_price * a.tax / (1 + a.tax)),0) as tax_amt,--税额
                                    b.trans_no
                            FROM t_im_sheet_detail a,   
                                 t_im_sheet_master b,   
                                 t_bd_item_info c      
                            {1}                      
                            GROUP BY    
                                     b.branch_no ,
                                     b.d_branch_no,
                                     b.trans_no,
                                     c.item_clsno)
                             )aa 
{2}";
            StringBuilder sbDy = new StringBuilder();
            StringBuilder sbAp = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();

            // As in the brand report, these comma-join conditions and sheet filters make sbDy
            // non-empty, so {0} always carries a WHERE clause.
            sbDy.Append(" AND a.sheet_no = b.sheet_no");
            sbDy.Append(" AND a.item_no = c.item_no");
            sbDy.Append(" AND b.trans_no = 'DY'");
            sbDy.Append(" AND ISNULL(b.order_status, '') <> '5'");
            sbDy.Append(" AND b.approve_flag = '1'");
            sbDy.Append(" AND ISNULL(b.order_status, '') <> '3'");

            sbAp.Append(" AND a.sheet_no = b.sheet_no");
            sbAp.Append(" AND a.item_no = c.item_no");
            sbAp.Append(" AND b.trans_no = 'AP'");
            sbAp.Append(" AND ISNULL(b.order_status, '') <> '5'");
            sbAp.Append(" AND b.approve_flag = '1'");
            sbAp.Append(" AND ISNULL(b.order_status, '') <> '3'");

            StringBuilder yearSeason = new StringBuilder();

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                yearSeason.Append(" AND  (c.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                yearSeason.Append(" AND  (c.season_no = @season_id)");
            }

            sbDy.Append(yearSeason.ToString());
            sbAp.Append(yearSeason.ToString());

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND b.work_date >= @beginDate ");
                sbAp.Append(" AND b.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND b.work_date <= @endDate ");
                sbAp.Append(" AND b.work_date <= @endDate ");
            }

            // The DY and AP columns differ here because the AP half swaps branch_no and
            // d_branch_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND b.branch_no LIKE @branch_no");
                sbAp.Append(" AND b.d_branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND a.item_no LIKE @item_no");
                sbAp.Append(" AND a.item_no LIKE @item_no");
            }
            // Prefix LIKE on item class; GetParams appends the %, so the SQL and the parameter
            // have to change together.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND c.item_clsno LIKE @item_clsno");
                sbAp.Append(" AND c.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbDy.Append(" AND c.item_brand LIKE @item_brand");
                sbAp.Append(" AND c.item_brand LIKE @item_brand");
            }

            //组装权限 
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubles single quotes so the branch code can be placed inside the quoted literals of
            // the rights conditions below.
            string safeBranchNo = currentBranchNo == null ? null : currentBranchNo.Replace("'", "''");
            // Operator 1001 skips the outer branch filter, and {2} becomes empty.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    sbWhere.Append(" AND ((trans_no='DY' and substring(aa.branch_no,1,4) IN(") .Append(branchNos).Append(")) or (trans_no='AP' and left(aa.d_branch_no,4) in (").Append(branchNos).Append(")))");
                }
                else
                {
                    if (currentBranchNo == "0000")//总部人员登录，包含配送中心
                    {
                        sbWhere.Append("  and ((trans_no='DY' and substring(aa.branch_no,1,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and substring(aa.d_branch_no,1,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" and ((trans_no='DY' and substring(aa.branch_no,1,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (trans_no='AP' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                        }
                        else
                        {
                            sbWhere.Append(" and ((trans_no='DY' and substring(aa.branch_no,1,4) = '" + safeBranchNo + "') or (trans_no='AP' and substring(aa.d_branch_no,1,4) = '" + safeBranchNo + "')) ");
                        }
                    }
                }
            }
            //商品权限
            var dataRightType = default(DataRightType);    //权限类型
            var rightDatas = string.Empty;  //权限数据
            bool usePriceDataAudit = UsePriceDataAuthorization();   //是否启用商品管理权限

            // The grant is checked on every call but only read when item rights are switched on.
            var dc = CheckDataGrant(currentOperId, out dataRightType, out rightDatas);
            if (usePriceDataAudit)
            {
                if (dc)   //门店工号登录，设置了权限才可以查询出相应的数据
                {
                    // Brand rights can narrow the class report too, because both halves join
                    // t_bd_item_info and can test c.item_brand.
                    if (dataRightType == DataRightType.BRAND)    //按品牌
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            sbDy.AppendFormat(" AND (c.item_brand IN({0})) ", rightDatas);
                            sbAp.AppendFormat(" AND (c.item_brand IN({0})) ", rightDatas);
                        }
                        else
                        {
                            sbDy.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", rightDatas);
                            sbAp.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", rightDatas);
                        }
                    }
                    else if (dataRightType == DataRightType.CLASS)   //按类别
                    {
                        sbDy.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightDatas);
                        sbAp.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightDatas);
                    }
                }
                else//总部登录，没有任何数据
                {
                    // With item rights on but no grant, both halves return nothing. The outer
                    // branch filter then has no rows to act on.
                    sbDy.Append(" AND 1=2");
                    sbAp.Append(" AND 1=2");
                }
            }

            // WHERE 1=1 lets each fragment begin with AND. The two inner clauses are never empty
            // because the join conditions are always present.
            string whereDy = sbDy.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbDy.ToString()) : "";
            string whereAp = sbAp.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbAp.ToString()) : "";
            string whereWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            // Placeholder order matters: {0} is the DY half on the t_pm tables, {1} is the AP half
            // on the t_im tables, and {2} is the outer rights filter.
            string sql = string.Format(strSQL, whereDy, whereAp, whereWhere);
            return sql;
        }

        /// <summary>
        /// Same parameter rules as the brand report. Each parameter is added under the same key
        /// test that adds its placeholder in GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    beginDate = (DateTime)date;
                }

                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A missing or unconvertible end date falls back to 9999-01-01. Today or later
                // uses time when it is given, and an earlier date ends at 23:59:59.
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    if (DateTime.Compare(((DateTime)date), (DateTime.Now).Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parms.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Trailing % for the year_no LIKE, so the input is a prefix.
                parms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No wildcard, because season_no is compared with = in GetSqlString.
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return parms;
        }
    }

}
