/*
 * Supplies the report-specific parts of a promotion summary report: a fixed default sort and a
 * list of SQL parameters built from JSON filter conditions. A condition produces a parameter only
 * when its key is present and its trimmed text is not blank, so the parameter list changes with
 * the filters the caller sends. Date filters become a lower and an upper time bound, and code
 * filters become prefix patterns. The DTO adds brand, class name and extension text columns to the
 * base report row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 优惠分析明细
    /// </summary>
    public partial class RptPromotionSumQueryAppService : BaseReportAppService<RptPromotionSumQueryDTO>
    {
        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by branch first and then by item within each branch.
            return "branch_no asc,item_no asc";
        }
        #region 自定义
        /// <summary>
        /// 获取SQL查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // The begin bound is inclusive from the start of the given day, because the date is
            // passed as is with a zero time part. If the token cannot be read as a date,
            // 1900-01-01 00:00 is used.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime minDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDt != null)
                {
                    minDate = beginDt.Value;
                }
                sqlParameters.Add(new SqlParameter("@beginDate", minDate));
            }
            // The end bound is moved to the last second of the given day, so the whole end day is
            // included.
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDt = conditions["endDate"].ToObject<DateTime?>();
                DateTime maxDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDt != null)
                {
                    // If the end date is today or later and a cut-off time was supplied, that time
                    // is the bound instead of end of day. For example, an end date of today with a
                    // time of 10:30 today gives 10:30, not 23:59:59.
                    if (DateTime.Compare(endDt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        maxDate = time.Value;
                    }
                    else
                    {
                        // An end date before today, or any end date when no time is given, becomes
                        // that day at 23:59:59.
                        maxDate = endDt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParameters.Add(new SqlParameter("@endDate", maxDate));
            }
            // Each code filter is trimmed and then gets a trailing %, the SQL wildcard for any
            // suffix. For example, " 01 " becomes "01%". The same pattern is used for the filters
            // below.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !String.IsNullOrEmpty(conditions["plan_no"].ToObject<String>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<String>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<String>().Trim() + "%"));
            }
            return sqlParameters;
        }

        #endregion
    }
    /// <summary>
    /// DTO
    /// </summary>
    public partial class RptPromotionSumQueryDTO : BaseReportDTO
    {
        #region 自定义
        /// <summary>
        /// 柜组名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 扩展2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 扩展3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 扩展4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 扩展5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 扩展6
        /// </summary>
        public string pro_code6 { get; set; }
        #endregion
    }

}
