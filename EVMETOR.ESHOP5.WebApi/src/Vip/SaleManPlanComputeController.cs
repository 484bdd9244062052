/*
 * Recomputes the planned commission for one salesperson at one branch for a given date. Compute
 * carries a ValueAddedActionFilter attribute, checks that date, sale_id and branch_no are present,
 * trims them and passes them with CurrentOperId to SaleManPlanComputeAppService.Compute. The
 * service's result and message go back unchanged, and any exception is reported as success = false
 * with its message.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 销售人员计划提成
    /// </summary>
    public class SaleManPlanComputeController : BaseController
    {
        #region fields
        /// <summary>
        /// gridAS
        /// </summary>
        private GridCommonAppService _gridAS;
        /// <summary>
        /// 设置
        /// </summary>
        private SysSettingService _sys;
        #endregion

        /// <summary>
        /// The service passed to the base constructor is the object that Compute later casts back
        /// out of BaseAS.
        /// </summary>
        public SaleManPlanComputeController()
            : base(new SaleManPlanComputeAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }

        /// <summary>
        /// 重新计算
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        [HttpPost]
        public BaseResponseDTO Compute([FromBody] JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();

            try
            {
                // Each missing key returns at once with the ArgNull message naming it.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }

                if (data["date"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "date");
                    return response;
                }

                if (data["sale_id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "sale_id");
                    return response;
                }

                if (data["branch_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "branch_no");
                    return response;
                }

                #region paramters
                // An explicit JSON null passes the checks above, but Trim then throws and the
                // catch reports it.
                string date = data["date"].ToObject<string>().Trim();
                string saleId = data["sale_id"].ToObject<string>().Trim();
                string branchNo = data["branch_no"].ToObject<string>().Trim();
                #endregion

                #region exec opt

                var service = (SaleManPlanComputeAppService)BaseAS;

                string message;
                // The service takes the branch number before the sale id, which is the reverse of
                // the order they are read above.
                bool result = service.Compute(date, branchNo, saleId, CurrentOperId, out message);
                response.success = result;
                response.message = message;
                #endregion
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
