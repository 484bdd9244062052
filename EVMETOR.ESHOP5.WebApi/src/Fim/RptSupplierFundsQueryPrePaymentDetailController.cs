/*
 * Serves the supplier pre-payment detail report through BaseReportController. Each of the four
 * overridden entry points adds IsSupVisible, taken from CurrentBranchSupVisible, to the incoming
 * JObject in place, then delegates to the matching base method with that same object.
 */
using EVMETOR.ESHOP5.Application.Fim;
using Newtonsoft.Json;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 供应商往来查询-预付款往来查询
    /// </summary>
    public class RptSupplierFundsQueryPrePaymentDetailController : BaseReportController<RptSupplierFundsQueryPrePaymentDetailDTO>
    {
        public RptSupplierFundsQueryPrePaymentDetailController() : base(new RptSupplierFundsQueryPrePaymentDetailAppService())
        {
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data">参数信息对象（page:当前 rows:条数 sto:分店编码 sortField:排序字段 sortType:排序类型）</param>
        /// <returns>返回分店交易信息对象</returns>
        public override GridResponseDTO<RptSupplierFundsQueryPrePaymentDetailDTO> Query(JObject data)
        {
            // The flag is added before base.Query so the base sees it. JObject.Add throws on a
            // duplicate name, so a request that already sends IsSupVisible fails here.
            data.Add(new JProperty("IsSupVisible", CurrentBranchSupVisible));
            return base.Query(data);
        }

        /// <summary>
        /// 查询自定义打印数据
        /// </summary>
        /// <param name="data">参数信息对象</param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptSupplierFundsQueryPrePaymentDetailDTO> QueryPrintData(JObject data)
        {
            // Print data receives the same server-side flag as the grid query.
            data.Add(new JProperty("IsSupVisible", CurrentBranchSupVisible));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="data">参数信息对象</param>
        public override ExportResponseDTO Export(JObject data)
        {
            // Export is stamped identically before delegating.
            data.Add(new JProperty("IsSupVisible", CurrentBranchSupVisible));
            return base.Export(data);
        }

        /// <summary>
        /// 创建统计临时数据
        /// </summary>
        /// <param name="data">参数信息对象</param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary creation gets the flag as well. A null request throws at data.Add before the
            // base is reached.
            data.Add(new JProperty("IsSupVisible", CurrentBranchSupVisible));
            return base.CreateReportSum(data);
        }
    }
}
