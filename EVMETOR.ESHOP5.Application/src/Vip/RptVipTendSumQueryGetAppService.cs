/*
 * Declares part of a report service class over BaseReportAppService with a VIP setting service
 * field; this part has no methods that use the field.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipTendSumQueryGetAppService : BaseReportAppService<RptVipTendSumQueryGetDTO>
    {
        private IVipSettingService _sysVipSet;


    }

}
