/*
 * Report controller that adds the current branch number to the JSON filter of every query, print,
 * export and summary request before handing it to the base report logic.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;

namespace EVMETOR.ESHOP5.WebApi.Adm
{
    public class DIInformationQueryController : BaseReportController<DIInformationQueryDTO>
    {
        public DIInformationQueryController()
            : base(new DIInformationQueryAppService())
        {

        }

        public override GridResponseDTO<DIInformationQueryDTO> Query(JObject data)
        {
            // JObject.Add throws if the request already has a branch_no property, so a client-sent
            // branch number fails the request instead of replacing CurrentBranchNo; a null body
            // also fails here.
            data.Add(new JProperty("branch_no", CurrentBranchNo));
            return base.Query(data);
        }

        public override QueryListResponseDTO<DIInformationQueryDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("branch_no", CurrentBranchNo));
            return base.QueryPrintData(data);
        }

        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("branch_no", CurrentBranchNo));
            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("branch_no", CurrentBranchNo));
            return base.CreateReportSum(data);
        }
    }
}
