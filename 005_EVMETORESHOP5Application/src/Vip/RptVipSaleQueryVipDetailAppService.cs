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
    /// Member detail report: each member sale receipt, with card, member type and branch.
    /// </summary>
    public class RptVipSaleQueryVipDetailAppService : BaseReportAppService<RptVipSaleQueryVipDetailDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipSaleQueryVipDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Totals must use the names sale_qty and sale_money of the detail DTO.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Same filter set as the item summary plus mobile; each is added only when present and not
        /// blank.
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
                    // An end date of today or later is cut off at the supplied time when there is
                    // one.
                    if (DateTime.Compare(enddate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        // Earlier end dates cover the whole day, up to 23:59:59.
                        _endDate = enddate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", _endDate));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trailing % gives prefix matching for the text filters.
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
            // Exactly "0" means no minimum; a non-numeric value throws on conversion.
            if (conditions.ContainsKey("min_money") && !String.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                param.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            // Exactly "0" means no maximum.
            if (conditions.ContainsKey("max_money") && !String.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                param.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // Mobile matches by prefix, e.g. "138" finds every number starting with it.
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
