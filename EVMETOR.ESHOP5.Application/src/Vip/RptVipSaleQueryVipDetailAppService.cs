/*
 * VIP sale detail report on the shared report base. It holds a VIP settings service built in the
 * constructor and supplies a totals fragment that sums quantity and amount.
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
    public partial class RptVipSaleQueryVipDetailAppService : BaseReportAppService<RptVipSaleQueryVipDetailDTO>
    {
        /// <summary>
        /// Typed as the interface, and set once to a new VipSettingService by the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipSaleQueryVipDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSumSqlString()
        {
            // The aliases reuse sale_qty and sale_money, the DTO's property names.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

    }
}
