/*
 * Holds two service references for one part of a partial grid service class: an operator grant
 * service, and a system setting service that subclasses can also reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptStockQueryHorizontalService : BaseGridAppService
    {
        private IOperGrantService _grantSrv;
        protected ISysSettingService _sysSetSrv;
    }
}
