using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Rm.Implement;
using EVMETOR.ESHOP5.Domain.Rm.Contract;
using EVMETOR.ESHOP5.Domain.Sys.Contract;
using EVMETOR.ESHOP5.Domain.Sys.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Per-item commission detail report. It has the same filters as the totals report and adds
    /// plan and child card columns.
    /// </summary>
    public class RptVipFenxiaoTichengQueryItemTichengDetailAppService : BaseReportAppService<RptVipFenxiaoTichengQueryItemTichengDetailDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipFenxiaoTichengQueryItemTichengDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSumSqlString()
        {
            // Unlike the totals report, no deduct_rate total is produced here. Per-row rates are
            // not summed.
            return "SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,\r\nsum(up_father1_deduct_amt) as up_father1_deduct_amt,\r\nsum(up_father2_deduct_amt) as up_father2_deduct_amt,\r\nSUM(deduct_amt) AS deduct_amt";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> sqlParams = new List<SqlParameter>();

            // A begin date that is present but unparsable falls back to 1900-01-01.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginDate.HasValue)
                {
                    beginDate = dtBeginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEndDate.HasValue)
                {
                    // An end date of today or later is capped at the supplied time. Otherwise it
                    // runs to 23:59:59 of that day, so the whole day is included.
                    if (DateTime.Compare(dtEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dtEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // plan_no is wrapped in % on both sides for a contains-match.
                sqlParams.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }



        /// <summary>
        /// 判断编码的准确性
        /// </summary>
        /// <param name="supcust_no">供应商编码</param>
        /// <param name="supcust_flag">供应商标记：0供应商 1厂商</param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository rep = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> supply = rep.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no ?? ""), new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (supply.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
