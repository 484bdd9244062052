/*
 * Defines the row type, query and grid columns for a salesperson target-and-commission report over
 * t_vip_saleman_plan_result. Each measure appears as four columns: target, completed, base
 * commission and extra commission. GetSqlString combines optional month and salesperson filters
 * with a branch-permission clause built from the current operator, branch and login type, and
 * GetParams turns the chosen date into the year and month values those filters expect.
 * RptSaleManPlanAnalysisColumnSpec adds four extra grid columns for one measure, but only when the
 * service's TradeVersions is "2".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 导购业绩指标统计
    /// </summary>
    public class RptSaleManPlanAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 导购
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 导购名称
        /// </summary>
        public string sale_name { get; set; }

        #region 新增会员数、孕妇
        /// <summary>
        /// 新增会员数-目标数量
        /// </summary>
        public decimal? vip_qty { get; set; }
        /// <summary>
        /// 新增会员数-已完成数量 
        /// </summary>
        public decimal? vip_qty_r { get; set; }
        /// <summary>
        /// 新增会员数-基础提成 
        /// </summary>
        public decimal? vip_qty_n_r { get; set; }
        /// <summary>
        /// 新增会员数-额外提成 
        /// </summary>
        public decimal? vip_qty_o_r { get; set; }

        /// <summary>
        /// 新增孕妇数-目标数量
        /// </summary>
        public decimal? yf_qty { get; set; }
        /// <summary>
        /// 新增孕妇数-已完成数量 
        /// </summary>
        public decimal? yf_qty_r { get; set; }
        /// <summary>
        /// 新增孕妇数-基础提成 
        /// </summary>
        public decimal? yf_qty_n_r { get; set; }
        /// <summary>
        /// 新增孕妇数-额外提成 
        /// </summary>
        public decimal? yf_qty_o_r { get; set; }

        #endregion

        #region 小票方式销售数量、金额（不含商城）
        /// <summary>
        /// 小票方式销售数量-目标数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 小票方式销售数量-已完成数量 
        /// </summary>
        public decimal? sale_qty_r { get; set; }
        /// <summary>
        /// 小票方式销售数量-基础提成 
        /// </summary>
        public decimal? sale_qty_n_r { get; set; }
        /// <summary>
        /// 小票方式销售数量-额外提成 
        /// </summary>
        public decimal? sale_qty_o_r { get; set; }


        /// <summary>
        /// 小票方式销售金额-目标数量
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 小票方式销售金额-已完成数量 
        /// </summary>
        public decimal? sale_amt_r { get; set; }
        /// <summary>
        /// 小票方式销售金额-基础提成 
        /// </summary>
        public decimal? sale_amt_n_r { get; set; }
        /// <summary>
        /// 小票方式销售金额-额外提成 
        /// </summary>
        public decimal? sale_amt_o_r { get; set; }
        #endregion

        #region 绑定导购方式销售数量、金额+（商城）
        /// <summary>
        /// 绑定导购方式销售数量-目标数量
        /// </summary>
        public decimal? allsale_qty { get; set; }
        /// <summary>
        /// 绑定导购方式销售数量-已完成数量 
        /// </summary>
        public decimal? allsale_qty_r { get; set; }
        /// <summary>
        /// 绑定导购方式销售数量-基础提成 
        /// </summary>
        public decimal? allsale_qty_n_r { get; set; }
        /// <summary>
        /// 绑定导购方式销售数量-额外提成 
        /// </summary>
        public decimal? allsale_qty_o_r { get; set; }



        /// <summary>
        /// 绑定导购方式销售金额-目标数量
        /// </summary>
        public decimal? allsale_amt { get; set; }
        /// <summary>
        /// 绑定导购方式销售金额-已完成数量 
        /// </summary>
        public decimal? allsale_amt_r { get; set; }
        /// <summary>
        /// 绑定导购方式销售金额-基础提成 
        /// </summary>
        public decimal? allsale_amt_n_r { get; set; }
        /// <summary>
        /// 绑定导购方式销售金额-额外提成 
        /// </summary>
        public decimal? allsale_amt_o_r { get; set; }

        #endregion

        #region 退货数量
        /// <summary>
        /// 退货数量-目标数量
        /// </summary>
        public decimal? ret_qty { get; set; }
        /// <summary>
        /// 退货数量-已完成数量 
        /// </summary>
        public decimal? ret_qty_r { get; set; }
        /// <summary>
        /// 退货数量-基础提成 
        /// </summary>
        public decimal? ret_qty_n_r { get; set; }
        /// <summary>
        /// 退货数量-额外提成 
        /// </summary>
        public decimal? ret_qty_o_r { get; set; }
        #endregion

        #region 平均单价 
        /// <summary>
        /// 平均单价-目标数量
        /// </summary>
        public decimal? avg_price { get; set; }
        /// <summary>
        /// 平均单价-已完成数量 
        /// </summary>
        public decimal? avg_price_r { get; set; }
        /// <summary>
        /// 平均单价-基础提成 
        /// </summary>
        public decimal? avg_price_n_r { get; set; }
        /// <summary>
        /// 平均单价-额外提成 
        /// </summary>
        public decimal? avg_price_o_r { get; set; }
        #endregion
 

    }

    /// <summary>
    /// 导购业绩指标统计
    /// </summary>
    public class RptSaleManPlanAnalysisAppService : BaseReportAppService<RptSaleManPlanAnalysisDTO>
    {
        #region GetSqlString
        /// <summary>
        /// 取得查询 SQL
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店属性</param>
        /// <param name="isAreaLogin">门店登录还是大区登录</param> 
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner join to t_rm_saleman drops plan rows whose sale_id has no salesperson
            // record. {0} receives the month and salesperson filters and {1} the permission
            // clause. Both are empty when unused, which leaves just where 1=1.
            string body = @" select t_vip_saleman_plan_result.sale_id, t_rm_saleman.sale_name,vip_qty,vip_qty_r,vip_qty_n_r ,vip_qty_o_r ,
                                yf_qty ,yf_qty_r,yf_qty_n_r,yf_qty_o_r ,sale_qty  ,sale_qty_r  ,sale_qty_n_r ,sale_qty_o_r ,
		                        sale_amt  ,sale_amt_r  ,sale_amt_n_r ,sale_amt_o_r ,allsale_qty  ,allsale_qty_r  ,allsale_qty_n_r ,allsale_qty_o_r ,
		                        allsale_amt  ,allsale_amt_r  ,allsale_amt_n_r ,allsale_amt_o_r ,ret_qty  ,ret_qty_r  ,ret_qty_n_r ,ret_qty_o_r ,
		                        avg_price  ,avg_price_r  ,avg_price_n_r ,avg_price_o_r 
                                from t_vip_saleman_plan_result join t_rm_saleman on t_vip_saleman_plan_result.sale_id=t_rm_saleman.sale_id
                                where 1=1 {0} {1} ";
            StringBuilder whereSql = new StringBuilder();
            StringBuilder grantSql = new StringBuilder();
            // A non-blank date adds filters on plan_year and plan_month. GetParams must produce
            // @year and @month under the same condition.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_vip_saleman_plan_result.plan_year= @year and t_vip_saleman_plan_result.plan_month= @month");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // GetParams gives @sale_man no wildcard, so this LIKE matches the exact id unless
                // the input itself contains a pattern character.
                whereSql.Append(" AND t_vip_saleman_plan_result.sale_id like @sale_man ");
            }
            #region 权限设置

            // GetGrantBranch comes from the base class. Its text is placed verbatim into the SQL
            // below, both inside IN(...) and after =, so it must already be usable as SQL in those
            // positions.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo,true);
            // Operator "1001" gets no permission clause. For everyone else, branch "0000" with
            // isAreaLogin false takes the last path, which excludes branches whose header is not
            // '0000' or whose trade_type is '1'.
            if (currentOperId != "1001")
            {
                //总部的不受限制
                if (currentBranchNo != "0000" || ((currentBranchNo == "0000" && isAreaLogin != false)))
                {
                    // Reached when the branch is not "0000", or when it is "0000" and isAreaLogin
                    // is true.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // With trade type "1", the allowed branches are those whose branch_header
                        // equals grantBranch, plus grantBranch itself when its trade_type is '1'.
                        // Otherwise only the listed branches are allowed. Both paths compare the
                        // first four characters of the salesperson's branch_no.
                        if (currentBranchTradeType == "1")
                        {
                            //直营店可以查看自己门店，和加盟店的
                            grantSql.Append(" AND left(t_rm_saleman.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            grantSql.Append(" AND left(t_rm_saleman.branch_no,4) IN(" + grantBranch + ")");
                        }
                    }
                    else
                    {
                        // 1=2 is never true, so an operator with no granted branches sees no rows
                        // rather than every row.
                        grantSql.Append(" AND 1=2");
                    }
                }
                else
                {
                    //总部非加盟店可以看所有门店
                    grantSql.Append(" AND left(t_rm_saleman.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' or trade_type='1')");
                }
            }
            #endregion

            var sql = string.Format(body, whereSql.ToString(), grantSql.ToString());
            return sql;
        }
        #endregion

        protected override string GetSumSqlString()
        {
            // Totals for every measure except avg_price and avg_price_r, which this list leaves
            // out. Each sum is aliased to its detail column name.
            string sum = @"sum(vip_qty) as vip_qty,
                            sum(vip_qty_r) as vip_qty_r,
                            sum(vip_qty_n_r) as vip_qty_n_r,
                            sum(vip_qty_o_r) as vip_qty_o_r,
                            sum(yf_qty) as yf_qty,
                            sum(yf_qty_r) as yf_qty_r,
                            sum(yf_qty_n_r) as yf_qty_n_r,
                            sum(yf_qty_o_r) as yf_qty_o_r,
                            sum(sale_qty) as sale_qty,
                            sum(sale_qty_r) as sale_qty_r,
                            sum(sale_qty_n_r) as sale_qty_n_r,
                            sum(sale_qty_o_r) as sale_qty_o_r,
                            sum(sale_amt) as sale_amt,
                            sum(sale_amt_r) as sale_amt_r,
                            sum(sale_amt_n_r) as sale_amt_n_r,
                            sum(sale_amt_o_r) as sale_amt_o_r,
                            sum(allsale_qty) as allsale_qty,
                            sum(allsale_qty_r) as allsale_qty_r,
                            sum(allsale_qty_n_r) as allsale_qty_n_r,
                            sum(allsale_qty_o_r) as allsale_qty_o_r,
                            sum(allsale_amt) as allsale_amt,
                            sum(allsale_amt_r) as allsale_amt_r,
                            sum(allsale_amt_n_r) as allsale_amt_n_r,
                            sum(allsale_amt_o_r) as allsale_amt_o_r,
                            sum(ret_qty) as ret_qty,
                            sum(ret_qty_r) as ret_qty_r,
                            sum(ret_qty_n_r) as ret_qty_n_r,
                            sum(ret_qty_o_r) as ret_qty_o_r,
                            sum(avg_price_n_r) as avg_price_n_r,
                            sum(avg_price_o_r) as avg_price_o_r ";
            return sum;
        }

        /// <summary>
        /// Only date and sale_man produce parameters here. Everything the permission clause needs
        /// is already written into the SQL text.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // GetSqlString writes the year and month placeholders under this same test, so the two
            // checks must stay aligned.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["date"].ToObject<DateTime?>(); ;
                if (date != null)
                {
                    DateTime? date_ = (DateTime)date;
                    // The date is split into text parts: the year is its digits, and the month is
                    // padded to two digits, so March gives "03" and November gives "11".
                    string y = ((DateTime)date_).Year.ToString(), m = ((DateTime)date_).Month.ToString();
                    if (m.Length < 2)
                    {
                        m = "0" + m;
                    }
                    // Both values are passed as strings, not numbers.
                    parameters.Add(new SqlParameter("@year", y));
                    parameters.Add(new SqlParameter("@month", m));
                }
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim()));
            }

            return parameters;
        }

        protected override string GetDefaultSort()
        {
            return "sale_id desc";
        }
    }


    /// <summary>
    /// 导购业绩指标统计列设置
    /// </summary>
    public class RptSaleManPlanAnalysisColumnSpec : IGridColumnSpec
    { 
        /// <summary>
        /// Creates a report service only to read its TradeVersions. When that is "2", four yf_qty
        /// columns (target, completed, base and extra commission) are appended with orderIndex 6 to
        /// 9; otherwise cols is left unchanged. The columns are added without checking whether cols
        /// already holds them.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            RptSaleManPlanAnalysisAppService app = new RptSaleManPlanAnalysisAppService();
            bool tradeVerstion = app.TradeVersions == "2";
            if (tradeVerstion)
            {
                // The four definitions are identical except for field, title, formatter and
                // orderIndex. The count columns use the qty formatter and the two commission
                // columns use amount.
                t_sys_grid_column_setting newYfCol = new t_sys_grid_column_setting
                    {
                        flag = "RptSaleManPlanAnalysis",
                        field = "yf_qty",
                        title = "新增孕妇目标数量",
                        width = 140,
                        align = "right",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = "0",
                        hidden = "0",
                        checkbox = "0",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 6,
                        operId = "",
                    };
                t_sys_grid_column_setting newYfRCol = new t_sys_grid_column_setting
                {
                    flag = "RptSaleManPlanAnalysis",
                    field = "yf_qty_r",
                    title = "新增孕妇已完成数量",
                    width = 140,
                    align = "right",
                    halign = "center",
                    formatter = "qty",
                    editor = "",
                    sortable = "0",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 7,
                    operId = "",
                };
                t_sys_grid_column_setting newYfNRCol = new t_sys_grid_column_setting
                {
                    flag = "RptSaleManPlanAnalysis",
                    field = "yf_qty_n_r",
                    title = "新增孕妇基础提成",
                    width = 140,
                    align = "right",
                    halign = "center",
                    formatter = "amount",
                    editor = "",
                    sortable = "0",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 8,
                    operId = "",
                };
                t_sys_grid_column_setting newYfORCol = new t_sys_grid_column_setting
                {
                    flag = "RptSaleManPlanAnalysis",
                    field = "yf_qty_o_r",
                    title = "新增孕妇额外提成",
                    width = 140,
                    align = "right",
                    halign = "center",
                    formatter = "amount",
                    editor = "",
                    sortable = "0",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 9,
                    operId = "",
                };
                // Added in orderIndex order. Every new column carries the flag
                // RptSaleManPlanAnalysis and an empty operId.
                cols.Add(newYfCol);
                cols.Add(newYfRCol);
                cols.Add(newYfNRCol);
                cols.Add(newYfORCol);
            }
        }
    }
}
