using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipTendSumQueryItemAppService : BaseReportAppService<RptVipTendSumQueryItemDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipTendSumQueryItemAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSumSqlString()
        {
            return "SUM(limit_qty) AS limit_qty,SUM(real_qty) AS real_qty,SUM(leave_qty) AS leave_qty,SUM(limit_amt) AS limit_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();            

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }

        protected override string GetDefaultSort()
        {
            return "card_id asc,card_no asc";
        }
    }

    public class RptVipTendSumQueryItemDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? limit_qty { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? leave_qty { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? limit_amt { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string comments { get; set; }        
    }
}
