using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    ///　行李管理汇总查询AppService
    /// </summary>
    public class RptLuggageQuerySumAppService : BaseReportAppService<RptLuggageQuerySumDTO>
    {
        private ISysSettingService sysSetSrv;

        private bool isWT;


        public RptLuggageQuerySumAppService()
        {
            sysSetSrv = new SysSettingService();
            // This reads the TradeVersions setting once per service instance. A later change to
            // the setting is not seen by an existing instance.
            isWT = sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A";
        }

        

        /// <summary>
        /// 获取需要统计的列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Both quantity and cost amount are totalled. The column names must match the DTO
            // properties.
            return "SUM(limit_qty) AS limit_qty,SUM(cost_amt) AS cost_amt";
        }

        protected override string GetDefaultSort()
        {
            // The summary defaults to ordering by branch.
            return "branch_no";
        }

        /// <summary>
        /// 获取Sql参数列表
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>返回sql</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Missing or blank filters add no parameter.
            List<SqlParameter> sqlParam = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // This value is used only when non-blank beginDate text does not convert to a
                // date.
                DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }

                sqlParam.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // This value is used only when non-blank endDate text does not convert to a date.
                DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (date.HasValue)
                {
                    // An end date of today or later with a supplied cut-off time ends at that
                    // time. Earlier dates end at 23:59:59 of that day.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlParam.Add(new SqlParameter("@endDate", endDate));
            }
            // Values get a trailing "%", so every filter here is a prefix match under LIKE.
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty(conditions["other2"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@other2", conditions["other2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@cust_tel", conditions["cust_tel"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            return sqlParam;
        }
    }
    /// <summary>
    /// 行李管理汇总查询DTO
    /// </summary>
    public class RptLuggageQuerySumDTO : BaseReportDTO
    {
        // 门店
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        //商品代码
        public string item_no { get; set; }
        // 商品名称
        public string item_name { get; set; }
        // 商品子码
        public string item_subno { get; set; }
        // 数量
        public decimal? limit_qty { get; set; }
        public decimal? cost_price { get; set; }
        /// <summary>
        /// This is summed into the report total along with limit_qty.
        /// </summary>
        public decimal? cost_amt { get; set; }
        // 单位  
        public string unit_no { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        // 品牌
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
    }
}
