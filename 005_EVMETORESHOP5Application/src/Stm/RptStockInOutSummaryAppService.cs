using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品进销存汇总表报表应用服务实现
    /// </summary>
    public class RptStockInOutSummaryAppService : BaseReportAppService<RptStockInOutSummaryDTO>
    {

        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// 获取合计Sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            return "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(out_amt) AS out_amt,SUM(in_amt) AS in_amt";
        }

        /// <summary>
        /// 获取Sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();

            #region 日期

            // A key whose value is blank or only spaces adds no parameter, so the query text must
            // not reference @beginDate in that case.
            if (conditions.ContainsKey("beginDate") && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                DateTime? beginDate_o = conditions["beginDate"].ToObject<DateTime?>();
                // A value that deserializes to null still binds a parameter, falling back to the
                // start of 1900 so the lower bound admits every row.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate_o.HasValue)
                {
                    beginDate = beginDate_o.Value;
                }
                param.Add(new SqlParameter("@beginDate", beginDate));
            }
            // Same rule as the begin date: a blank value binds nothing, and a null value falls
            // back to a far-future bound.
            if (conditions.ContainsKey("endDate") && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                DateTime? endDate_o = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate_o.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time when one is
                    // given, so the range stops at that moment rather than at the end of the day.
                    if (DateTime.Compare(endDate_o.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Earlier end dates are widened to the last second of that day, e.g.
                        // 2020-03-05 00:00:00 becomes 2020-03-05 23:59:59.
                        endDate = endDate_o.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", endDate));
            }

            #endregion

            #region 门店

            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The trailing % makes this a prefix match for a LIKE condition, e.g. "01" matches
                // branch "0101".
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            #endregion

            #region 货号
            if (conditions.ContainsKey("item_no") && (!string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())))
            {
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            #region 分类
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            #region 品牌
            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            #region 季节
            if (conditions.ContainsKey("season_id") && (!string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim())))
            {
                // Season is bound without a wildcard, unlike the neighbouring fields, so it
                // matches only an exact value.
                param.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            #endregion

            #region 年份
            if (conditions.ContainsKey("year_no") && (!string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())))
            {
                param.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            #region 往来单位
            if (conditions.ContainsKey("supcust_no") && (!string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' takes the text between the first
                // '[' and the first ']' as an exact code, e.g. "[S001]Name" gives "S001"; any
                // other value becomes a prefix match.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))//supcust_no == [xxx]这样的形式
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    param.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else//supcust_no ==  xxx这样的形式
                {
                    param.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            #endregion

            #region 会计科目
            if (conditions.ContainsKey("trans_no") && (!string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim())))
            {
                // Bound as an exact value with no wildcard.
                param.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            #endregion

            #region 商品条码
            if (conditions.ContainsKey("item_barcode") && (!string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim())))
            {
                param.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            #region 门店分类
            if (conditions.ContainsKey("branch_clsno") && (!string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())))
            {
                param.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            return param;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by item number when the caller gives no sort.
            string defaultsort = "item_no";
            return defaultsort;
        }
    }
}
