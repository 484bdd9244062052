/*
 * Builds the SQL and parameters for a stock in/out summary with one row per branch and per
 * mid-level item class, the class being the first four characters of the item class code, read
 * from the t_im_flow movement table. GetSqlString assembles WHERE fragments from the filter
 * dictionary and adds branch and data-right restrictions, and it stores the login branch in a
 * field. GetParams creates a parameter for each filter under the same presence test and reads that
 * field for @login_branch_no, so both must run on the same instance with GetSqlString first.
 * GetSumSqlString and GetDefaultSort supply the total row and the sort column. The grid column
 * class adds cost columns only for operators holding a cost-visibility right.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进销存汇总表（中类-前台计算）
    /// </summary>
    public class RptStockInOutSummaryMidClassAppService : BaseReportAppService<RptStockInOutSummaryMidClassDTO>
    {
        /// <summary>
        /// 系统设置（品牌数据授权是否按整码比较）
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>登录门店：GetSqlString 记下，GetParams 以 @login_branch_no 传给 SQL</summary>
        private string _loginBranchNo;
        protected override string GetSumSqlString()
        {
            // Only quantity and amount are summed for the total row; average prices are not part
            // of this list.
            string sql = "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(out_amt) AS out_amt,SUM(in_amt) AS in_amt";
            // The aliases repeat the detail column names in_qty, out_qty, out_amt and in_amt, so
            // each sum lines up with the column it totals.
            return sql;
        }
        /// <summary>
        /// 每店每中类（类别编码前四位）一行；条件、授权同大类报表，{0} 为 WHERE 子句。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool isSupVisible = false;
            BranchService svc = new BranchService();
            if (currentBranchNo == "0000" || svc.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }
            var tmp = "";
            // Rows with db_no '+' count as in and rows with '-' count as out, and each side is
            // reported as an absolute value. The average is amount over quantity rounded to 2
            // places, and it is 0 when that side's quantity sums to 0. For example, in-rows of qty
            // 3 at price 2 and qty 1 at price 6 give in_amt 12, in_qty 4 and in_avg_price 3.00.
            // The INNER JOIN drops flows with no item record. The class join keeps only
            // four-character codes, so "010203" groups under "0102", and items without such a
            // class group under a null class.
            tmp = @"
            SELECT  b.branch_no ,
                    c.branch_name ,  
                    ABS(sum(case when b.db_no = '+' then b.real_qty else 0 end)) AS in_qty,
					ABS(round((case when sum(case when b.db_no = '+' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '+' then b.real_qty else 0 end) end),2)) AS in_avg_price,
                    ABS(round(sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end),2)) AS in_amt,						                    
					ABS(sum(case when b.db_no = '-' then b.real_qty else 0 end)) AS out_qty,
					ABS(round(sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end),2)) AS out_amt,
					ABS(round((case when sum(case when b.db_no = '-' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '-' then b.real_qty else 0 end) end),2)) AS out_avg_price,   					
                    cls.item_clsno ,
                    cls.item_clsname AS item_clsname
            FROM    t_im_flow b  with(nolock)
                    INNER JOIN t_bd_item_info a  ON b.item_no=a.item_no
                    left JOIN t_bd_branch_info c ON b.branch_no=c.branch_no
                    LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=LEFT(a.item_clsno,4) and LEN(cls.item_clsno)=4 
                    LEFT JOIN t_bd_item_brand br ON br.item_brand=a.item_brand
                    LEFT JOIN t_bd_supcust_info s ON s.supcust_no=a.main_supcust AND s.supcust_flag='S'
                    {0}
                     group by b.branch_no ,c.branch_name,cls.item_clsno ,
                    cls.item_clsname";


            // Collects the AND fragments that go after WHERE 1=1.
            StringBuilder sb11 = new StringBuilder();

            // This fragment is always appended, so the builder is never empty and the query always
            // gets a WHERE clause.
            sb11.Append(" AND a.item_stock = '1'");

            // Each filter is added only when its key exists and its trimmed text is non-empty.
            // This is the same test GetParams uses, so every @name placed here has a matching
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND b.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND b.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, which turns this and the other LIKE filters into prefix
                // matches.
                sb11.Append(" AND b.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // One @item_no parameter serves both comparisons, so a flow matches on either its
                // item_no or its sheet_item.
                sb11.Append(" AND (b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Compares against the item's full class code, so a short prefix selects every
                // class beneath it.
                sb11.Append(" AND a.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND a.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND a.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Flows whose memo is one of the two gift-exchange texts are treated as trans_no
                // 'LP'; all other flows are compared on their own trans_no.
                sb11.Append(" AND (case when (b.memo='会员兑换礼品' or b.memo='前台会员兑换礼品') then 'LP' else b.trans_no end)=@trans_no");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND b.item_barcode LIKE @item_barcode");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND a.season_no = @season_id");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND a.year_no LIKE @year_no");
            }

            // The granted list is used only in the area-login branch below.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//取出操作员授权
            // Stored here for GetParams, which sends it as @login_branch_no.
            _loginBranchNo = currentBranchNo;
            // Operator "1001" gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // grantBranch is placed into the IN list as text, so it must already be a
                    // comma-separated list of quoted codes. Rows are limited to granted
                    // four-character branch prefixes under header '0000', and trade_type '1'
                    // branches are excluded.
                    sb11.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        sb11.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                    }
                    else
                    {
                        // A header branch sees branches whose header is the login branch, and it
                        // also sees itself when its trade_type is '1'. Any other branch sees only
                        // flows whose first four characters equal its own code.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb11.Append(" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header=@login_branch_no or ( trade_type='1' and branch_no=@login_branch_no)) ");
                        }
                        else
                        {
                            sb11.Append(" and left(b.branch_no,4) = @login_branch_no ");
                        }
                    }
                }
            }

            DataRightType rightType;
            string rightValue;
            bool useGrant = UsePriceDataAuthorization();
            bool HasGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);//判断当前用户是否有数据授权
            // Data rights apply only when the system setting enables them. When it is off, brand
            // and class access is not restricted here.
            if (useGrant)//判断系统是否使用数据授权
            {
                if (HasGrant)
                {
                    // Only Brand and Cls rights add a clause, and any other right type leaves the
                    // query unrestricted.
                    if (rightType == DataRightType.Brand)
                    {
                        string brandOneLevel6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the setting at "1", brand codes must match the granted list
                        // exactly. Otherwise a brand matches when its first two or first one
                        // characters are in the list.
                        if (brandOneLevel6Bit == "1")
                        {
                            sb11.AppendFormat(" AND (a.item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            sb11.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", rightValue);
                        }
                    }
                    else if (rightType == DataRightType.Cls)
                    {
                        // Like rightValue for brands, the class list is inserted as text, and it
                        // matches on the first two or first one characters of the item class.
                        sb11.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                {
                    // An operator without a grant gets a condition that is never true, so the
                    // report returns no rows.
                    sb11.Append(" AND 1=2");
                }
            }

            string where = sb11.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb11.ToString()) : "";

            // The WHERE clause goes into the {0} placeholder, which sits ahead of the GROUP BY.
            string sql = string.Format(tmp, where, isSupVisible ? "s.sup_name" : "'****'");

            return sql;
        }
        /// <summary>
        /// A filter becomes a parameter only when its key exists and its trimmed text is non-empty;
        /// a JSON null value makes Trim throw.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlparamlist = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The text is tested again here, so the parameter is added only when GetSqlString
                // has added @beginDate.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound used when the text is non-empty but does not convert to a
                // date.
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    date = (DateTime)beginDate;
                }
                sqlparamlist.Add(new SqlParameter("@beginDate", date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound used when the text is non-empty but does not convert to a
                // date.
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // For an end date of today or later with a cut-off time supplied, that time is
                    // the upper bound instead of the end of the day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        date = (DateTime)time;
                    }
                    else
                    {
                        // A plain date becomes its last whole second, e.g. 2020-03-05 becomes
                        // 2020-03-05 23:59:59.
                        date = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlparamlist.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % makes this a prefix match for a LIKE comparison, e.g. "01"
                // becomes "01%".
                sqlparamlist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id and trans_no are passed without %, as exact values.
                sqlparamlist.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // "[code]name" form, e.g. "[S001]Shop", yields the exact code "S001"; other text
                // becomes a prefix with %.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains("[") && supcust_no.Contains("]"))
                {
                    // For "[S001]Shop", ']' is at index 5, so Substring(1, 4) returns "S001".
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    sqlparamlist.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    // Text not in bracket form is matched as a prefix against the item's main
                    // supplier.
                    sqlparamlist.Add(new SqlParameter("@supcust_no", supcust_no + '%'));
                }
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Compared with = in the SQL, so a gift-exchange flow is selected by passing "LP".
                sqlparamlist.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // The only filter that appends a string "%" rather than the char '%'; both produce
                // the same text.
                sqlparamlist.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlparamlist.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }
            // Added on every call, whether or not the SQL uses it. If GetSqlString has not run,
            // the value is an empty string.
            sqlparamlist.Add(new SqlParameter("@login_branch_no", _loginBranchNo ?? string.Empty));
            return sqlparamlist;
        }
        protected override string GetDefaultSort()
        {
            // Sub-category rows are sorted by branch only.
            string strOrderColumn = "branch_no";
            // The name must match a column in the SELECT list above.
            return strOrderColumn;
        }
    }
    /// <summary>
    /// 处理人员权限
    /// </summary>
    public class RptStockInOutSummaryMidClassGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The four cost columns are added only for operators holding one of the two
        /// cost-visibility rights; others never see them.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex skips 19, leaving that slot for a column between the in and out groups.
            var in_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryMidClass", field = "in_avg_price", title = "进项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            // The average-price columns use the price formatter and the amount columns use the
            // amount formatter. All four start visible and printable.
            var in_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryMidClass", field = "in_amt", title = "进项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var out_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryMidClass", field = "out_avg_price", title = "出项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var out_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryMidClass", field = "out_amt", title = "出项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            OperGrantService operGrantService = new OperGrantService();
            // Rights are looked up on every call, so a change to an operator's grants shows up the
            // next time the columns are built.
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // The else-if adds the same columns once even if the operator holds both rights.
            if (priceRights.Contains(PriceGrantType.A成本金额可见))
            {
                // The columns are appended to the caller's list in place, and nothing in the list
                // is removed or replaced.
                cols.Add(in_avg_price);
                cols.Add(in_amt);
                cols.Add(out_avg_price);
                cols.Add(out_amt);
            }
            else if (priceRights.Contains(PriceGrantType.B成本金额可见不可改))
            {
                cols.Add(in_avg_price);
                cols.Add(in_amt);
                cols.Add(out_avg_price);
                cols.Add(out_amt);
            }
        }
    }
}
