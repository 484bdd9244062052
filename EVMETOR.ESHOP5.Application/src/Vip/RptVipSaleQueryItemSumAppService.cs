/*
 * Item summary report on the shared report base; it overrides only the totals fragment, summing
 * quantity and amount.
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
    public partial class RptVipSaleQueryItemSumAppService : BaseReportAppService<RptVipSaleQueryItemSumDTO>
    {

        protected override string GetSumSqlString()
        {
            // Each sum is aliased to its own column name, so totals come back as sale_qty and
            // sale_money, like the DTO properties.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

    }
}
