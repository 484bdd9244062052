using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveComsumItemDetailAppService : BaseReportAppService<RptSaveComsumItemDetailDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptSaveComsumItemDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override String GetSumSqlString()
        {
            return @"SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money,SUM(pay_amount) AS pay_amount";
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
            if (conditions.ContainsKey("fakabranch_no") && !String.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("referrer_no") && !String.IsNullOrEmpty(conditions["referrer_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<String>().Trim()));
            }
            return parameters;
        }

        protected override String GetDefaultSort()
        {
            return "oper_date desc";
        }
    }

    public class RptSaveComsumItemDetailDTO : BaseReportDTO
    {
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String card_id { get; set; }
        public String card_no { get; set; }
        public String flow_no { get; set; }
        public String item_no { get; set; }
        public String item_name { get; set; }
        public String item_subno { get; set; }
        public String item_barcode { get; set; }
        public String produce_date { get; set; }
        public String valid_date { get; set; }
        public String item_clsno { get; set; }
        public String item_clsname { get; set; }
        public String item_brand { get; set; }
        public String item_brandname { get; set; }
        public String main_supcust { get; set; }
        public String sup_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public Decimal? sale_qnty { get; set; }
        public Decimal? sale_price { get; set; }
        public Decimal? sale_money { get; set; }
        public String memo { get; set; }
        public String fakabranch_no { get; set; }
        public String size_name { get; set; }
        public String color_name { get; set; }
        public Decimal? pay_amount { get; set; }
    }
}
