/*
 * Serves phone report screens. It fetches report rows and a separate sum row from the phone report
 * app service, starts generation of report data, and renders a report page to PDF. Posted JSON is
 * flattened into a name-to-token dictionary by CreateDic and passed to the service along with the
 * caller's operator, branch, trade type and area. ExportPdf puts that user context and selected
 * request parameters into a query string, has wkhtmltopdf load the page from this application over
 * localhost, and streams the resulting file back. PDFQuery and PDFGetReportSum mirror Query and
 * GetReportSum but read the user context from the posted JSON, using the field names
 * ExportPdfParameter writes.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
 
namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 手机报表Controller基类,可在此处扩展接口
    /// </summary>
    /// <typeparam name="TReportDTO"></typeparam>
    [EvmetorAuthorize]
    public class BasePhoneReportController<TReportDTO> : BaseController
       where TReportDTO : BasePhoneReportDTO, new()
    {
        /// <summary>
        /// The service is kept by the base controller as BaseAS; ReportAS casts it back to the
        /// phone report service.
        /// </summary>
        public BasePhoneReportController(BasePhoneReportAppService<TReportDTO> reportAS) : base(reportAS) { }
        protected BasePhoneReportAppService<TReportDTO> ReportAS
        {
            get
            {
                return (BasePhoneReportAppService<TReportDTO>)BaseAS;
            }
        }
        #region function(表格)

        /// <summary>
        /// 报表查询数据方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<TReportDTO> Query([FromBody]JObject data)
        {
            QueryListResponseDTO<TReportDTO> response = new QueryListResponseDTO<TReportDTO>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
             
                int? pageSize = data["pageSize"] != null ? data["pageSize"].ToObject<int?>() : null;
                int? pageIndex = data["pageIndex"] != null ? data["pageIndex"].ToObject<int?>() : null;

                // The sum is fetched by its own service call before the rows and is returned in
                // response.sum rather than among the data rows.
                PhoneReportSumDTO<TReportDTO> reportSum = GetReportSum(data);
                if (reportSum!= null)
	            {
                    response.sum = reportSum.row;
	            }
                //获取查询参数
                Dictionary<string, JToken> dicParameter = CreateDic(data);
                //分组查询数据以及分页处理
                List<TReportDTO> list = ReportAS.Query(dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo);
                // All posted fields, including pageSize and pageIndex, reach the service only
                // through dicParameter.
                if (list != null)
                {
                    response.data = list;
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        #endregion function(表格)

        #region function(报表数据预处理)
        /// <summary>
        /// 生成报表数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual BaseResponseDTO Create([FromBody]JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // The timestamp is taken once here and passed to the service, so one generation
                // run uses a single reference time.
                DateTime currTime = DateTime.Now;

                //获取查询参数
                Dictionary<string, JToken> dicParameter = CreateDic(data);
                // create returns nothing, so a failure can only reach the client as an exception
                // caught below.
                ReportAS.create(dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, currTime);
                response.success = true;
                response.message = "生成成功";
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        #endregion function(报表数据预处理)
        #region function(求和)

        /// <summary>
        /// 添加求合项
        /// </summary>
        /// <returns></returns>
        protected virtual PhoneReportSumDTO<TReportDTO> GetReportSum([FromBody]JObject data)
        {
            // The new instance is replaced by the service's result, so a null from the service is
            // returned as null and Query then leaves sum unset.
            PhoneReportSumDTO<TReportDTO> reportSumDTO=new PhoneReportSumDTO<TReportDTO>();
            //获取查询参数
            Dictionary<string, JToken> dicParameter = CreateDic(data);
            reportSumDTO = ReportAS.CreateReportSum(dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo);

            return reportSumDTO;
        }

        #endregion function(求和)
        #region function(控制参数)
        protected override void BuildSystemSetting(JObject setting)
        {
            // Adds queryDayRange from the service to the settings object. JObject.Add throws if a
            // property with that name is already present.
            setting.Add(new JProperty("queryDayRange", ReportAS.QueryDayRange));
        }
        #endregion function(控制参数)
        #region function(导出PDF)
        /// <summary>
        /// 导出PDF
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public System.Web.Http.IHttpActionResult ExportPdf()
        {
            //参数设置
            Dictionary<string, Object> param = ExportPdfParameter(System.Web.HttpContext.Current.Request);
            //处理
            string paramKey = RequestParamString(param, "html");
            // This action has no response DTO: exceptions rethrown below, and failures opening the
            // file, propagate to Web API.
            string targetUrl, outputFileFullName, wkhtmltopdfPath, outputFullName;
            try
            {
                targetUrl = string.Format("{0}://{1}{2}{3}{4}{5}",
                                        System.Web.HttpContext.Current.Request.Url.Scheme, //协议头
                                        "localhost",
                                        System.Web.HttpContext.Current.Request.Url.Port > 0 ? ":" + System.Web.HttpContext.Current.Request.Url.Port.ToString() : "",   //端口
                                        System.Web.HttpContext.Current.Request.ApplicationPath,
                                        param["html"].ToString(),   //要打开的aspx文件的URL
                                        !string.IsNullOrWhiteSpace( paramKey)?"?"+ paramKey.ToString():"");    //参数                                 
                ;


                // wkhtmltopdf.exe is looked up under Tools\wkhtmltopdf in the application's
                // physical folder.
                wkhtmltopdfPath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "Tools\\wkhtmltopdf\\wkhtmltopdf.exe"; //wkhtmltopdf.exe 存放路径  
                // A GUID file name keeps concurrent exports from overwriting each other in
                // ExportFiles.
                string tempfileName = System.Guid.NewGuid().ToString();
				outputFileFullName =System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "ExportFiles\\" + tempfileName + ".pdf";
                // The arguments are the page URL and the quoted output path; the request thread
                // waits for the converter to exit before the file is opened.
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(wkhtmltopdfPath, targetUrl + " \"" + outputFileFullName + "\"");
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The stream is handed to StreamContent, which reads it while the response is being
            // sent.
            FileStream stream = new FileStream(outputFileFullName, FileMode.Open);
            int length = (int)stream.Length;
            string filename = string.Empty;
            // The upper-cased user agent is used only to detect Firefox when choosing how to
            // encode the file name.
            if (System.Web.HttpContext.Current.Request.UserAgent != null)
            {
                filename = System.Web.HttpContext.Current.Request.UserAgent.ToUpper();
            }
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(stream);

            // octet-stream with an attachment disposition makes the browser download the PDF.
            // Firefox gets the raw file name and other browsers a URL-encoded one. With a GUID
            // name plus ".pdf" both forms are the same text.
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            //内容描述头
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = filename.Contains("FIREFOX") ?
                                   Path.GetFileName(outputFileFullName) :
                                   HttpUtility.UrlEncode(Path.GetFileName(outputFileFullName))
            };
            return ResponseMessage(result);
        }

        protected virtual Dictionary<string, Object> ExportPdfParameter(HttpRequest request)
        {
            Dictionary<string, Object> param = new Dictionary<string, object>();
            // HttpRequest.Params merges the query string, form, cookies and server variables, so a
            // key can match from any of these sources.
            string[] parameterKeys=request.Params.AllKeys;

            //导出Pdf页面
            param.Add("html",ExportPdfPath());
            // The user context goes into the query string so the rendered page can pass it to
            // PDFQuery; the "html" entry is excluded from that string by ExportPdf.
            param.Add("CurrentOperId", CurrentOperId);
            param.Add("CurrentBranchNo", CurrentBranchNo);
            param.Add("CurrentBranchTradeType", CurrentBranchTradeType);
            param.Add("IsAreaLogin", IsAreaLogin);
            param.Add("CurrentAreaNo", CurrentAreaNo);

            //查询参数
            if (parameterKeys.Contains("pageSize") && request.Params["pageSize"]!=null)
            {
                // Only pageSize, pageIndex, order and sort are forwarded; all other request
                // parameters are dropped.
                param.Add("pageSize", request.Params["pageSize"]);
            }

            if (parameterKeys.Contains("pageIndex") && request.Params["pageIndex"] != null)
            {
                param.Add("pageIndex", request.Params["pageIndex"]);
            }
            //是否需要排序
            if (parameterKeys.Contains("order") && request.Params["order"]!=null)
            {
                param.Add("order",request.Params["order"].ToString());
            }
            if (parameterKeys.Contains("sort") && request.Params["sort"] != null)
            {
                param.Add("sort",request.Params["sort"].ToString());
            }

            return param;    
        }

        /// <summary>
        /// Returns empty by default; override it to supply the page path that ExportPdf appends
        /// after the application path.
        /// </summary>
        protected virtual string ExportPdfPath()
        {
            return string.Empty;
        }
        #endregion
        /// <summary>
        /// 报表查询数据方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<TReportDTO> PDFQuery([FromBody]JObject data)
        {
            QueryListResponseDTO<TReportDTO> response = new QueryListResponseDTO<TReportDTO>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                int? pageSize = data["pageSize"] != null ? data["pageSize"].ToObject<int?>() : null;
                int? pageIndex = data["pageIndex"] != null ? data["pageIndex"].ToObject<int?>() : null;

                // These locals hide the controller's properties of the same names. A missing field
                // makes data[...] null and ToString throw, which the catch reports.
                string CurrentOperId = data["CurrentOperId"].ToString();
                string CurrentBranchNo = data["CurrentBranchNo"].ToString();
                string CurrentBranchTradeType = data["CurrentBranchTradeType"].ToString();
                bool IsAreaLogin = data["IsAreaLogin"].ToObject<bool>();
                string CurrentAreaNo = data["CurrentAreaNo"].ToString();

                // PDFGetReportSum is used so the sum is built with the same posted user context as
                // the rows.
                PhoneReportSumDTO<TReportDTO> reportSum = PDFGetReportSum(data);
                if (reportSum != null)
                {
                    response.sum = reportSum.row;
                }
                //获取查询参数
                Dictionary<string, JToken> dicParameter = CreateDic(data);
                //分组查询数据以及分页处理
                List<TReportDTO> list = ReportAS.Query(dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo);
                if (list != null)
                {
                    response.data = list;
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        /// <summary>
        /// 添加求合项
        /// </summary>
        /// <returns></returns>
        public virtual PhoneReportSumDTO<TReportDTO> PDFGetReportSum([FromBody]JObject data)
        {
            PhoneReportSumDTO<TReportDTO> reportSumDTO = new PhoneReportSumDTO<TReportDTO>();
            //获取查询参数
            Dictionary<string, JToken> dicParameter = CreateDic(data);
            // There is no try/catch here; when called from PDFQuery, a missing context field is
            // reported through PDFQuery's catch.
            string CurrentOperId = data["CurrentOperId"].ToString();
            string CurrentBranchNo = data["CurrentBranchNo"].ToString();
            string CurrentBranchTradeType = data["CurrentBranchTradeType"].ToString();
            bool IsAreaLogin = data["IsAreaLogin"].ToObject<bool>();
            string CurrentAreaNo = data["CurrentAreaNo"].ToString();
            reportSumDTO = ReportAS.CreateReportSum(dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo);

            return reportSumDTO;
        }
        /// <summary>
        /// Copies each top-level property into a dictionary as its JToken, and returns an empty
        /// dictionary for null data. A JObject cannot hold two properties with the same name, so
        /// Add never meets a duplicate key.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> dicParameter = new Dictionary<string, JToken>();
            if (data == null)
            {
                return dicParameter;
            }
            foreach (JProperty prop in data.Properties())
            {
                dicParameter.Add(prop.Name, prop.Value);
            }
            return dicParameter;
        }
        /// <summary>
        /// 请求参数拼接
        /// </summary>
        /// <param name="param"></param>
        /// <param name="withoutKey"></param>
        /// <returns></returns>
        private String RequestParamString(Dictionary<string, Object> param, String withoutKey)
        {
            // Null is returned both when there are no parameters and when only the excluded key is
            // present; ExportPdf treats null as no query string.
            if (param == null || param.Count <= 0)
            {
                return null;
            }
            List<String> str = new List<String>();
            foreach (KeyValuePair<string, object> kvp in param)
            {
                if (kvp.Key != withoutKey)
                {
                    // Values go through Convert.ToString and are URL-encoded, while keys are
                    // written as they are. For example, IsAreaLogin true gives "IsAreaLogin=True",
                    // and a space in a value becomes "+".
                    str.Add(String.Format("{0}={1}", kvp.Key, HttpUtility.UrlEncode(Convert.ToString(kvp.Value))));
                }
            }

            if (str == null || str.Count() <= 0)
            {
                return null;
            }

            return String.Join("&", str);

        }
    }
}
