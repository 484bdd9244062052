using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Transactions;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Detail report listing each item line sold to members, filtered by the user's conditions.
    /// </summary>
    public class RptVipSaleQueryItemDetailAppService : BaseReportAppService<RptVipSaleQueryItemDetailDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipSaleQueryItemDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// The summary uses the column name sale_qnty, which must match the detail DTO property,
        /// not sale_qty as in the other reports.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }
        /// <summary>
        /// Each filter is added only when its key is present and not blank after trimming, so a
        /// missing key and an empty box both mean no filter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // ToObject<string>() on a JSON null returns null, and Trim() would then throw, so the
            // condition must be a string or a non-null value.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begindate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound for when the text is present but converts to null.
                var _beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begindate.HasValue)
                {
                    _beginDate = begindate.Value;
                }
                param.Add(new SqlParameter("@beginDate", _beginDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? enddate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound used only when the text converts to null.
                DateTime _endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (enddate.HasValue)
                {
                    // An end date of today or later is replaced by the caller's time when one is
                    // given, capping the range at that moment.
                    if (DateTime.Compare(enddate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        // A past end date is widened to the last second of that day, e.g. 2 March
                        // becomes 2 March 23:59:59.
                        _endDate = enddate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", _endDate));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns the value into a prefix pattern, e.g. "01" matches branch
                // "0105", assuming the query uses LIKE.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !String.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !String.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("size_id") && !String.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !String.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !String.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is the only text filter without a trailing %, so it is matched as given.
                param.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return param;
        }
        /// <summary>
        /// Highest-spending lines come first unless the caller picks another sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }
}
