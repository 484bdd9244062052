/*
 * Serves the supplier sale ranking top report and adds the branch's supplier visibility flag to
 * every incoming request. Query, print data, export and summary creation each add IsSupVisible to
 * the JSON, then hand the same object to the matching base method.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.WebApi;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptSupplierSaleRankingTopController : BaseReportController<RptSupplierSaleRankingTopDTO>
    {
        public RptSupplierSaleRankingTopController() : base(new RptSupplierSaleRankingTopAppService()) { }


        public override GridResponseDTO<RptSupplierSaleRankingTopDTO> Query(JObject data)
        {
            //供应商权限
            data.Add(new JProperty("IsSupVisible", this.CurrentBranchSupVisible));

            // Adding the flag must come before the base call. A request that already holds
            // IsSupVisible makes JObject.Add throw, and a null body fails at the Add call.
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptSupplierSaleRankingTopDTO> QueryPrintData(JObject data)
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
