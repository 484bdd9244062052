/*
 * Saves counter item settings posted as JSON and reports the outcome in an InsertResponseDTO; the
 * inherited report endpoints use RmCounterItemSetAppService.
 */
using System;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RmCounterItemSetController : BaseReportController<RmCounterItemSetDTO>
    {
        public RmCounterItemSetController() : base(new RmCounterItemSetAppService()) { }

        [HttpPost]
        public InsertResponseDTO<RmCounterInfoDTO> SaveFeatureSet([FromBody]JObject data)
        {
            InsertResponseDTO<RmCounterInfoDTO> res = new InsertResponseDTO<RmCounterInfoDTO>();
            // Deserialization runs before the try block, so exceptions raised here are not turned
            // into a failure response.
            SaveCounterItemSetModel model = data.ToObject<SaveCounterItemSetModel>();
            try
            {
                bool result = new RmCounterItemSetAppService().SaveCounterItemSet(model);
                if (result)
                {
                    res.success = true;
                }
                else
                {
                    // A false result is raised as an exception so that the catch block records
                    // success false and this message.
                    throw new Exception("保存出现异常");
                }
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
            }
            return res;
        }
    }
}
