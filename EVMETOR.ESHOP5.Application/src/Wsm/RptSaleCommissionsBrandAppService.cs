/*
 * Gives the base report service a default sort of order_man ascending.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptSaleCommissionsBrandAppService : BaseReportAppService<RptSaleCommissionsBrandDTO>
    {

        protected override string GetDefaultSort()
        {
            // This value includes an explicit direction, unlike the bare column names the other
            // reports return.
            return @"order_man asc";
        }

    }
}
