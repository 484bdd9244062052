/*
 * Configures a report over PreMarketEffectVipNoSaleManDTO rows by giving the report base class two
 * SQL fragments: aggregate expressions for a totals line and a default sort.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class PreMarketEffectVipNoSaleManAppService : BaseReportAppService<PreMarketEffectVipNoSaleManDTO>
    {
        private IVipSettingService _sysVipSet;

        public PreMarketEffectVipNoSaleManAppService()
        {
            this._sysVipSet = new VipSettingService();
        }

        protected override string GetSumSqlString()
        {
            // Counts and amounts are summed, but gift_rate is averaged, because adding rates
            // across rows gives no meaningful figure.
            return "SUM(gift_cnt) AS gift_cnt, sum(sale_cnt) as sale_cnt, sum(sale_amount) as sale_amount, avg(gift_rate) as gift_rate";
        }

        protected override string GetDefaultSort()
        {
            return "plan_no desc";
        }
    }
}
