/*
 * Serves the supplier sale ranking summary report and adds the current branch's supplier
 * visibility flag to each request before the base controller handles it. The four overrides for
 * query, print data, export and summary creation each add the same IsSupVisible property to the
 * incoming JSON and then defer to the base implementation.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.WebApi;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptSupplierSaleRankingSumController : BaseReportController<RptSupplierSaleRankingSumDTO>
    {
        public RptSupplierSaleRankingSumController() : base(new RptSupplierSaleRankingSumAppService()) { }


        public override GridResponseDTO<RptSupplierSaleRankingSumDTO> Query(JObject data)
        {

            //供应商权限
            data.Add(new JProperty("IsSupVisible", this.CurrentBranchSupVisible));
            // The flag is added before this call so the base sees it. JObject.Add throws if the
            // request already has IsSupVisible, and it changes the caller's object in place.
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptSupplierSaleRankingSumDTO> QueryPrintData(JObject data)
        {
            //供应商权限
            data.Add(new JProperty("IsSupVisible", this.CurrentBranchSupVisible));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            //供应商权限
            data.Add(new JProperty("IsSupVisible", this.CurrentBranchSupVisible));
            return base.Export(data);
        }
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            //供应商权限
            data.Add(new JProperty("IsSupVisible", this.CurrentBranchSupVisible));
            return base.CreateReportSum(data);
        }
    }
}
