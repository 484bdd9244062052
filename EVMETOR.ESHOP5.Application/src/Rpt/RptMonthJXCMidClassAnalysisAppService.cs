/*
 * Supplies the monthly mid-class stock-movement report with its default sort column, and turns the
 * request's filter conditions into SQL parameters for the base report service. A filter becomes a
 * parameter only when its key is present and its value is not blank after trimming.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月进销存中类分析表
    /// </summary>
    public partial class RptMonthJXCMidClassAnalysisAppService : BaseReportAppService<RptMonthJXCAnalysisDTO>
    {

        /// <summary>
        /// 设置默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // The sort key is the branch class number.
            return "branch_clsno";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Starts empty, so a request with no usable filters yields an empty list.
            List<SqlParameter> parameters = new List<SqlParameter>();
            //月份
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                // The month is passed trimmed and without a wildcard, so it is meant to match
                // exactly.
                parameters.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            //机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The other filters get a trailing "%", which suits prefix matching with LIKE. For
                // example, a branch_no of " 01 " becomes "01%".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //商品条码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //供应商编码
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // Parameter order follows the checks above, and names appear only for the filters that
            // were supplied.
            return parameters;
        }
    }
}
