/*
 * Phone report controller for RptVipSaleRankAnalysisDTO rows that gives a new
 * RptVipSaleRankAnalysisAppservice to its base class. It declares no other members, so querying
 * and export behave as BasePhoneReportController defines them.
 */
using System.Web.Http;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptVipSaleRankAnalysisController : BasePhoneReportController<RptVipSaleRankAnalysisDTO>
    {
        public RptVipSaleRankAnalysisController() : base(new RptVipSaleRankAnalysisAppservice())
        {
        }
    }
}
