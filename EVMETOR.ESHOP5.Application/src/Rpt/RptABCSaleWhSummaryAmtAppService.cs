/*
 * Runs the warehouse-level ABC sales analysis through the sp_RptABCSaleWhSummary stored procedure
 * and tells the report base class how to total, sort and filter its rows. GetSPSqlString supplies
 * the exec text and GetSPParams binds every named parameter it uses. GetSumSqlString,
 * GetDefaultSort and GetParams give the totals expression, the default ordering and the optional
 * filters. The profit service sends the same procedure the same parameters and differs only in the
 * fixed sort-type argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.DCM;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Application.Core;
using JALVINO.Mall.Service;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售物料毛利ABC分析表
    /// </summary>
    public class RptABCSaleWhSummaryAmtAppService : BaseReportAppService<RptABCSaleWhSummaryAmtDTO>
    {
        /// <summary>
        /// 返回SQL 
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals the three measures under their own column names, matching the sale_qty,
            // sale_amt and profit_amt properties of the DTO.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }
        /// <summary>
        /// 排序规则
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Orders rows within each branch by abc_type ascending, then by sale_amt from largest
            // to smallest.
            return "branch_no, abc_type asc, sale_amt desc";
        }
        protected override string GetSPSqlString()
        {
            // Each @ placeholder here must have a SqlParameter of the same name in GetSPParams.
            // The sort-type argument is the literal '3', where the profit service passes '4'.
            return "exec sp_RptABCSaleWhSummary" +
                //分公司编码
                 " @branch_no," +
                //开始日期
                " @beginDate," +
                //结束日期
                " @endDate," +
                //物料类别
                " @item_clsno," +
                //品牌编码
                " @item_brand," +
                //毛利统计数据权限
                " @DataGrantBranch," +
                //排序类型
                 " '3'," +
                //操作员
                " @oper_id";

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // Each filter is added only when its key exists and its trimmed value is non-empty,
            // and it gets a trailing % for prefix matching. For example, a brand of " 05 " becomes
            // "05%", and a blank brand adds no parameter. The time argument is not read.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo,bool isAreaLogin,string currentAreaNo)
        {
            var paras = new List<SqlParameter>();
            // This is computed on every call but reaches the procedure only for operators other
            // than "1001" on branches other than "0000"; either of those values sends an empty
            // string instead.
            string dataGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Unlike GetParams, all seven parameters are always sent and values are not trimmed. A
            // missing branch, class or brand becomes "%", and an empty value also ends up as "%".
            // Missing dates fall back to 1970-01-01 and to DateTime.MaxValue formatted yyyy-MM-dd,
            // which is 9999-12-31 in the Gregorian calendar.
            paras.Add(new SqlParameter("@branch_no", conditions.Keys.Contains("branch_no") ? conditions["branch_no"].ToObject<string>() + "%" : "%"));
            paras.Add(new SqlParameter("@beginDate", conditions.Keys.Contains("beginDate") ? conditions["beginDate"].ToObject<string>() : "1970-01-01"));
            paras.Add(new SqlParameter("@endDate", conditions.Keys.Contains("endDate") ? conditions["endDate"].ToObject<string>() : DateTime.MaxValue.ToString("yyyy-MM-dd")));
            paras.Add(new SqlParameter("@item_clsno", conditions.Keys.Contains("item_clsno") ? conditions["item_clsno"].ToObject<string>() + "%" : "%"));
            paras.Add(new SqlParameter("@item_brand", conditions.Keys.Contains("item_brand") ? conditions["item_brand"].ToObject<string>() + "%" : "%"));
            paras.Add(new SqlParameter("@DataGrantBranch", currentOperId != "1001" && currentBranchNo != "0000" ? dataGrantBranch : ""));
            paras.Add(new SqlParameter("@oper_id", currentOperId));
            return paras;
        }
    }

    /// <summary>
    /// 销售按物料ABC（金额）分类汇总表
    /// </summary>
    public class RptABCSaleSummaryAmtDTO : BaseReportDTO
    {
        public string item_no { set; get; }
        public string item_name { set; get; }
        public string unit_no { set; get; }
        public string item_size { set; get; }
        public decimal? sale_qty { set; get; }
        public decimal? sale_amt { set; get; }
        public decimal? profit_amt { set; get; }
        public decimal? amt_rate { set; get; }
        public decimal? all_amt_rate { set; get; }
        public string abc_type { set; get; }
    }
    /// <summary>
    /// 销售按物料ABC分类(金额)(按仓库)
    /// </summary>
    public class RptABCSaleWhSummaryAmtDTO : RptABCSaleSummaryAmtDTO
    {
        public string wh_no { set; get; }
        public string wh_name { set; get; }
        public decimal? price { set; get; }
        public decimal? sale_price { set; get; }
    }
}
