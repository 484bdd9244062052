/*
 * Supplies the totals expression and default sort for a luggage summary report, as overrides of
 * BaseReportAppService, and reads a trade-version setting when each instance is created; the DTO
 * carries per-branch, per-item rows with quantity, cost, and class and brand names.
 */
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
    public partial class RptLuggageQuerySumAppService : BaseReportAppService<RptLuggageQuerySumDTO>
    {
        private ISysSettingService sysSetSrv;

        private bool isWT;


        public RptLuggageQuerySumAppService()
        {
            sysSetSrv = new SysSettingService();
            // isWT is true only when the TradeVersions setting equals "A"; it is read once per
            // instance, so a later change to the setting is seen only by new instances.
            isWT = sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A";
        }

        

        /// <summary>
        /// 获取需要统计的列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals both quantity and cost amount; cost_price is not totalled.
            return "SUM(limit_qty) AS limit_qty,SUM(cost_amt) AS cost_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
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
