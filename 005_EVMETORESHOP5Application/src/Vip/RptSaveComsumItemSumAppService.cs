using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveComsumItemSumAppService : BaseReportAppService<RptSaveComsumItemSumDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptSaveComsumItemSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override String GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(pay_amount) AS pay_amount";
        }

        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("referrer_no") && !String.IsNullOrEmpty(conditions["referrer_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<String>().Trim()));
            }
            return parameters;
        }

        protected override String GetDefaultSort()
        {
            return "sale_money desc";
        }
    }

    public class RptSaveComsumItemSumDTO : BaseReportDTO
    {
        public String item_no { get; set; }
        public String item_name { get; set; }
        public Decimal? sale_qty { get; set; }
        public Decimal? sale_money { get; set; }
        public String item_size { get; set; }
        public String unit_no { get; set; }
        public Decimal? pay_amount { get; set; }
    }
}
