/*
 * Web API controller with two POST endpoints that call PosServiceBll and return its outcome as an
 * ApiResponse serialized to JSON. Each endpoint catches any exception and puts its message into
 * the response instead of failing the request. The two endpoints give Code opposite meanings.
 */
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.eShopAPI;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ISHOP4.WEBSERVICE;
using System;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.eShopAPI
{
    public class eShopAPIController : BaseController
    {
        private ISysSettingService _sysSetSRV;
        private LogInAppService _logInAppSRV;
        public eShopAPIController()
            : base(new eShopAPIAppService())
        {
            _sysSetSRV = new SysSettingService();
            _logInAppSRV = new LogInAppService();
        }
        /// <summary>
        /// This constructor does not create _sysSetSRV or _logInAppSRV, so both stay null.
        /// </summary>
        public eShopAPIController(eShopAPIAppService appSrv)
            : base(appSrv)
        { }

        /// <summary>
        /// 连接测试
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult TestConnection()
        {
            ApiResponse response = new ApiResponse();
            try
            {
                PosServiceBll bll = new PosServiceBll();
                bool boolen = bll.TestConnection();
                // true gives Code 0 with "success"; false gives Code 1.
                response.Code = boolen ? 0 : 1;
                response.Message = boolen ? "success" : "连接错误";
                return Json(response);
            }
            catch (Exception e)
            {
                // Exceptions also yield Code 1, with the exception text as Message.
                response.Code = 1;
                response.Message = e.Message;
                return Json(response);
            }
        }
        /// <summary>
        /// 获取公司名
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult GetConnection()
        {
            ApiResponse response = new ApiResponse();
            try
            {
                PosServiceBll bll = new PosServiceBll();
                // Code 1 marks success here, and Message carries the string GetConnection returns.
                response.Code = 1;
                response.Message = bll.GetConnection();
                return Json(response);
            }
            catch (Exception e)
            {
                // Code 0 marks failure here, the reverse of TestConnection.
                response.Code = 0;
                response.Message = e.Message;
                return Json(response);
            }
        }
    }
}
