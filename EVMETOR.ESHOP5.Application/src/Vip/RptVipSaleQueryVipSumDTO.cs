/*
 * VIP summary report row carrying the nullable sale_money that the service's totals SQL sums and
 * aliases.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipSaleQueryVipSumDTO : BaseReportDTO
    {
        public decimal? sale_money { get; set; }
    }
}
