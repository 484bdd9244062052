/*
 * Phone report service for RptVipSaleRankAnalysisDTO rows. It overrides only the default sort, and
 * returns an empty string instead of naming a column.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    #endregion using

    public partial class RptVipSaleRankAnalysisAppservice : BasePhoneReportAppService<RptVipSaleRankAnalysisDTO>
    {

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

    }
}
