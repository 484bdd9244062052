using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.RDLC;
using EVMETOR.ESHOP5.Application.RDLC.DataTableModels;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售明细查询
    /// </summary>
    public class RptVipPlusSaleVipDetailAppService : BaseReportAppService<RptVipPlusSaleVipDetailDTO>
    {
        private IVipSettingService _sysVipSet = null;
         
        public RptVipPlusSaleVipDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取总计的sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The totals row sums sale_qty and sale_money by their aliases.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// A parameter is added only when its criterion is present and not blank, and each name
        /// must match the report SQL.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that does not convert to a date gives 1900-01-01 as an open lower bound.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime sdate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    sdate = date.Value;
                }
                list.Add(new SqlParameter("@beginDate", sdate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime edate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An end date of today or later with a supplied time is capped at that time.
                    // An earlier date runs to 23:59:59 of that day.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        edate = time.Value;
                    }
                    else
                    {
                        edate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", edate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns these codes into prefix matches for LIKE.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string val = conditions["item_brand"].ToObject<string>().Trim();
                // Only a setting of exactly "1" passes false to GetExactOrPartParam. An unset
                // value defaults to "0" and passes true.
                bool yes = "1".Equals(this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0")) ? true : false;
                list.Add(new SqlParameter("@item_brand", GetExactOrPartParam(val, !yes)));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()+"%"))
            {
                list.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            // A blank or "0" value means no bound. Other text must convert to a decimal.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                list.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
               && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                list.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            // Mobile is also matched as a prefix, so a partial number finds all numbers that start
            // with it.
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            return list;
        }


        /// <summary>
        /// 获取默认的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The largest sales amount comes first by default.
            return "sale_money desc";
        }

    }

    /// <summary>
    /// 会员销售明细查询 DTO
    /// </summary>
    public class RptVipPlusSaleVipDetailDTO : BaseReportDTO
    {
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string flow_no { get; set; }
        /// <summary>
        /// oper_date goes through EvmetorDateTimeConverter when serialized; oper_dtdate uses the
        /// default format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
        public string branch_name { get; set; }
        public DateTime? oper_dtdate { get; set; }
    }
}
