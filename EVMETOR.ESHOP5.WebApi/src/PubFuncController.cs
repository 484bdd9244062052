/*
 * Exposes general-purpose endpoints backed by PubFuncAppService: a connectivity check, a generic
 * data lookup by function name, a value-added licence check for the sorting system, dog
 * information reporting, and two batch operations on picking notice items. Each action that takes
 * a body expects a string encrypted with AESHelper under strKey, which is decrypted and
 * deserialized first; any error there returns an ApiResponse with Code -1 and ErrorCode 500.
 * Service failures are signalled through a non-empty out or ref message and mapped to the same
 * response shape, while an empty result table maps to ErrorCode 404. GetActionResult turns a
 * returned DataTable into a string, text file or table response.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evmetor.Payments.Model;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.eShopAPI;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 公用功能
    /// </summary>
    public class PubFuncController : BaseController
    {
        /// <summary>
        /// The key is built when each controller instance is created and ends with the server's
        /// local date formatted yyyy_MM_dd, so it changes every day and a client must encrypt with
        /// that same day's suffix.
        /// </summary>
        string strKey = $"YOUR_API_KEY_{DateTime.Now.ToString("yyyy_MM_dd")}";

        public PubFuncController() : base(new PubFuncAppService()) { }

        /// <summary>
        /// The cast holds because the constructor always passes a PubFuncAppService to the base.
        /// </summary>
        protected PubFuncAppService _currentSrrv
        {
            get
            {
                return (PubFuncAppService)BaseAS;
            }
        }

        /// <summary>
        /// Answers true as JSON for both GET and POST without reading a body or calling the
        /// service.
        /// </summary>
        [HttpGet]
        [HttpPost]
        public IHttpActionResult TestConnection()
        {
            return Json(true);
        }

        /// <summary>
        /// 获取公共报表数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult GetPubFuncData([FromBody] string strInput)
        {
            // The body is an encrypted string; after decryption it must be a JSON object holding
            // func and retType, and the whole object is passed on to the service along with func.
            JObject data = null;
            try
            {
                strInput = AESHelper.Decrypt(strInput, strKey);
                data = JsonConvert.DeserializeObject<JObject>(strInput);
            }
            catch (Exception ex)
            {
                ApiResponse _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = $"请求参数解析失败:{ex.Message}",
                    ErrorCode = "500"
                };
                return Json(_dto);
            }
            // A parse that yields null, such as the JSON text null, or an object lacking either
            // key is rejected before the service is called.
            if (data == null || data["func"] == null || data["retType"] == null)
            {
                ApiResponse _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = "缺少必要入参func/retType",
                    ErrorCode = "500"
                };
                return Json(_dto);
            }

            string strRetMsg = string.Empty;

            var strfunc = data["func"].ToString();
            // retType is parsed with SIString.TryInt, given 0 as its second argument, and later
            // cast to ResponseType, where the str case is 0.
            var retType = SIString.TryInt(data["retType"].ToString(), 0);
            var dt = _currentSrrv.GetPubFuncData(strfunc, data, out strRetMsg);
            // A non-empty message means the service failed and gives 500; with no message, a null
            // or empty table gives 404 whose Message is empty.
            if (string.IsNullOrEmpty(strRetMsg))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    return GetActionResult(dt, (ResponseType)retType);
                }
                else
                {
                    var _dto = new ApiResponse()
                    {
                        Code = -1,
                        Message = strRetMsg,
                        ErrorCode = "404"
                    };
                    return Json(_dto);
                }
            }
            else
            {
                var _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = strRetMsg,
                    ErrorCode = "500"
                };
                return Json(_dto);
            }
        }

        /// <summary>
        /// Callers only pass tables with at least one row, which the str branch relies on when
        /// reading cell [0][0]; for example a one-row table holding a count returns just that count
        /// as text.
        /// </summary>
        private IHttpActionResult GetActionResult(DataTable dt, ResponseType ret_type)
        {
            if (ret_type == ResponseType.str)//ret_type=0
            {
                var rtnString = dt.Rows[0][0].ToString();
                return Ok(rtnString);
            }
            else if (ret_type == ResponseType.file)
            {
                // The file case writes the whole table as UTF-8 text under ~/PubFuncApiFiles,
                // named from the current time, and streams it back as text/plain.
                var FilePath = HttpContext.Current.Server.MapPath($"~/PubFuncApiFiles");
                string FileName = $"PubFunc_{DateTime.Now.ToString("yyyyMMddhhmmss")}.txt";
                
                var FilePathAndName = FilePath + "\\" + FileName;
                if (TxtHelper.DataTableToTxt(dt, FilePathAndName, "UTF-8"))
                {
                    var ffInfo = new FileInfo(FilePathAndName);
                    if (!ffInfo.Exists)
                    {
                        var _dto = new ApiResponse()
                        {
                            Code = -1,
                            Message = $"txt文件不存在",
                            ErrorCode = "500"
                        };
                        return Json(_dto);
                    }
                    // The opened read stream is handed to FileStreamResult, which produces the
                    // response body.
                    var iStream = ffInfo.OpenRead();
                    return new FileStreamResult(iStream, "text/plain", FileName);
                }
                else
                {
                    var _dto = new ApiResponse()
                    {
                        Code = -1,
                        Message = $"生成txt文件失败",
                        ErrorCode = "500"
                    };
                    return Json(_dto);
                }
            }
            else if (ret_type == ResponseType.dt)
            {
                // The table is handed to Ok, so its serialization is left to the configured
                // formatter.
                return Ok(dt);
            }

            // Any other retType value yields an empty 200 response.
            return Ok();
        }

        /// <summary>
        /// 判断是否注册增值(商品分拣系统)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult HasWMSRegisted([FromBody] string strInput)
        {
            ApiResponse _dto = new ApiResponse();
            // Work code 36 identifies the sorting system's value-added item in the licence check
            // and in the default messages.
            string workCode = $"36";
            string strRetMsg = string.Empty;
            string vafunc_36 = string.Empty;
            try
            {
                strInput = AESHelper.Decrypt(strInput, strKey);
                // The decrypted text must be a JSON string holding the licence value itself; an
                // empty one falls back to the system variable vafunc_36.
                vafunc_36 = JsonConvert.DeserializeObject<string>(strInput);
            }
            catch (Exception ex)
            {
                _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = $"请求参数解析失败:{ex.Message}",
                    ErrorCode = "500"
                };
                return Json(_dto);
            }
            if (string.IsNullOrEmpty(vafunc_36))
            {
                vafunc_36 = _currentSrrv.GetSysVarValue("vafunc_36", ref strRetMsg);
            }
            if (!string.IsNullOrEmpty(vafunc_36))
            {
                // ValueAddedFunV2 checks the licence against work code 36; on success the
                // default-constructed ApiResponse is returned unchanged.
                var bol = LockOper.ValueAddedFunV2(workCode, vafunc_36, "", ref strRetMsg);
                if (!bol)
                {
                    // A default message is used only when the check gave none, so a specific
                    // reason from LockOper is kept.
                    if (string.IsNullOrEmpty(strRetMsg))
                    {
                        strRetMsg = $"增值功能项目{workCode}(分拣系统)许可证号无效！";
                    }
                    _dto = new ApiResponse()
                    {
                        Code = -1,
                        Message = strRetMsg,
                        ErrorCode = "500"
                    };
                }
            }
            else
            {
                // Covers both an unset system variable and a failed lookup; a message from
                // GetSysVarValue takes precedence over the default text.
                if (string.IsNullOrEmpty(strRetMsg))
                {
                    strRetMsg = $"未注册增值功能项目{workCode}(分拣系统)！";
                }
                _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = strRetMsg,
                    ErrorCode = "500"
                };
            }

            return Json(_dto);

        }
        /// <summary>
        /// 上报数据狗等信息内部判断安全狗方式
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ReportDogInfo()
        {
            ApiResponse _dto = new ApiResponse();

            string strRetMsg = string.Empty;
            // Takes no input; the service does the reporting and a false result becomes Code -1
            // with the service's message.
            var bol = _currentSrrv.ReportDogInfo(ref strRetMsg);
            if (!bol)
            {
                _dto= new ApiResponse()
                {
                    Code = -1,
                    Message = strRetMsg,
                    ErrorCode = "500"
                };
            }

            return Json(_dto);
        }

        /// <summary>
        /// 分拣系统拣货区芯片任务批量插入拣货通知单商品
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult InsertPickingItemsFJXT([FromBody] string strInput)
        {
            // The decrypted body is a JSON array of PickingVoucherDetail; the literal null
            // deserializes to a null list, which is passed to the service as it is.
            List<PickingVoucherDetail> voucher_lists = null;

            try
            {
                strInput = AESHelper.Decrypt(strInput, strKey);
                voucher_lists = JsonConvert.DeserializeObject<List<PickingVoucherDetail>>(strInput);
            }
            catch (Exception ex)
            {
                ApiResponse _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = $"请求参数解析失败:{ex.Message}",
                    ErrorCode = "500"
                };
                return Json(_dto);
            }

            string strRetMsg = string.Empty;
            var dt = _currentSrrv.InsertPickingItemsFJXT(voucher_lists, out strRetMsg);
            if (string.IsNullOrEmpty(strRetMsg))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Results always go back in table form, regardless of any requested type.
                    return GetActionResult(dt, ResponseType.dt);
                }
                else
                {
                    var _dto = new ApiResponse()
                    {
                        Code = -1,
                        Message = strRetMsg,
                        ErrorCode = "404"
                    };
                    return Json(_dto);
                }
            }
            else
            {
                var _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = strRetMsg,
                    ErrorCode = "500"
                };
                return Json(_dto);
            }
        }
        /// <summary>
        /// 分拣系统拣货区芯片任务批量更新拣货通知单商品数量为0
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult UpdatePickingItemsFJXT([FromBody] string strInput)
        {
            List<PickingVoucherDetail> voucher_lists = null;

            try
            {
                strInput = AESHelper.Decrypt(strInput, strKey);
                voucher_lists = JsonConvert.DeserializeObject<List<PickingVoucherDetail>>(strInput);
            }
            catch (Exception ex)
            {
                ApiResponse _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = $"请求参数解析失败:{ex.Message}",
                    ErrorCode = "500"
                };
                return Json(_dto);
            }

            string strRetMsg = string.Empty;

            // Only the message decides the outcome: with an empty message the boolean is returned
            // in a 200 response even when it is false.
            var bol = _currentSrrv.UpdatePickingItemsFJXT(voucher_lists, out strRetMsg);
            if (string.IsNullOrEmpty(strRetMsg))
            {
                return Ok(bol);
            }
            else
            {
                var _dto = new ApiResponse()
                {
                    Code = -1,
                    Message = strRetMsg,
                    ErrorCode = "500"
                };
                return Json(_dto);
            }
        }
    }
}
