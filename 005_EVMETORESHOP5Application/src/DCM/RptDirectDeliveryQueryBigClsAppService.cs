using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 综合调拨查询大类统计AppService
    /// </summary>
    public class RptDirectDeliveryQueryBigClsAppService : BaseReportAppService<RptDirectDeliveryQueryClassDTO>
    {
        /// <summary>
        /// Kept as a field; GetParams below does not read it.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// 查询时求和字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Every alias matches its source column name, so the total row fills the same DTO
            // properties as the detail rows.
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }
        
        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the sending branch when the request names no sort field.
            return "branch_no";
        }

        /// <summary>
        /// 页面搜索框参数
        /// </summary>
        /// <param name="conditions">搜索的字段</param>
        /// <param name="time">修改日期</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Only filters with a non-blank value get a parameter, so a missing key and a blank
            // value behave the same.
            List<SqlParameter> listParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text is present but converts to no date, the start falls back to
                // 1900-01-01, which in effect sets no lower bound.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date_start = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    date_start = beginDate.Value;
                }
                listParam.Add(new SqlParameter("@beginDate", date_start));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the text converts to no date, the end falls back to year 9999, which in
                // effect sets no upper bound.
                DateTime date_end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // If the end day is today or later and a cut-off time was passed, the range
                    // ends at that cut-off instead of at the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        date_end = time.Value;
                    }
                    else
                    {
                        // An earlier end day is stretched to include its whole day. For example, a
                        // day at 00:00:00 becomes the same day at 23:59:59.
                        date_end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                listParam.Add(new SqlParameter("@endDate", date_end));
            }
            //调出机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes this a prefix match. For example, "01" matches branch
                // codes "01", "012" and "0150". The same applies to every code filter below.
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //调入机构
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }

            //门店类别
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Store-category filter; only this big-class report accepts it.
                listParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品类型
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // Parameter names must match the placeholders in the report SQL; any extra or missing
            // name there changes which rows are returned.
            return listParam;
        }
        
    }
}
