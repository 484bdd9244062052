using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Detail query for direct deliveries. Beyond the usual filters it adds barcode, memo, year and
    /// exact-match season, color and size.
    /// </summary>
    public class RptDirectDeliveryDetailQueryAppService : BaseReportAppService<RptDirectDeliveryDetailQueryDTO>
    {
        /// <summary>
        /// A new settings service instance is created for each instance of this report service.
        /// </summary>
        EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService sysSetSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        protected override string GetSumSqlString()
        {
            // The aliases must match the result column names of the base query so the totals row
            // binds to the same fields.
            return @"SUM(do_qty) AS do_qty,SUM(dolarge_qty) AS dolarge_qty,SUM(do_amt) AS do_amt,
                     SUM(di_qty) AS di_qty,SUM(dilarge_qty) AS dilarge_qty,SUM(di_amt) AS di_amt,SUM(saleTotal) AS saleTotal";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> returnParams = new List<System.Data.SqlClient.SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtbegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dtbegin = beginDate.Value;
                }

                returnParams.Add(new System.Data.SqlClient.SqlParameter("@beginDate", dtbegin));
            }

            //终止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dtend = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // The comparison uses the server's local date. A cutoff time applies only when
                    // the end date is today or later; otherwise the bound is 23:59:59 of the end
                    // day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtend = time.Value;
                    }
                    else
                    {
                        dtend = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", dtend));
            }

            //门店名称
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //收货门店名称
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                // d_branch_no is the receiving branch and, like branch_no, is matched as a prefix.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品类别编码
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //单据类型
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim() + "%"));
            }

            //备注
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }

            //条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season, color and size have no trailing %, so they match only when the SQL
                // compares them for equality or the user supplies wildcards.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            //颜色
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            //尺码
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            return returnParams;
        }
    }
}
