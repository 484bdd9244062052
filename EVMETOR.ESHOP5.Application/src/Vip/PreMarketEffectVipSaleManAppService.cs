/*
 * Configures a grouped report over PreMarketEffectVipSaleManDTO rows for
 * BaseGroupReportAppService. Rows are grouped and ordered by sale_id. gift_cnt, sale_cnt and
 * sale_amount are totalled twice: once in a single SQL fragment and once as per-column
 * SumExpression entries. Unlike the per-plan variant, gift_rate is not aggregated here.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class PreMarketEffectVipSaleManAppService : BaseGroupReportAppService<PreMarketEffectVipSaleManDTO>
    {
        private IVipSettingService _sysVipSet;

        public PreMarketEffectVipSaleManAppService()
        {
            this._sysVipSet = new VipSettingService();
        }

        protected override string GetSumSqlString()
        {
            return "SUM(gift_cnt) AS gift_cnt, sum(sale_cnt) as sale_cnt, sum(sale_amount) as sale_amount";
        }

        protected override string GetDefaultSort()
        {
            // sale_id comes first so each salesperson's rows stay together, matching the group-by
            // field.
            return "sale_id,plan_no desc";
        }

        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "sale_id" };
        }

        protected override List<string> GetOrderByFields()
        {
            return new List<string>() { "sale_id" };
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys match DTO property names, and each maps to the same SUM used in
            // GetSumSqlString, so both lists must change together when a column is added.
            return new Dictionary<string, SumExpression>() { { "gift_cnt", new SumExpression("SUM(gift_cnt)") }
                                                            ,{ "sale_cnt", new SumExpression("SUM(sale_cnt)") }
                                                            ,{ "sale_amount", new SumExpression("SUM(sale_amount)") }
            };
        }
    }
}
