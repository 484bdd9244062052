/*
 * The item detail report row gains a nullable sale_qnty, the spelling its totals SQL alias uses.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipSaleQueryItemDetailDTO : BaseReportDTO
    {
        public decimal? sale_qnty { get; set; }
    }
}
