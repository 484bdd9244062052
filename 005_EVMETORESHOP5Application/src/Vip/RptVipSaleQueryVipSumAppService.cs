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
    /// Member summary report: money totalled per member card, without a quantity total.
    /// </summary>
    public class RptVipSaleQueryVipSumAppService : BaseReportAppService<RptVipSaleQueryVipSumDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipSaleQueryVipSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Only money is totalled because the member summary DTO has no quantity column.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Builds the parameters for the member summary; conditions absent or blank add no filter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begindate = conditions["beginDate"].ToObject<DateTime?>();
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
                DateTime _endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (enddate.HasValue)
                {
                    // When the end date is today or later and a time is given, the range ends at
                    // that time.
                    if (DateTime.Compare(enddate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        // Past end dates are stretched to 23:59:59 so the last day counts in full.
                        _endDate = enddate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", _endDate));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trailing % makes each text filter a prefix match.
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
            // "0" is read as no minimum; other text must convert to a decimal or the call throws.
            if (conditions.ContainsKey("min_money") && !String.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                param.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            // "0" is read as no maximum.
            if (conditions.ContainsKey("max_money") && !String.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                param.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            return param;
        }

        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }
}
