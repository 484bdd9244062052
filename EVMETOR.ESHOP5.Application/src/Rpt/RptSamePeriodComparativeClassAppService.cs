/*
 * Sets item_clsno as the default sort for the class-level comparison service and adds two profit
 * ratio fields to its DTO.
 */
using System;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSamePeriodComparativeClassAppService : BaseReportAppService<RptSamePeriodComparativeClassDTO>
    {

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

    }

    public partial class RptSamePeriodComparativeClassDTO : BaseReportDTO
    {

        /// <summary>
        /// Like the brand comparison, these ratio fields are filled per row only.
        /// </summary>
        public decimal? samemonth_parat { get; set; }//同比

        public decimal? thismonth_parat { get; set; }//环比

    }
}
