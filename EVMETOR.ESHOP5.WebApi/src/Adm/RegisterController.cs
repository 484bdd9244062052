/*
 * Exposes the software licensing endpoints: it asks a remote code service for a register code,
 * applies register or delay codes through LockOper, reads grant details, and accepts an uploaded
 * .key file whose first line is returned as a register code. Every action answers with a JSON
 * object holding a success flag and, where there is one, a message, and it turns exceptions into
 * success false with the exception text instead of an HTTP error. An upload goes from
 * UploadRegisterFile to Upload, which saves the multipart file under ~/UploadFiles and checks its
 * extension, and then to ReadRegisterKey on the saved path.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Common;
using System.Web;
using System.IO;
using System.Net.Http;
using System.Web.Http;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace EVMETOR.ESHOP5.WebApi.Adm
{
    public class RegisterController : BaseController
    {
        public RegisterController()
            : base(new OperAppService())
        {
        }

        /// <summary>
        /// The only constructor passes an OperAppService to the base, so casting BaseAS back to
        /// that type holds here and in subclasses.
        /// </summary>
        protected OperAppService OperAppSRV
        {
            get
            {
                return (OperAppService)BaseAS;
            }
        }

        [HttpPost]
        public virtual JObject OnlineGetRegisterCode([FromBody]JObject data)
        {
            JObject responseJson = new JObject();
            try
            {
                if (data == null)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", "data参数不能为null"));
                    return responseJson;
                }

                // data["licenseCode"] is null only when the key is missing; an explicit JSON null
                // passes this check, becomes a null string below and is sent as an empty value
                // through the ?? string.Empty in the URL.
                if (data["licenseCode"] == null)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", "licenseCode参数不能为空"));
                    return responseJson;
                }

                if (data["lockNo"] == null)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", "lockNo参数不能为空"));
                    return responseJson;
                }

                string licenseCode = data["licenseCode"].ToObject<string>();
                string lockNo = data["lockNo"].ToObject<string>();

                // The product id sent to the code service comes from the TradeVersions system
                // setting, mapped by LockOper.GetProductId.
                string tasvers = OperAppSRV.GetSystemValByVarId("TradeVersions", "1");
                int prodType = LockOper.GetProductId(tasvers);

                Dictionary<string, object> postData = new Dictionary<string, object>();
                // Both codes are escaped with Uri.EscapeDataString before they go into the query
                // string; the posted form body is empty, so all input travels in the URL.
                string url = string.Format("http://www.licensing.example/getcode/GetCode.ashx?no={0}&producttype={1}&getcodeid={2}", Uri.EscapeDataString(lockNo ?? string.Empty), prodType, Uri.EscapeDataString(licenseCode ?? string.Empty));
                var results = HttpHelper.Post(url, postData);
                // Any non-empty reply text, including an error text from the remote service, is
                // returned as message with success true; only an exception from the call makes the
                // response fail.
                if (!string.IsNullOrEmpty(results))
                {
                    responseJson.Add(new JProperty("message", results));
                }
                responseJson.Add(new JProperty("success", true));
                return responseJson;
            }
            catch (Exception ex)
            {
                responseJson.Add(new JProperty("success", false));
                responseJson.Add(new JProperty("message", ex.Message));
                return responseJson;
            }
        }

        [HttpPost]
        public virtual JObject Register([FromBody]JObject data)
        {
            JObject responseJson = new JObject();
            try
            {
                if (data == null)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", "data参数不能为null"));
                    return responseJson;
                }

                if (data["registerCode"] == null)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", "registerCode参数不能为空"));
                    return responseJson;
                }

                string registerCode = data["registerCode"].ToObject<string>();
                string err = string.Empty;

                LockOperResult<LockLoginResultData> loginLOR = null;
                // A non-zero return means LockOper itself failed and err holds the reason; only
                // with a zero return is loginLOR inspected for the registration outcome.
                int returnValue = LockOper.RegisterSoftV2(registerCode, string.Empty, ref loginLOR, ref err);
                if (returnValue != 0)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", err));
                    return responseJson;
                }
                // If loginLOR were still null here, the NullReferenceException would be caught
                // below and reported as success false.
                if (loginLOR.Code != LockOperResultCode.成功)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", loginLOR.Message));
                    return responseJson;
                }

                // On success the result message, if any, is passed through as information for the
                // caller.
                if (!string.IsNullOrEmpty(loginLOR.Message))
                {
                    responseJson.Add(new JProperty("message", loginLOR.Message));
                }

                responseJson.Add(new JProperty("success", true));
                return responseJson;
            }
            catch (Exception ex)
            {
                responseJson.Add(new JProperty("success", false));
                responseJson.Add(new JProperty("message", ex.Message));
                return responseJson;
            }
        }

        [HttpPost]
        public virtual JObject Delay([FromBody]JObject data)
        {
            JObject responseJson = new JObject();
            try
            {
                if (data == null)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", "data参数不能为null"));
                    return responseJson;
                }

                if (data["delayCode"] == null)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", "delayCode参数不能为空"));
                    return responseJson;
                }

                string delayCode = data["delayCode"].ToObject<string>();
                string err = string.Empty;

                LockOperResult<LockLoginResultData> loginLOR = null;
                // Same two-stage check as Register: the return value first, then the code inside
                // loginLOR.
                int returnValue = LockOper.DelaySoftV2(delayCode, string.Empty, ref loginLOR, ref err);
                if (returnValue != 0)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", err));
                    return responseJson;
                }
                if (loginLOR.Code != LockOperResultCode.成功)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", loginLOR.Message));
                    return responseJson;
                }

                // On success the text shown is whatever LockOper left in err, not
                // loginLOR.Message.
                if (!string.IsNullOrEmpty(err))
                {
                    responseJson.Add(new JProperty("message", err));
                }

                responseJson.Add(new JProperty("success", true));
                return responseJson;
            }
            catch (Exception ex)
            {
                responseJson.Add(new JProperty("success", false));
                responseJson.Add(new JProperty("message", ex.Message));
                return responseJson;
            }
        }
        [HttpPost]
        public virtual JObject GetGrantInfo([FromBody]JObject data)
        {
            JObject responseJson = new JObject();
            try
            {
                // The request body is only checked for null; its contents are not used.
                if (data == null)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", "data参数不能为null"));
                    return responseJson;
                }
                string err = string.Empty;
                LockOperResult<LockGrantResultData> grantLOR = null;
                OperAppSRV.GetSystemValByVarId("TradeVersions", "1");
                // Grant details are read with fixed arguments; a non-zero return fails with err as
                // the message.
                int returnValue = LockOper.GrantInfoSoftV2("1001", "0000", string.Empty, ref grantLOR, ref err);
                if (returnValue != 0)
                {
                    responseJson.Add(new JProperty("success", false));
                    responseJson.Add(new JProperty("message", err));
                    return responseJson;
                }

                if (!string.IsNullOrEmpty(err))
                {
                    responseJson.Add(new JProperty("message", err));
                }
                // Customer, agent, area and lock number are added only when grant data came back;
                // success stays true without them.
                if (grantLOR != null && grantLOR.Data != null)
                {
                    responseJson.Add(new JProperty("customer", grantLOR.Data.Customer));
                    responseJson.Add(new JProperty("agent", grantLOR.Data.Agent));
                    responseJson.Add(new JProperty("area", grantLOR.Data.Area));
                    responseJson.Add(new JProperty("lockNo", grantLOR.Data.LockNo));
                    // For the 集散型 lock state, regNum splits the client count into head office and
                    // store points: ClientNumber 10 and BranchNumber 4 give 6 head office points
                    // and 4 store points.
                    if (grantLOR.Data.State == LockState.集散型)
                    {
                        responseJson.Add(new JProperty("regNum", string.Format("总部{0}个点,门店{1}个点", grantLOR.Data.ClientNumber - grantLOR.Data.BranchNumber, grantLOR.Data.BranchNumber)));
                    }
                }

                responseJson.Add(new JProperty("success", true));
                return responseJson;
            }
            catch (Exception ex)
            {
                responseJson.Add(new JProperty("success", false));
                responseJson.Add(new JProperty("message", ex.Message));
                return responseJson;
            }
        }

        [HttpPost]
        public virtual async Task<HttpResponseMessage> UploadRegisterFile()
        {
            // Every branch, failures included, returns HTTP 200 with the JSON text in a text/html
            // body, so the client must read success from the body.
            var result = this.Request.CreateResponse();
            JObject json = new JObject();
            try
            {
                // Upload throws HttpResponseException for a non-multipart request; it lands in the
                // catch below and is reported as success false with the exception message.
                UploadResult upr = await Upload();
                if (!upr.success)
                {
                    json.Add(new JProperty("success", false));
                    json.Add(new JProperty("message", upr.message));
                    string strMessage = json.ToString();
                    result.Content = new StringContent(strMessage, Encoding.UTF8, "text/html");
                    return result;
                }

                // If Upload set no path because no file was sent, or the path names no existing
                // file, ReadRegisterKey returns null and the response is still success true with a
                // null registerCode; ext is not used further.
                string path = upr.fileServerPath;
                string ext = upr.fileExtension;

                //读取文本
                string registerCode = ReadRegisterKey(path);

                json.Add(new JProperty("success", true));
                json.Add(new JProperty("registerCode", registerCode));
                string strRMessage = json.ToString();
                result.Content = new StringContent(strRMessage, Encoding.UTF8, "text/html");
                return result;
            }
            catch (Exception ex)
            {
                json.Add(new JProperty("success", false));
                json.Add(new JProperty("message", ex.Message));
                string strMessage = json.ToString();
                result.Content = new StringContent(strMessage, Encoding.UTF8, "text/html");
                return result;
            }
        }

        protected virtual async Task<UploadResult> Upload()
        {
            UploadResult upr = new UploadResult();

            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }

            try
            {
                // Saved files go under ~/UploadFiles in the application root, which is created on
                // first use.
                string root = HttpContext.Current.Server.MapPath("~/UploadFiles");
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                CustomMultipartFormDataStreamProvider provider = new CustomMultipartFormDataStreamProvider(root);
                // Each file part is read through the provider before any extension is checked
                // below.
                await Request.Content.ReadAsMultipartAsync(provider);

                // The first file with a wrong extension ends the upload as a failure; otherwise
                // the last file's path and extension win when several are sent, and with no file
                // the result is success with no path set.
                foreach (MultipartFileData file in provider.FileData)
                {
                    string filename = file.LocalFileName;
                    // The extension is checked on the name of the saved file, LocalFileName, not
                    // on the client's original file name.
                    string saveFileName = Path.GetFileName(filename);
                    string err = string.Empty;
                    string fileExtension = string.Empty;
                    if (!IsUploadFileTypeValid(saveFileName, ref fileExtension, ref err))
                    {
                        upr.success = false;
                        upr.message = err;
                        return upr;
                    }
                    upr.fileExtension = fileExtension;
                    upr.fileServerPath = filename;
                }
                upr.success = true;
                return upr;
            }
            catch (Exception ex)
            {
                //文件上传失败
                upr.success = false;
                upr.message = ex.Message;
                return upr;
            }
        }

        protected virtual bool IsUploadFileTypeValid(string fileName, ref string fileExtension, ref string err)
        {
            // Only .key passes, and List.Contains compares case-sensitively, so a file ending in
            // .KEY is rejected; the error lists the allowed extensions through
            // Message.InvalidImportedFileType.
            fileExtension = Path.GetExtension(fileName);
            List<string> lstFileExtension = new List<string>() { ".key" };  //文本格式
            bool valid = lstFileExtension.Contains(fileExtension);
            if (!valid)
            {
                err = string.Format(Message.InvalidImportedFileType, string.Join(",", lstFileExtension.ToArray()));
            }
            return valid;
        }

        /// <summary>
        /// 从授权文件中读取文本内容
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string ReadRegisterKey(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {
                // Only the first line is the register code; an empty file makes ReadLine return
                // null and Trim throw, which UploadRegisterFile reports as a failure.
                string registerKey = sr.ReadLine();
                return registerKey.Trim();
            }
        }
    }
}
