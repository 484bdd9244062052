/*
 * Sets up the shared report base for a VIP sales ranking by branch. It supplies the totals
 * expression, which sums sale_qty and sale_money, and a default ordering.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员门店销售排行 Application/service
    /// </summary>
    public partial class RptVipSaleRankBranchAppService : BaseReportAppService<RptVipSaleRankBranchDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipSaleRankBranchAppService()
            : base()
        {
            // The constructor builds the settings service, so it exists before any override runs.
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSumSqlString()
        { 
            // Each sum is aliased back to its column name, so a totals row uses the same sale_qty
            // and sale_money names as the detail rows.
            string sql = "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
            return sql;
        }

        protected override string GetDefaultSort()
        {
            // Rows come back largest sale_money first; card_type is only a tie-breaker.
            return "sale_money desc,card_type desc";
        }
    }

}
