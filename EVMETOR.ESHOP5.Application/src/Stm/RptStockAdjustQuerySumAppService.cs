/*
 * Builds a per-item stock adjustment summary from approved adjustment sheets. Each item's quantity
 * and amount are split into outbound (direction '-') and inbound ('+'), plus a net figure in which
 * outbound counts as negative. GetSqlString stores the login branch in a field and then delegates
 * to BuildSql. BuildSql fills the query's {0} slot with user filters, branch-scope rules and
 * data-rights clauses. GetParams then supplies the matching parameters, including the stored
 * branch as @login_branch_no. The presence tests in BuildSql and GetParams match, so each filter
 * placeholder gets a parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock adjustment summary per item. It totals outbound, inbound and net quantity and amount.
    /// </summary>
    public class RptStockAdjustQuerySumAppService : BaseReportAppService<RptStockAdjustQuerySumDTO>
    {
        /// <summary>登录门店：GetSqlString 记下，GetParams 以 @login_branch_no 传给 SQL</summary>
        private string _loginBranchNo;

        /// <summary>
        /// byReason is always false here, so this report's rows carry no reason column and the
        /// reason property stays unset.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // GetParams takes no branch argument, so the value is kept on the instance. GetParams
            // reads whatever the last GetSqlString call on this instance stored.
            _loginBranchNo = currentBranchNo;
            return BuildSql(false, conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
        }

        /// <summary>
        /// 已审核库存调整单（OO）按商品汇总出库（db_no '-'）、入库（'+'）与净额；byReason 时再按原因分行
        /// （原因分组报表用）。{0} 为条件，插在 GROUP BY 之前；登录门店为参数 @login_branch_no。
        /// </summary>
        internal string BuildSql(bool byReason, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // The SQL must contain no other braces, because string.Format fills {0}. Example: 5
            // units out and 3 in, both at price 2, give Creal_qty 5, Csub_amt 10, Rreal_qty 3,
            // Rsub_amt 6, real_qty -2 and sub_amt -4. A db_no other than '+' or '-' adds zero
            // everywhere. With byReason, grouping also uses reason_no, so one item can yield
            // several rows.
            string sql = @"SELECT 
                        a.item_no,b.item_name,b.item_subno,b.item_size,b.unit_no,
                        SUM(case when m.db_no='-' then a.real_qty else 0 end) as Creal_qty, --出库数量
                        SUM(case when m.db_no='-' then a.real_qty*a.valid_price else 0 end) as Csub_amt, --出库金额
                        SUM(case when m.db_no='+' then a.real_qty else 0 end) as Rreal_qty, --入库数量
                        SUM(case when m.db_no='+' then a.real_qty*a.valid_price else 0 end) as Rsub_amt, --入库金额
                        SUM(case when m.db_no='-' then a.real_qty*-1 when m.db_no='+' then a.real_qty else 0 end) as real_qty, --汇总数量
                        SUM(case when m.db_no='-' then a.real_qty*a.valid_price*-1 when m.db_no='+' then a.real_qty*a.valid_price else 0 end) as sub_amt --汇总金额
                        " + (byReason ? ",reason=isnull((select code_name from t_bd_base_code where type_no='OO' and code_id=isnull(m.reason_no,'')),'无')" : "") + @"
                        FROM 
                        t_im_sheet_detail a,
                        t_im_sheet_master m,
                        t_bd_item_info b,
                        t_bd_branch_info h
                        WHERE a.item_no = b.item_no and  
                              a.sheet_no = m.sheet_no and
                              left(m.branch_no,4)= h.branch_no and 
                              m.approve_flag = 1 and
                              m.trans_no = 'OO' and
                              m.work_date between @beginDate and @endDate 
                              {0}
                              group by A.item_no,B.item_name,B.item_subno,B.item_size,B.unit_no" + (byReason ? ",m.reason_no" : "");

            // Every clause starts with AND so it can follow the date condition directly. An empty
            // builder leaves the query unchanged apart from the grouping.
            StringBuilder sbFilter = new StringBuilder();
            // 与 GetParams 的判断一致
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // GetParams appends %, so this LIKE acts as a prefix match on the sheet's branch.
                sbFilter.Append(" AND m.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND m.order_man like @order_man ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND b.item_clsno like @item_clsno ");
            }

            // Fetched for every operator, but the result is used only in the area-login case
            // below.
            string grantBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch scoping at all.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)//区域登录只能查询本区域的数据
                {
                    // Area login keeps sheets whose four-character branch is in the granted list
                    // and whose branch row has header '0000' and trade type other than '1'.
                    sbFilter.Append(" AND left(m.branch_no,4) IN(" + grantBranchNos + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else if (currentBranchNo == "0000")
                {
                    // Head-office login without area sees every branch under header '0000' except
                    // those with trade type '1'.
                    sbFilter.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                }
                else if (this.IsBranchHeader(currentBranchNo))
                {
                    // A header branch sees the branches it heads, and also itself when its own
                    // trade type is '1'.
                    sbFilter.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header=@login_branch_no or ( trade_type='1' and branch_no=@login_branch_no)) ");
                }
                else
                {
                    // Any other branch sees only sheets whose first four branch characters equal
                    // its own number.
                    sbFilter.Append(" and left(m.branch_no,4) = @login_branch_no ");
                }
            }

            //数据权限过滤
            DataRightType dataRightType;
            string brandOrCats;
            // brandOrCats is inserted as-is into the IN lists below, so its format must already be
            // a valid SQL list.
            bool hasDataAuth = CheckDataGrant(currentOperId, out dataRightType, out brandOrCats);
            // When price data authorization is off, no rights clause is added, whatever
            // CheckDataGrant returned.
            if (UsePriceDataAuthorization())
            {
                if (!hasDataAuth)
                {
                    // 1=2 keeps the query valid but returns no rows when the operator has no data
                    // grant.
                    sbFilter.Append(" AND 1=2");
                }
                else if (dataRightType == DataRightType.Brand)
                {
                    // Setting "1" matches whole brand codes. Otherwise a brand matches when its
                    // first two or its first one characters are in the list.
                    if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                    {
                        sbFilter.AppendFormat(" AND (b.item_brand IN({0})) ", brandOrCats);
                    }
                    else
                    {
                        sbFilter.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", brandOrCats);
                    }
                }
                else if (dataRightType == DataRightType.Class)
                {
                    // Class rights compare the first two or first one characters of the category
                    // code.
                    sbFilter.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", brandOrCats);
                }
            }
            // The collected filter text replaces {0}, just before GROUP BY.
            return string.Format(sql, sbFilter);
        }

        /// <summary>
        /// Amount totals are computed here regardless of rights. Whether amount columns are shown
        /// is decided by the grid column control.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Each alias matches a nullable decimal on the row type, so the total row binds by
            // name.
            return "SUM(Creal_qty) AS Creal_qty,SUM(Csub_amt) AS Csub_amt,SUM(Rreal_qty) AS Rreal_qty,SUM(Rsub_amt) AS Rsub_amt,SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Dates are always added. Branch, item, maker and category are prefix filters, added only
        /// when non-blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();


            // Defaults used when a date is missing or unparsable, so the range spans 1900 to 9999.
            var begindate = new DateTime(1900, 1, 1, 0, 0, 0);
            var enddate = new DateTime(9999, 1, 1, 0, 0, 0);
            // The ?. makes a JSON null count as blank, so that filter is skipped rather than
            // failing on Trim.
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    begindate = dt.Value;
                }
            }
            // The name must match the @beginDate spelling in BuildSql's query.
            ps.Add(new SqlParameter("@beginDate", begindate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                // If today is D and endDate is D with a time T supplied, the bound is T. If
                // endDate is D-1, the bound is D-1 23:59:59. The offset is added to whatever time
                // of day the value already carries.
                if (dt.HasValue)
                {
                    // For today or a future end day, a supplied query time is the upper bound.
                    // Otherwise the bound runs to the end of the chosen day.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        // For example, day D becomes D 23:59:59.
                        enddate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            // Always added, because the query's BETWEEN always refers to @endDate.
            ps.Add(new SqlParameter("@endDate", enddate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // Trim without ?. is reached only after the check above has confirmed a non-blank
                // string.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // Every parameter added from here on exists only when BuildSql appended the matching
            // LIKE clause, because both use the same test.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                // Prefix match: "100" matches items 100, 1001 and 100A.
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            // Order maker is matched by prefix too, so "Li" matches any maker name starting with
            // it.
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                ps.Add(new SqlParameter("@order_man",
                    conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            // Category codes are prefix-matched, so a parent category code also selects its
            // subcategories' codes that start with it.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno",
                    conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            }

            // Added unconditionally, so the header-branch and ordinary-branch clauses always find
            // it. If GetSqlString has not run on this instance, the value is an empty string.
            ps.Add(new SqlParameter("@login_branch_no", _loginBranchNo ?? string.Empty));
            return ps;
        }
    }

    /// <summary>
    /// Properties bind by name to the query's column aliases. The reason property receives a value
    /// only from the by-reason query.
    /// </summary>
    public class RptStockAdjustQuerySumDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品副编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 计量单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 出库数量
        /// </summary>
        public decimal? Creal_qty { get; set; }
        /// <summary>
        /// 入库数量
        /// </summary>
        public decimal? Rreal_qty { get; set; }
        /// <summary>
        /// 汇总数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 出库金额
        /// </summary>
        public decimal? Csub_amt { get; set; }
        /// <summary>
        /// 入库金额
        /// </summary>
        public decimal? Rsub_amt { get; set; }
        /// <summary>
        /// 汇总金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string reason { get; set; }
    }
}
