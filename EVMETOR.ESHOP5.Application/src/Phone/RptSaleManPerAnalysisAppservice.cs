/*
 * Supplies only the default sort for the salesman performance report service, and that sort is an
 * empty string, so no sort column is given.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class RptSaleManPerAnalysisAppservice : BasePhoneReportAppService<RptSaleManPerAnalysisDTO>
    {

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
