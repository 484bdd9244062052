/*
 * VIP summary report on the shared report base; its totals fragment sums only sale_money, the
 * single figure its DTO declares here.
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
    public partial class RptVipSaleQueryVipSumAppService : BaseReportAppService<RptVipSaleQueryVipSumDTO>
    {
        private IVipSettingService _sysVipSet;

        protected override string GetSumSqlString()
        {
            // No quantity total is produced; only sale_money is summed, aliased to its own name.
            return "SUM(sale_money) AS sale_money";
        }

    }
}
