/*
 * Part of a report service that totals sale_money and discount_amt for its rows and sorts them by
 * card_id by default. Its constructor creates a VipSettingService and stores it in _sysVipSet.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipCanSumAppService : BaseReportAppService<RptVipCanSumDTO>
    {

        IVipSettingService _sysVipSet;
        public RptVipCanSumAppService()
        {
             _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(sale_money) AS sale_money,SUM(discount_amt) AS discount_amt";
        }

        protected override string GetDefaultSort()
        {
            return @"card_id";
        }
    }
}
