/*
 * Serves HTTP endpoints that read and maintain TS setup records and plans, start a display from a
 * plan number, list items for a group, accept multipart file uploads and supply ranked lists,
 * column layouts and chart series for tables and charts. Requests arrive as a raw JObject or a
 * bound DTO. Their values go to ToupingAppService, SetupInfoAppService or PlanInfoAppService, and
 * the result comes back in a response DTO carrying success, message, data and sometimes count or
 * title. Most actions catch any exception and return it as success false plus the exception text.
 * GetTitleInfo, InitializeData, LoadColumnList and the chart actions from TopBranchSaleList4 on
 * let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.IO;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.UI;


using Evmetor.Payments;
using EVMETOR.Common;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.WEBSERVICE;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.TS;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.TS
{
    public class ToupingController : ApiController
    {
        /// <summary>
        /// Created in the constructor and used by GetTitleInfo, InitializeData and QueryOpers. The
        /// other actions create their own ToupingAppService, so no state is shared between this
        /// field and those calls.
        /// </summary>
        private ToupingAppService _toupingAppService = null;

        public ToupingController()
        {
            // ASP.NET Web API normally builds a new controller for each request, so each request
            // gets its own instance of this service.
            _toupingAppService = new ToupingAppService();
        }

        public EVMETOR.ESHOP5.Application.TS.TSLogoDTO GetTitleInfo()
        {
            return _toupingAppService.GetTitleInfo();
        }

        /// <summary>
        /// Builds everything a display needs to start: the base URL of this API, the templates of
        /// the requested plan and the logo, title and theme. It stops at the first failure, either
        /// a null body, an unknown plan_no or a plan whose template list is null, and returns
        /// success false with a message.
        /// </summary>
        public QueryOneResponseDTO<InitializeDTO> InitializeData([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            QueryOneResponseDTO<InitializeDTO> response = new QueryOneResponseDTO<InitializeDTO>();
            if (data == null)
            {
                response.success = false;
                response.message = String.Format(Message.ArgNull, "data");
                return response;
            }
            var OneData = new InitializeDTO();
            OneData.Url = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host + (HttpContext.Current.Request.Url.Port <= 0 ? "" : ":" + HttpContext.Current.Request.Url.Port) + HttpContext.Current.Request.ApplicationPath + "/api/touping/";

            // There is no try/catch here. If the body has no plan_no key, the indexer returns null
            // and the ToObject call throws straight out of the action.
            string plan_no = data["plan_no"].ToObject<string>();
            var planSvr = new EVMETOR.ESHOP5.Application.TS.PlanInfoAppService();
            // Matches on the plan number only. A null result means no such plan and produces the
            // first error message.
            var planInfo = planSvr.QueryEntity(X => X.ts_plan_no == plan_no);
            if (planInfo == null)
            {
                response.success = false;
                response.message = "不存在的投屏方案,请联系管理员";
                return response;
            }

            // Only a null template list is refused. An empty list passes and is sent to the client
            // as is.
            OneData.Templates = planSvr.GetPlanTemplates(planInfo.ts_plan_no);
            if (OneData.Templates == null)
            {
                response.success = false;
                response.message = "投屏方案没有配置模板,请联系管理员";
                return response;
            }

            //获取总部基本信息
            var LogoInfo = _toupingAppService.GetTitleInfo();
            // These values come from the same GetTitleInfo call that the GetTitleInfo action
            // returns on its own.
            OneData.LImagePath = LogoInfo.LImagePath;
            OneData.Title = LogoInfo.Title;
            OneData.ThemeName = LogoInfo.ThemeName;

            // On this path success is not set, so it keeps whatever value QueryOneResponseDTO
            // starts with.
            response.data = OneData;
            return response;
        }

        /// <summary>
        /// Returns the operator list from the service with no filter or paging.
        /// </summary>
        public QueryOneResponseDTO<List<OperDTO>> QueryOpers()
        {
            var response = new QueryOneResponseDTO<List<OperDTO>>();
            try
            {
                int count = 0;
                response.data = _toupingAppService.QueryOpers();
                // count is always 0 here, because nothing assigns the local variable after it is
                // declared. Clients should use the length of data instead.
                response.count = count;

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
        /// 获取投屏参数预览
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public QueryOneResponseDTO<List<TSInfoDTO>> LoadTSList([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            // Pages through TS setup records filtered by keyword. It can also rewrite the port
            // inside each record's ts_url so that the links match the port the caller asked for.
            var response = new QueryOneResponseDTO<List<TSInfoDTO>>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "data");
                    return response;
                }

                int pageIndex, pageSize;
                // JObject keys are case-sensitive. This action reads PageIndex and PageSize with
                // capitals, while LoadPlanList reads pageIndex and pageSize. A body sent with the
                // wrong casing throws, and the catch turns that into a failure response.
                pageIndex = data["PageIndex"].ToObject<int>();
                pageSize = data["PageSize"].ToObject<int>();
                string keyword = data["keyword"].ToObject<string>();
                // port is optional. When it is absent it becomes an empty string, and the URL
                // rewrite below is skipped.
                string port = data["port"] != null ? data["port"].ToObject<string>() : "";
                var svr = new SetupInfoAppService();
                int amt = 0;
                // An empty or null keyword matches every record. Otherwise a record matches when
                // ts_plan_no or ts_exp contains the keyword. Rows are ordered by flow_id, and amt
                // receives the total match count, not just the size of this page.
                response.data = svr.LoadData(X => (string.IsNullOrEmpty(keyword) || X.ts_plan_no.Contains(keyword) || X.ts_exp.Contains(keyword)), pageIndex, pageSize, s => s.flow_id, true, out amt);

                if (!string.IsNullOrEmpty(port) && response.data.Count > 0)
                {
                    Uri uri = new Uri(response.data[0].ts_url);
                    if (port != uri.Port.ToString())
                    {
                        foreach (var ts in response.data)
                        {
                            // string.Replace swaps every occurrence of the old port digits
                            // anywhere in the URL, not only the port segment. A new Uri is also
                            // thrown away on a malformed first URL, and that exception is caught
                            // below.
                            ts.ts_url = ts.ts_url.Replace(uri.Port.ToString(), port);
                        }
                    }
                }

                // Lets the client size its pager from the total number of matches.
                response.count = amt;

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
        /// 插入系统参数 【DataApi】
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<string> InsertTS(TSInfoDTO dto)
        {
            // Inserts a TS setup record through SetupInfoAppService. The service reports problems
            // through the ref message, which is passed to the client unchanged. success is only
            // set to false when an exception occurs.
            QueryOneResponseDTO<string> response = new QueryOneResponseDTO<string>();
            try
            {
                var svr = new SetupInfoAppService();
                string message = "";
                // dto is replaced by the object the service returns. The new flow_id is read from
                // that object. A null return throws, and the catch reports it.
                dto = svr.Insert(dto, ref message);
                response.message = message;
                // The client gets the new key as a string.
                response.data = dto.flow_id.ToString();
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
        /// 拷贝新增投屏配置方案
        /// </summary>
        /// <param name="flow_id"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<string> CopyInsertTS(decimal flow_id)
        {
            QueryOneResponseDTO<string> response = new QueryOneResponseDTO<string>();
            try
            {
                // Zero and negative ids are refused before the service is called, using the same
                // ArgNull message format as a missing argument.
                if (flow_id <= 0)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "flow_id");
                    return response;
                }
                var svr = new SetupInfoAppService();
                string message = "";
                // The service copies the record with this flow_id. The id of the new copy is what
                // goes back in data.
                EVMETOR.ESHOP5.Application.TS.TSInfoDTO dto = svr.CopyInsert(flow_id, ref message);
                response.message = message;
                response.data = dto.flow_id.ToString();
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
        /// 修改系统参数 【DataApi】
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<string> ModifyTS(TSInfoDTO dto)
        {
            QueryOneResponseDTO<string> response = new QueryOneResponseDTO<string>();
            try
            {
                // Both a null body and a non-positive flow_id are reported as a missing data
                // argument, because an update needs an existing key.
                if (dto == null || dto.flow_id <= 0)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "data");
                    return response;
                }
                // The plan number is required for an update. Blank values are refused here with a
                // message naming the field.
                if (string.IsNullOrEmpty(dto.ts_plan_no))
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "投屏方案");
                    return response;
                }

                var svr = new SetupInfoAppService();
                string message = "";
                // As in InsertTS, the returned object provides the flow_id echoed back, and the
                // service's message is passed through.
                dto = svr.Modify(dto, ref message);
                response.message = message;
                response.data = dto.flow_id.ToString();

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
        /// 删除系统参数 【DataApi】
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO DeleteTS(TSInfoDTO dto)
        {
            BaseResponseDTO response = new BaseResponseDTO();
            try
            {

                var svr = new SetupInfoAppService();
                string message = "";
                // success is exactly the boolean returned by the service's Delete. The message
                // explains a false result. A null dto is passed on without any check here.
                response.success = svr.Delete(dto, ref message);
                response.message = message;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        #region 投屏方案


        /// <summary>
        /// 获取投屏方案
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public QueryOneResponseDTO<List<PlanInfoDTO>> LoadPlanList([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new QueryOneResponseDTO<List<PlanInfoDTO>>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "data");
                    return response;
                }

                int pageIndex, pageSize;
                // Plan paging uses the lowercase keys pageIndex and pageSize, unlike LoadTSList.
                pageIndex = data["pageIndex"].ToObject<int>();
                pageSize = data["pageSize"].ToObject<int>();
                string keyword = data["keyword"].ToObject<string>();
                var svr = new PlanInfoAppService();
                int amt = 0;
                // Keyword matching uses ts_plan_no or ts_plan_name. An empty keyword returns all
                // plans in pages ordered by flow_id, and amt holds the total count.
                response.data = svr.LoadData(X => (string.IsNullOrEmpty(keyword) || X.ts_plan_no.Contains(keyword) || X.ts_plan_name.Contains(keyword)), pageIndex, pageSize, s => s.flow_id, true, out amt);
                response.count = amt;
                //获取方案下模板
                foreach (var plan in response.data)
                {
                    // Templates are loaded one plan at a time, so a page of 20 plans makes 20
                    // extra GetPlanTemplates calls.
                    plan.TemplateList = svr.GetPlanTemplates(plan.ts_plan_no);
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
        /// 插入系统参数 【DataApi】
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<PlanInfoDTO> InsertPlan(PlanInfoDTO dto)
        {
            QueryOneResponseDTO<PlanInfoDTO> response = new QueryOneResponseDTO<PlanInfoDTO>();
            try
            {
                var svr = new PlanInfoAppService();
                // The operation time is stamped with server local time before saving, so any
                // client value is overwritten. A null body throws here, and the catch reports it.
                dto.oper_date = DateTime.Now;
                string message = "";
                dto = svr.Insert(dto, ref message);
                // The service signals a failed insert by returning null. The response then carries
                // success false, the service's message and null data.
                if (dto == null)
                {
                    response.success = false;
                }
                response.message = message;
                response.data = dto;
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
        /// Duplicates a plan. It reads the stored plan by flow_id, attaches its current templates
        /// and inserts it again as a new plan. data holds the new flow_id, or "0" if the insert
        /// returned null.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<string> CopyInsertPlan(decimal flow_id)
        {
            QueryOneResponseDTO<string> response = new QueryOneResponseDTO<string>();
            try
            {
                if (flow_id <= 0)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "flow_id");
                    return response;
                }
                var svr = new PlanInfoAppService();
                // If no plan has this flow_id, rawDto is null, and the next line throws into the
                // catch.
                var rawDto = svr.QueryEntity(X => X.flow_id == flow_id);
                // Templates are not part of the queried entity. They must be loaded onto the
                // object before Insert so the copy gets the same template list.
                rawDto.TemplateList = svr.GetPlanTemplates(rawDto.ts_plan_no);
                string message = "";
                // The object read from storage is passed to Insert with its existing flow_id and
                // fields. Whatever Insert returns decides success.
                rawDto = svr.Insert(rawDto, ref message);
                if (rawDto == null)
                {
                    response.success = false;
                    response.data = "0";
                }
                else
                {
                    response.data = rawDto.flow_id.ToString();
                }
                response.message = message;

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
        /// 修改系统方案参数 【DataApi】
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<PlanInfoDTO> ModifyPlan(PlanInfoDTO dto)
        {
            QueryOneResponseDTO<PlanInfoDTO> response = new QueryOneResponseDTO<PlanInfoDTO>();
            try
            {
                var svr = new PlanInfoAppService();
                string message = "";
                dto = svr.Modify(dto, ref message);
                // success follows whether the service returned an object. null means the update
                // did not happen, and the message says why.
                response.success = dto != null;
                response.message = message;
                response.data = dto;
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
        /// 删除系统参数 【DataApi】
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO DeletePlan(PlanInfoDTO dto)
        {
            BaseResponseDTO response = new BaseResponseDTO();
            try
            {
                var svr = new PlanInfoAppService();
                string message = "";
                // The result and message come from the service's Delete unchanged, the same
                // pattern as DeleteTS.
                response.success = svr.Delete(dto, ref message);
                response.message = message;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        #endregion 投屏方案
        #region 我的商品
        /// <summary> 获取按组获取商品列表 
        /// </summary>
        /// <returns>商品列表</returns>
        public QueryListResponseDTO<ItemShowListDTO> QueryItemsByGroup(int group_id)
        {
            var response = new QueryListResponseDTO<ItemShowListDTO>();
            try
            {
                string branch_no = "";
                // The branch defaults to an empty string when there is no global login context.
                // The service then receives an empty branch_no.
                if (GlobalContext.Gvar != null)
                {
                    branch_no = GlobalContext.Gvar.LoginBranchNo;
                }
                var svr = new ToupingAppService();
                // group_id comes from the query string. The service decides what an unknown group
                // returns.
                response.data = svr.QueryItems(group_id, branch_no);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }
        #endregion
        #region 素材上传及管理
        public async Task<UploadResult> Upload()
        {
            UploadResult response = new UploadResult();
            // This check is outside the try, so a non-multipart body becomes an HTTP 415 error
            // rather than a response with success false.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            try
            {
                // Files are stored under UploadFiles in a folder named after today's local date,
                // in yyyy-MM-dd format.
                string rootPath = HttpContext.Current.Server.MapPath("~/UploadFiles/");
                string tempFileUploadDateDir = rootPath + @"" + DateTime.Now.ToString("yyyy-MM-dd");
                string serverPathPrefix = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host + (HttpContext.Current.Request.Url.Port <= 0 ? "" : ":" + HttpContext.Current.Request.Url.Port) + (HttpContext.Current.Request.ApplicationPath == "/" ? "/" : HttpContext.Current.Request.ApplicationPath + "/") + "UploadFiles/" + DateTime.Now.ToString("yyyy-MM-dd") + "/";
                string actualServerPath = HttpContext.Current.Server.MapPath("~");

                if (!Directory.Exists(tempFileUploadDateDir))
                {
                    Directory.CreateDirectory(tempFileUploadDateDir);
                }
                // The date folder must already exist before the provider writes into it. That is
                // why it is created just above. CustomMultipartFormDataStreamProvider decides the
                // local file names.
                var streamProvider = new CustomMultipartFormDataStreamProvider(tempFileUploadDateDir);
                await Request.Content.ReadAsMultipartAsync(streamProvider);

                // Each file sets fileServerPath again, so after several files only the URL of the
                // last one remains. With no file parts, fileServerPath is never set.
                foreach (var file in streamProvider.FileData)
                {
                    //将每个文件的服务器路径提取出来
                    string FileURL = file.LocalFileName;
                    string ImageName = Path.GetFileName(FileURL);

                    // The extension is always blank here. The URL carries the file name, including
                    // its extension.
                    response.fileExtension = "";
                    response.fileServerPath = serverPathPrefix + ImageName;
                }

                // The physical root of the site is returned alongside the public URL.
                response.ServerPath = actualServerPath;
                response.success = true;

            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

            }
            return response;


        }
        //验证若不是指定的文件格式 则返回False
        protected virtual bool IsUploadFileTypeValid(string fileName, ref string fileExtension, ref string err)
        {
            // Checks a file name against a fixed list of allowed extensions. It returns the
            // lowercased extension through fileExtension and an error text through err when the
            // check fails. Data.XLSX gives .xlsx and true. readme has no extension, so it gives
            // false, and err lists .xls,.xlsx,.txt.
            fileExtension = Path.GetExtension(fileName);
            List<string> fileExtensionArray = new List<string> { ".xls", ".xlsx", ".txt" };
            bool isValid = false;
            if (!string.IsNullOrEmpty(fileExtension))
            {
                // The comparison trims and lowercases the extension, so .TXT is accepted. The
                // value returned in fileExtension is lowercased but not trimmed.
                isValid = fileExtensionArray.Contains(fileExtension.Trim().ToLower());
                fileExtension = fileExtension.ToLower();
            }

            if (!isValid)
            {
                // err is only written on failure. On success the caller's value is left as it was.
                err = String.Format(Message.InvalidImportedFileType, string.Join(",", fileExtensionArray.ToArray()));
            }
            return isValid;

        }





        #endregion 素材上传及管理
        #region echarts
        /// <summary>
        /// 获取畅销商品排行
        /// </summary>
        /// <returns>图形数据</returns>
        public ListChartResponseDTO<List<ItemDto>> TopItemSaleList6([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemDto>>();
            try
            {
                // The default of 15 applies only when pageSize is present as JSON null. A missing
                // key or a null body throws, and the catch returns success false.
                int topN = data["pageSize"].ToObject<int?>() == null ? 15 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                response.data = svr.TopItemSaleList6(topN);
                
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
        /// 获取畅销商品排行
        /// </summary>
        /// <returns>图形数据</returns>
        public ListChartResponseDTO<List<ItemDto>> TopItemSaleList4([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemDto>>();
            try
            {
                // Same pattern as the other ranking actions, but with a default of 10 rows.
                int topN = data["pageSize"].ToObject<int?>() == null ? 10 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                response.data = svr.TopItemSaleList4(topN);
                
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
        /// 获取畅销商品排行
        /// </summary>
        /// <returns>图形数据</returns>
        public ListChartResponseDTO<List<ItemDto>> TopItemSaleList3([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemDto>>();
            try
            {
                int topN = data["pageSize"].ToObject<int?>() == null ? 15 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                response.data = svr.TopItemSaleList3(topN);
                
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
        /// 获取类别销售排行列表
        /// </summary>
        /// <returns>图形数据</returns>
        public ListChartResponseDTO<List<ItemDto>> TopClsSaleList3([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemDto>>();
            try
            {
                int topN = data["pageSize"].ToObject<int?>() == null ? 15 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                response.data = svr.TopClsSaleList3(topN);
                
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
        /// 获取品牌销售排行列表
        /// </summary>
        /// <returns>图形数据</returns>
        public ListChartResponseDTO<List<ItemDto>> TopBrandSaleList3([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemDto>>();
            try
            {
                int topN = data["pageSize"].ToObject<int?>() == null ? 15 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                response.data = svr.TopBrandSaleList3(topN);
                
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
        /// 获取雇员销售排行列表
        /// </summary>
        /// <returns>图形数据</returns>
        public ListChartResponseDTO<List<ItemDto>> TopSalemanSaleList3([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemDto>>();
            try
            {
                // The salesman ranking defaults to 3 rows instead of 15.
                int topN = data["pageSize"].ToObject<int?>() == null ? 3 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                response.data = svr.TopSalemanSaleList3(topN);
                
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
        /// 获取门店销售排行列表
        /// </summary>
        /// <returns>图形数据</returns>
        public ListChartResponseDTO<List<ItemDto>> TopBranchSaleList3([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemDto>>();
            try
            {
                int topN = data["pageSize"].ToObject<int?>() == null ? 15 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                response.data = svr.TopBranchSaleList3(topN);
               
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }

        public ListChartResponseDTO<List<ItemPriceDTO>> TopItemPrice1([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemPriceDTO>>();
            try
            {
                // Special-price items, 15 rows by default.
                int topN = data["pageSize"].ToObject<int?>() == null ? 15 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                response.data = svr.TopItemPrice1(topN);
                
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }

        public ListChartResponseDTO<List<ItemPriceDTO>> TopItemPrice4([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemPriceDTO>>();
            try
            {
                int topN = data["pageSize"].ToObject<int?>() == null ? 6 : data["pageSize"].ToObject<int?>().Value;
                var svr = new ToupingAppService();
                // This calls the same service query as TopItemPrice1. Only the default row count,
                // 6, differs. LoadColumnList gives it a layout without the rank column.
                response.data = svr.TopItemPrice1(topN);
                
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }
        public ListChartResponseDTO<List<ItemPrice2DTO>> TopItemPrice2([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<ItemPrice2DTO>>();
            try
            {
                // Default of 15 rows for the ItemPrice2DTO ranking.
                int topN = data["pageSize"].ToObject<int?>() == null ? 15 : data["pageSize"].ToObject<int?>().Value;
                
                var svr = new ToupingAppService();
                response.data = svr.TopItemPrice2(topN);
                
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
        /// 获取表格列
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ListChartResponseDTO<List<VueColumnDTO>> LoadColumnList([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            var response = new ListChartResponseDTO<List<VueColumnDTO>>();
            List<VueColumnDTO> cols = new List<VueColumnDTO>();
            // Maps a table name to a title and an ordered list of columns for the client grid.
            // Each prop must match a field name of the rows returned by the action of the same
            // name. There is no try/catch, so a null body or a missing tableName throws out of the
            // action.
            string tableName = data["tableName"].ToObject<string>();
            switch (tableName)
            {
                case "TopBranchSaleList3":
                    response.title = "门店销售排行";
                    // width auto lets the name column take the remaining space. The rank and
                    // amount columns keep fixed pixel widths.
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", align="center", width = "60" });
                    cols.Add(new VueColumnDTO() { label = "门店名称", prop = "ItemName", align = "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "销售额", prop = "SaleAmount", align = "right", width = "100" });
                    break;
                case "TopItemSaleList3":
                    response.title = "商品销售排行";
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", align = "center", width = "60" });
                    cols.Add(new VueColumnDTO() { label = "商品名称", prop = "ItemName", align= "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "销售额", prop = "SaleAmount", align = "right", width = "100" });
                    break;
                case "TopClsSaleList3":
                    response.title = "类别销售排行";
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", align = "center", width = "60" });
                    cols.Add(new VueColumnDTO() { label = "类别名称", prop = "ItemName", align = "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "销售额", prop = "SaleAmount", align = "right", width = "100" });
                    break;
                case "TopBrandSaleList3":
                    response.title = "品牌销售排行";
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", align = "center", width = "60" });
                    cols.Add(new VueColumnDTO() { label = "品牌名称", prop = "ItemName", align = "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "销售额", prop = "SaleAmount", align = "right", width = "100" });
                    break;
                case "TopSalemanSaleList3":
                    response.title = "营业员销售排行";
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", align = "center", width = "60" });
                    cols.Add(new VueColumnDTO() { label = "营业员", prop = "ItemName", align = "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "销售额", prop = "SaleAmount", align = "right", width = "100" });
                    break;

                case "TopItemSaleList6":
                    response.title = "商品销售排行";
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", align = "center", width = "60" });
                    cols.Add(new VueColumnDTO() { label = "商品名称", prop = "ItemName", align = "left", width = "auto" });
                    // This layout has four amount columns. Their props, SaleAmount, SaleAmount_m,
                    // SaleAmount_s and SaleAmount_y, must exist on the rows from TopItemSaleList6.
                    cols.Add(new VueColumnDTO() { label = "销售额(当日)", prop = "SaleAmount", align = "right", width = "240" });
                    cols.Add(new VueColumnDTO() { label = "销售额(本月)", prop = "SaleAmount_m", align = "right", width = "240" });
                    cols.Add(new VueColumnDTO() { label = "销售额(本季度)", prop = "SaleAmount_s", align = "right", width = "240" });
                    cols.Add(new VueColumnDTO() { label = "销售额(本年)", prop = "SaleAmount_y", align = "right", width = "240" });
                    break;
                case "TopItemSaleList4":
                    response.title = "商品销售排行";
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", align = "center", width = "60" });
                    cols.Add(new VueColumnDTO() { label = "商品名称", prop = "ItemName", align = "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "零售价", prop = "SalePrice", align = "right", width = "120" });
                    cols.Add(new VueColumnDTO() { label = "销售数量", prop = "Quantity", align = "right", width = "120" });
                    break;

                case "TopItemPrice1":
                    response.title = "特价商品";
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", align = "center", width = "60" });                
                    cols.Add(new VueColumnDTO() { label = "商品名称", prop = "ItemName", align = "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "原价", prop = "SalePrice", align = "right", width = "120" });
                    cols.Add(new VueColumnDTO() { label = "特价", prop = "Price", align = "right", width = "120" });
                    break;

                case "TopItemPrice4":
                    response.title = "特价商品";
                    // TopItemPrice4 has no rank column, unlike TopItemPrice1.
                    cols.Add(new VueColumnDTO() { label = "商品名称", prop = "ItemName", align = "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "原价", prop = "SalePrice", align = "right", width = "120" });
                    cols.Add(new VueColumnDTO() { label = "特价", prop = "Price", align = "right", width = "120" });
                    break;

                case "TopItemPrice2":
                    response.title = "畅销商品";
                    // No align is set on this rank column, so the client's default alignment
                    // applies.
                    cols.Add(new VueColumnDTO() { label = "排行", prop = "No", width = "60" });
                    cols.Add(new VueColumnDTO() { label = "商品名称", prop = "ItemName", align = "left", width = "auto" });
                    cols.Add(new VueColumnDTO() { label = "原价", prop = "SalePrice", align = "right", width = "120" });
                    cols.Add(new VueColumnDTO() { label = "特价", prop = "Price", align = "right", width = "120" });
                    cols.Add(new VueColumnDTO() { label = "数量", prop = "Quantity", align = "right", width = "120" });
                    break;

                // An unknown table name returns success false, no title and an empty column list.
                default:
                    response.success = false;
                    response.message = "没找到对应表格的列属性设置";
                    break;

            }
            // The list is returned even when empty, so data is never null in this response.
            response.data = cols;
            return response;
        }
        /// <summary>
        /// 获取销售额
        /// </summary>
        /// <param name="data">param</param>
        /// <returns>销售额</returns>
        public eChartDTO<decimal> TopBranchSaleList4([FromBody] Newtonsoft.Json.Linq.JObject data)
        {
            // Unlike the ranking actions above, a null body or a missing pageSize falls back to 6
            // without an exception. Nothing is caught here, though, so service errors propagate.
            int topN = data == null || data["pageSize"] == null ? 6 : data["pageSize"].ToObject<int>();
            var svr = new ToupingAppService();
            return svr.TopBranchSaleList4(topN);
        }
        /// <summary>
        /// 获取时段销售
        /// </summary>
        /// <returns>时段销售</returns>
        public eChartDTO<int> TimeSaleList4()
        {

            var svr = new ToupingAppService();
            // The action name ends in 4, but it calls the service's TimeSaleList.
            return svr.TimeSaleList();
        }
        /// <summary>
        /// 获取当日的营业额度笔数
        /// </summary>
        /// <returns></returns>
        public decimal[] Sum4()
        {
            var svr = new ToupingAppService();
            // Returns the service's decimal array as is. The order of its entries is set by
            // ToupingAppService.Sum4.
            return svr.Sum4();
        }
        /// <summary>
        /// 获取会员卡销售额
        /// </summary>
        /// <returns>会员卡销售额</returns>
        public eChartDTO<decimal> KXContrast4()
        {
            var svr = new ToupingAppService();
            // The three contrast actions pass through their service results with no parameters and
            // no exception handling.
            return svr.KXContrast4();
        }

        /// <summary>
        /// 获取实物卡销售额
        /// </summary>
        /// <returns>实物卡销售额</returns>
        public eChartDTO<decimal> HSContrast4()
        {
            var svr = new ToupingAppService();
            return svr.HSContrast4();
        }
        /// <summary>
        /// 获取储蓄卡销售额
        /// </summary>
        /// <returns>储蓄卡销售额</returns>
        public eChartDTO<decimal> CMContrast4()
        {
            var svr = new ToupingAppService();
            return svr.CMContrast4();
        }
        #endregion
    }
}
