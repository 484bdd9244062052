/*
 * Adds avg_sale_price to the daily item profit row.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptDayProfitAnalysisItemDTO : BaseReportDTO
    {

        public Nullable<decimal> avg_sale_price { get; set; }

    }
}
