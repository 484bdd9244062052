/*
 * Configures the VIP sale item detail report on the shared report base by supplying a totals
 * fragment and a default sort, and creates a VIP settings service when constructed.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Transactions;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipSaleQueryItemDetailAppService : BaseReportAppService<RptVipSaleQueryItemDetailDTO>
    {

        public RptVipSaleQueryItemDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSumSqlString()
        {
            // The aliases are spelled sale_qnty, matching this report's DTO property, not the
            // sale_qty used by the sibling reports.
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }
        protected override string GetDefaultSort()
        {
            // ORDER BY fragment: the highest sale_money comes first.
            return "sale_money desc";
        }
    }
}
