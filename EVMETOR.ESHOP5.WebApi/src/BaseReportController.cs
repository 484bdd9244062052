/*
 * Serves paged, printable and exportable report grids over HTTP, generic over the report row type,
 * and leaves the data work to the report application service. Query, QueryPrintData and Export
 * share the same steps: they read the optional sort and order, take a summary from GetReportSum,
 * flatten the request into a dictionary with CreateDic, and pass everything, with the current
 * operator, branch and area, to the service. GetReportSum caches the summary in the HTTP session
 * under a key built from gridFlag and reuses it until CreateReportSum overwrites it, so a client
 * that changes its filters calls CreateReportSum before querying again. The print-template actions
 * merge built-in default templates and columns with stored templates, item extra-property settings
 * and per-menu column settings. Most actions report failure through success and message fields in
 * the response rather than throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Yun;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// Base for concrete report controllers: a subclass fixes TReportDTO (a BaseReportDTO with a
    /// parameterless constructor) and supplies the matching BaseReportAppService through the
    /// constructor.
    /// </summary>
    [EvmetorAuthorize]
    public class BaseReportController<TReportDTO> : BaseGridController where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>
        /// The service goes to the base grid controller, and ReportAS later casts BaseAS back to
        /// the report service type.
        /// </summary>
        public BaseReportController(BaseReportAppService<TReportDTO> reportAS)
            : base(reportAS)
        {
        }

        /// <summary>
        /// The cast succeeds only while BaseAS holds a BaseReportAppService of this same
        /// TReportDTO; any other object makes the getter throw InvalidCastException.
        /// </summary>
        protected BaseReportAppService<TReportDTO> ReportAS
        {
            get
            {
                return (BaseReportAppService<TReportDTO>)this.BaseAS;
            }
        }

        /// <summary>
        /// Paged grid query: rows, page and gridFlag are required, and each missing one returns a
        /// failure whose message names it; sort and order are optional.
        /// </summary>
        [HttpPost]
        public virtual GridResponseDTO<TReportDTO> Query([FromBody] JObject data)
        {
            var res = new GridResponseDTO<TReportDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "page");
                    return res;
                }
                if (data["gridFlag"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "gridFlag");
                    return res;
                }

                // ToObject<int> throws on a value that cannot convert to int, and the catch below
                // turns that into a failure message.
                int rows = data["rows"].ToObject<int>();
                int page = data["page"].ToObject<int>();
                var sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                var order = data["order"] != null ? data["order"].ToObject<string>() : null;

                //排序顺序，desc为降序，其他为升序
                bool isAsc = true;
                // Descending only when a sort column is given and order is exactly "desc" (the
                // comparison is case-sensitive); "DESC", any other value, or an order without a
                // sort column all give ascending.
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    isAsc = false;
                }

                //取得统计信息
                ReportSumDTO<TReportDTO> sum = this.GetReportSum(data);
                // The summary is fetched before the page query so that its time can go to the
                // service as lastCreatedTime; with no summary the service receives null.
                DateTime? lastCreatedTime = null;
                // When a summary exists, its row becomes the grid footer and its total becomes the
                // row count, unless the service later supplies "#__total".
                if (sum != null)
                {
                    res.footer.Add(sum.row);
                    res.total = sum.total;
                    lastCreatedTime = sum.time;
                }

                Dictionary<string, JToken> extendParams = this.CreateDic(data);
                // Page bounds are 1-based and inclusive: page 3 with rows 20 gives startNo 41 and
                // endNo 60; page 1 gives 1..rows.
                int startNo = ((page - 1) * rows) + 1;
                int endNo = startNo + rows - 1;
                // The same extendParams dictionary instance is passed in, so any entries the
                // service adds to it can be read back after the call.
                List<TReportDTO> resultData = ReportAS.Query(startNo, endNo, sort, isAsc, extendParams, this.CurrentOperId,
                    this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, lastCreatedTime);
                // A null result leaves res.rows as the response object built it, so the client
                // still gets a well-formed response.
                if (resultData != null)
                {
                    res.rows = resultData;
                }
                // A "#__total" entry in the dictionary overrides the summary total; it is read
                // with ToObject<int>, so a non-integer value ends in the catch block.
                if (extendParams.ContainsKey("#__total"))
                {
                    res.total = extendParams["#__total"].ToObject<int>();
                }
                return res;
            }
            catch (Exception ex)
            {
                // Any exception, including conversion errors above, becomes a failure with the
                // exception text as the message.
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// Returns the whole filtered result set for printing, with no paging, and appends the
        /// summary row as the last item; only gridFlag is required.
        /// </summary>
        [HttpPost]
        public virtual QueryListResponseDTO<TReportDTO> QueryPrintData([FromBody] JObject data)
        {
            var res = new QueryListResponseDTO<TReportDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }

                // gridFlag is required here because GetReportSum builds its session key from it.
                if (data["gridFlag"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "gridFlag");
                    return res;
                }

                //取得统计信息
                ReportSumDTO<TReportDTO> sum = this.GetReportSum(data);
                Dictionary<string, JToken> extendParams = this.CreateDic(data);
                var sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                var order = data["order"] != null ? data["order"].ToObject<string>() : null;

                //排序顺序，desc为降序，其他为升序
                bool isAsc = true;
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    isAsc = false;
                }

                DateTime? lastCreatedTime = null;
                if (sum != null)
                {
                    lastCreatedTime = sum.time;
                }

                // Null start and end numbers ask the service for all matching rows instead of one
                // page.
                List<TReportDTO> resultData = ReportAS.Query(null, null, sort, isAsc,
                                                         extendParams, this.CurrentOperId,
                                                         this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin,
                                                         this.CurrentAreaNo, lastCreatedTime);
                // An empty result is a failure with the no-data print alert, and the summary row
                // is then not added.
                if (resultData.Count() > 0)
                {
                    res.data.AddRange(resultData);
                }
                else
                {
                    res.success = false;
                    res.message = Message.NotDataPrintAlert;
                    return res;
                }

                // The summary row goes after the detail rows, so it is the last element of data
                // and prints as the closing total line.
                if (sum != null)
                {
                    res.data.Add(sum.row);
                }
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// Export needs gridFlag and columns; the columns list decides which fields the exported
        /// file contains.
        /// </summary>
        [ExportAuthorize]
        [HttpPost]
        public virtual ExportResponseDTO Export([FromBody] JObject data)
        {
            ExportResponseDTO res = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }

                if (data["gridFlag"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "gridFlag");
                    return res;
                }

                if (data["columns"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "columns");
                    return res;
                }

                // Both start empty and are filled only through the ref arguments of
                // ReportAS.Export.
                string exportFilePath = string.Empty;
                string err = string.Empty;

                var sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                var order = data["order"] != null ? data["order"].ToObject<string>() : null;

                //排序顺序，desc为降序，其他为升序
                bool isAsc = true;
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    isAsc = false;
                }

                ReportSumDTO<TReportDTO> sum = this.GetReportSum(data);
                Dictionary<string, JToken> extendParams = this.CreateDic(data);
                // Each entry of the columns array is deserialized into an ExcelColumn; a shape
                // that does not fit throws and is reported through the catch block.
                var columns = data["columns"].ToObject<List<ExcelColumn>>();
                // No page range is given, so the export covers the full filtered set; the whole
                // summary object is passed so the service can add it to the file, and the file
                // path and error text come back through ref parameters.
                bool success = ReportAS.Export(sort, isAsc, sum, columns, extendParams,
                                               this.CurrentOperId, this.CurrentBranchNo,
                                               this.CurrentBranchTradeType, this.IsAreaLogin,
                                               this.CurrentAreaNo,
                                               ref exportFilePath, ref err);

                // On failure filePath is cleared and err, as set by the service, becomes the
                // message.
                if (!success)
                {
                    res.success = false;
                    res.filePath = string.Empty;
                    res.message = err;
                    return res;
                }

                // On success only filePath is set; success keeps the default of the response
                // object.
                res.filePath = exportFilePath;
                return res;
            }
            catch (Exception ex)
            {

                res.success = false;
                res.message = ex.Message;
                return res;
            }

        }

        /// <summary>
        /// Recomputes the summary and overwrites the session entry that GetReportSum reads, so
        /// later Query, QueryPrintData and Export calls with the same gridFlag use the new figures.
        /// </summary>
        [HttpPost]
        public virtual QueryOneResponseDTO<bool> CreateReportSum([FromBody] JObject data)
        {
            QueryOneResponseDTO<bool> res = new QueryOneResponseDTO<bool>();
            try
            {
                // There is no null guard: missing data or gridFlag raises an exception here, and
                // the catch block reports it.
                var gridFlag = data["gridFlag"].ToObject<string>();
                // The key must match the one built in GetReportSum; for example, gridFlag "sales"
                // gives "reportSum_sales".
                var sessionName = string.Format("reportSum_{0}", gridFlag);
                Dictionary<string, JToken> extendParams = this.CreateDic(data);
                var sum = ReportAS.CreateReportSum(extendParams, this.CurrentOperId,
                                                 this.CurrentBranchNo, this.CurrentBranchTradeType,
                                                 this.IsAreaLogin, this.CurrentAreaNo);
                // The service result is stored even when it is null, and a null entry makes the
                // next GetReportSum call compute a new summary.
                HttpContext.Current.Session[sessionName] = sum;
                res.data = true;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                // An exception message containing "转换" (conversion) is replaced with a fixed
                // prompt to enter data in the correct format; other messages are passed through
                // unchanged.
                res.message = ex.Message.Contains("转换") ? "请输入正确的数据格式！" : ex.Message;
                return res;
            }
        }

        /// <summary>
        /// Asks the service to generate report data from the request parameters, stamped with the
        /// current server time, and answers with a fixed "generated" message on success.
        /// </summary>
        [HttpPost]
        public virtual BaseResponseDTO Create([FromBody] JObject data)
        {
            var res = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }

                // Taken once, so the service receives one consistent local timestamp for the whole
                // generation run.
                var date = DateTime.Now;
                Dictionary<string, JToken> extendParams = this.CreateDic(data);
                ReportAS.create(extendParams, this.CurrentOperId, this.CurrentBranchNo,
                                this.CurrentBranchTradeType, this.IsAreaLogin,
                                this.CurrentAreaNo, date);

                res.success = true;
                res.message = "生成成功";
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }

        }

        /// <summary>
        /// The request body is not read; the answer depends only on ReportAS.CheckIsPeekSheeting.
        /// </summary>
        [HttpPost]
        public virtual QueryOneResponseDTO<bool> CheckIsPeekSheeting([FromBody] JObject data)
        {
            var res = new QueryOneResponseDTO<bool>();
            try
            {
                bool canPeekSheeting = ReportAS.CheckIsPeekSheeting();
                res.data = canPeekSheeting;
                return res;

            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }

        }

        /// <summary>
        /// Session-cached summary: the first call for a gridFlag computes it from the current
        /// request filters and stores it, and later calls return the stored object even if the
        /// filters have changed, until CreateReportSum replaces it. Callers must make sure gridFlag
        /// is present.
        /// </summary>
        protected virtual ReportSumDTO<TReportDTO> GetReportSum([FromBody] JObject data)
        {
            var gridFlag = data["gridFlag"].ToObject<string>();
            var sessionName = string.Format("reportSum_{0}", gridFlag);
            // This empty instance is replaced in both branches below; a caller gets either the
            // service result or the cached object.
            ReportSumDTO<TReportDTO> sum = new ReportSumDTO<TReportDTO>();
            if (HttpContext.Current.Session[sessionName] == null)
            {
                Dictionary<string, JToken> extendParams = this.CreateDic(data);
                sum = ReportAS.CreateReportSum(extendParams, this.CurrentOperId,
                                                 this.CurrentBranchNo, this.CurrentBranchTradeType,
                                                 this.IsAreaLogin, this.CurrentAreaNo);
                // Stored under the per-gridFlag key, so different grids in one session keep
                // separate summaries.
                HttpContext.Current.Session[sessionName] = sum;
            }
            else
            {
                // The as cast gives null when the stored object is not a ReportSumDTO of this
                // TReportDTO, and every caller in this class checks for a null sum.
                sum = HttpContext.Current.Session[sessionName] as ReportSumDTO<TReportDTO>;
            }
            return sum;
        }

        /// <summary>
        /// Adds report settings to the client setting object; JObject.Add throws if a property of
        /// the same name is already present, so these three names must not be added elsewhere.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            setting.Add(new JProperty("queryDayRange", ReportAS.QueryDayRange));

            // A new setting service instance is created for each call and used for the one lookup
            // below.
            ISysSettingService sysSettingSV = new SysSettingService();
            //销售部分商品编号统计方式【Stock_ItemSubno_Sum】是否使用
            bool isSum = sysSettingSV.ShowSysVarId("stock_itemsubno_sum");
            setting.Add(new JProperty("isStockItemSubnoSum", isSum));
            //导出服务端开关
            setting.Add(new JProperty("disableExport", this.ReportAS.DisableExport));
        }

        /// <summary>
        /// Copies the top-level request properties into a name-to-token dictionary, so nested
        /// values stay as JTokens for the service to read. A null request gives an empty
        /// dictionary, and names cannot collide because a JObject holds each property name once.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
            if (data == null)
            {
                return dic;
            }

            var ps = data.Properties();
            foreach (var item in ps)
            {
                dic.Add(item.Name, item.Value);
            }
            return dic;
        }

        /// <summary>
        /// Returns the report's latest creation date as a string in the message field; rptType is
        /// required. There is no try/catch here, so a service exception goes to the Web API
        /// pipeline instead of a failure response.
        /// </summary>
        [HttpPost]
        public BaseResponseDTO GetCreateNewDate([FromBody] JObject data)
        {
            // A GridResponseDTO<string> is built but returned through its BaseResponseDTO type,
            // and only success and message are set.
            var res = new GridResponseDTO<string>();

            if (data == null)
            {
                res.success = false;
                res.message = string.Format(Message.ArgNull, "data");
                return res;
            }

            if (data["rptType"] == null)
            {
                res.success = false;
                res.message = string.Format(Message.ArgNull, "rptType");
                return res;
            }
            var rptType = data["rptType"] != null ? data["rptType"].ToObject<string>() : "";

            var createDate = this.ReportAS.GetCreateNewDate(rptType, this.CurrentOperId, this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo);
            res.message = createDate;

            return res;
        }

        #region 打印模板


        /// <summary>
        /// Loads one print template: a negative temp_no selects the built-in "ReportCommon"
        /// template for the given page, and zero or more loads the stored template with that
        /// number. page_id and temp_no are converted before the try, so a conversion error leaves
        /// the action as an exception.
        /// </summary>
        [HttpPost]
        public override JObject LoadPrintTemplate(JObject data)
        {
            JObject result = new JObject();
            if (data == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data")));
                return result;
            }

            if (data["page_id"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page_id")));
                return result;
            }

            if (data["temp_no"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "temp_no")));
                return result;
            }

            var pageID = data["page_id"].ToObject<string>();
            var temp_no = data["temp_no"].ToObject<decimal>();
            try
            {

                PrintTemplateDTO template = null;

                if (temp_no < 0)
                {
                    // The template comes straight from the DefaultTemplates dictionary without a
                    // clone, so setting page_id and isDefault changes the object the dictionary
                    // returns to later callers.
                    template = PrintDefaultTemplates.DefaultTemplates["ReportCommon"];
                    template.page_id = pageID;
                    template.isDefault = true;
                }
                else
                {
                    template = this.BaseAS.LoadPrintTemplate(temp_no);
                }

                // A null template from the service means the number was not found, and the reply
                // names the number and says the template may have been deleted.
                if (template != null)
                {
                    result.Add(new JProperty("template", JObject.FromObject(template)));
                    result.Add(new JProperty("success", true));
                }
                else
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format("系统不存在模板编号【{0}】,模板数据可能已经被删除！", temp_no)));
                }
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", ex.Message));
                return result;
            }

            return result;
        }

        /// <summary>
        /// Returns the selectable templates for a page: the built-in default first, then the stored
        /// ones. Errors come back as a one-element array holding a success/message object, so the
        /// client tells them apart from a template list by the shape of the elements.
        /// </summary>
        [HttpPost]
        public override JArray LoadPrintTemplates([FromBody] JObject data)
        {
            JArray result = new JArray();
            if (data == null)
            {
                result.Add(new JObject(new JProperty("success", false), new JProperty("message", string.Format(Message.ArgNull, "data"))));
                return result;
            }

            if (data["page_id"] == null)
            {
                result.Add(new JObject(new JProperty("success", false), new JProperty("message", string.Format(Message.ArgNull, "page_id"))));
                return result;
            }

            try
            {
                List<PrintTemplateDTO> templates = new List<PrintTemplateDTO>();
                var pageID = data["page_id"].ToObject<string>();
                var template = PrintDefaultTemplates.DefaultTemplates["ReportCommon"];
                // For page id "YunReport" with a sheet_type, the page id becomes the local file
                // base name of that sheet type's print JSON file, and both the default template
                // and the stored-template lookup use it.
                if (pageID == "YunReport" && data["sheet_type"] != null)
                {
                    var file = YunReportUtils.GetReportFileInfo(data["sheet_type"].ToString(), YunReportFileType.PrintJson);
                    pageID = file.LocalFileBaseName;
                }
                // As in LoadPrintTemplate, these writes go to the object held by DefaultTemplates.
                template.page_id = pageID;
                template.isDefault = true;
                templates.Add(template);
                var dataTemplates = this.BaseAS.LoadPrintTemplates(pageID);
                if (dataTemplates != null && dataTemplates.Any())
                {
                    templates.AddRange(dataTemplates);
                    // If any stored template is marked default, the built-in one is cleared, so
                    // the client sees the stored template as the default.
                    if (dataTemplates.Any(e => e.isDefault))
                    {
                        template.isDefault = false;
                    }
                }
                // The serialized list replaces the empty result array.
                result = JArray.FromObject(templates);

            }
            catch (Exception ex)
            {
                result.Add(new JObject(new JProperty("success", false), new JProperty("message", ex.Message)));
                return result;
            }
            return result;
        }

        /// <summary>
        /// Builds the print column list in layers: deep-cloned built-in defaults for the page (or
        /// for flag), item extra-property columns for two pages, the columns of the chosen stored
        /// template, then per-menu settings when menuId is given. page_id and temp_no are required.
        /// </summary>
        [HttpPost]
        public override JObject LoadPrintGridColumns(JObject data)
        {
            JObject result = new JObject();
            if (data == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return result;
            }
            if (data["page_id"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return result;
            }
            if (data["temp_no"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "temp_no")));
                return result;
            }
            try
            {
                var pageID = data["page_id"].ToObject<string>();
                var temp_no = data["temp_no"].ToObject<decimal>();
                var defCols = new List<PrintGridColumnDTO>();
                if (pageID == "YunReport" && data["sheet_type"] != null)
                {
                    var file = YunReportUtils.GetReportFileInfo(data["sheet_type"].ToString(), YunReportFileType.PrintJson);
                    pageID = file.LocalFileBaseName;
                }
                // Each default column is deep-cloned, so the changes made below never reach the
                // shared default definitions.
                if (PrintDefaultTemplates.DefaultExists(pageID))
                {
                    PrintDefaultTemplates.DefaultReportColumns[pageID].ForEach(c =>
                    {
                        defCols.Add(c.DeepClone());
                    });
                }
                else
                {
                    // flag is needed only when the page id has no built-in defaults; it names
                    // another default set to use instead.
                    if (data["flag"] == null)
                    {
                        result.Add(new JProperty("success", false));
                        result.Add(new JProperty("message", string.Format("没有设置默认打印列信息！")));
                        return result;
                    }

                    var flag = data["flag"].ToObject<string>();
                    // If flag also has no defaults, defCols stays empty but still goes through the
                    // special-customer handler.
                    if (PrintDefaultTemplates.DefaultExists(flag))
                    {
                        PrintDefaultTemplates.DefaultReportColumns[flag].ForEach(c =>
                        {
                            defCols.Add(c.DeepClone());
                        });
                    }
                    SpecialCustomerExtendHelper.DealPrintColumns2SpecialCustomer(defCols, flag);
                }

                #region 商品额外属性
                // Only these two pages get item extra-property columns, built from fifteen system
                // settings read below.
                if (pageID == "RptCostPriceChangeQuery" || pageID == "RptIOSheetAnalysisItem")
                {

                    // An empty string is passed as the second argument of each lookup.
                    var pro_code1 = this.BaseAS.GetSystemValByVarId("item_pro_code1", "");
                    var pro_code2 = this.BaseAS.GetSystemValByVarId("item_pro_code2", "");
                    var pro_code3 = this.BaseAS.GetSystemValByVarId("item_pro_code3", "");
                    var pro_code4 = this.BaseAS.GetSystemValByVarId("item_pro_code4", "");
                    var pro_code5 = this.BaseAS.GetSystemValByVarId("item_pro_code5", "");
                    var pro_code6 = this.BaseAS.GetSystemValByVarId("item_pro_code6", "");
                    var pro_code7 = this.BaseAS.GetSystemValByVarId("item_pro_code7", "");
                    var pro_code8 = this.BaseAS.GetSystemValByVarId("item_pro_code8", "");
                    var pro_code9 = this.BaseAS.GetSystemValByVarId("item_pro_code9", "");
                    var pro_codeF = this.BaseAS.GetSystemValByVarId("item_pro_codeF", "");
                    var pro_codeG = this.BaseAS.GetSystemValByVarId("item_pro_codeG", "");
                    var pro_codeH = this.BaseAS.GetSystemValByVarId("item_pro_codeH", "");
                    var pro_codeJ = this.BaseAS.GetSystemValByVarId("item_pro_codeJ", "");
                    var pro_codeM = this.BaseAS.GetSystemValByVarId("item_pro_codeM", "");
                    var pro_codeN = this.BaseAS.GetSystemValByVarId("item_pro_codeN", "");


                    // A setting is used only in the form "enabled/name" with exactly two parts:
                    // "1/Colour" adds or retitles the column as "Colour"; "0/Colour", "1/" or
                    // "1/a/b" change nothing; empty or "0" is skipped before splitting.
                    if (!string.IsNullOrEmpty(pro_code1) && pro_code1 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code1.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            // A default column with this field keeps its settings and only takes
                            // the configured title; otherwise a visible column 86 wide is appended
                            // with orderIndex 101.
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code1");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                // Extra-property columns get orderIndex 100 plus their position in
                                // this sequence, 1 to 15, so they sort after default columns whose
                                // indexes are below 101.
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 1,
                                    width = 86,
                                    field = "pro_code1",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Same rule as above for pro_code2, with orderIndex 102 for a new column.
                    if (!string.IsNullOrEmpty(pro_code2) && pro_code2 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code2.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code2");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 2,
                                    width = 86,
                                    field = "pro_code2",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Same rule for pro_code3; a new column gets orderIndex 103.
                    if (!string.IsNullOrEmpty(pro_code3) && pro_code3 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code3.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code3");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 3,
                                    width = 86,
                                    field = "pro_code3",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Same rule for pro_code4; a new column gets orderIndex 104.
                    if (!string.IsNullOrEmpty(pro_code4) && pro_code4 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code4.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code4");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 4,
                                    width = 86,
                                    field = "pro_code4",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Same rule for pro_code5; a new column gets orderIndex 105.
                    if (!string.IsNullOrEmpty(pro_code5) && pro_code5 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code5.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code5");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 5,
                                    width = 86,
                                    field = "pro_code5",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Same rule for pro_code6; a new column gets orderIndex 106.
                    if (!string.IsNullOrEmpty(pro_code6) && pro_code6 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code6.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code6");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 6,
                                    width = 86,
                                    field = "pro_code6",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Same rule for pro_code7; a new column gets orderIndex 107.
                    if (!string.IsNullOrEmpty(pro_code7) && pro_code7 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code7.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code7");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 7,
                                    width = 86,
                                    field = "pro_code7",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Same rule for pro_code8; a new column gets orderIndex 108.
                    if (!string.IsNullOrEmpty(pro_code8) && pro_code8 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code8.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code8");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 8,
                                    width = 86,
                                    field = "pro_code8",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Same rule for pro_code9; a new column gets orderIndex 109.
                    if (!string.IsNullOrEmpty(pro_code9) && pro_code9 != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_code9.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_code9");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 9,
                                    width = 86,
                                    field = "pro_code9",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // Lettered settings continue the numbering: pro_codeF gets orderIndex 110.
                    if (!string.IsNullOrEmpty(pro_codeF) && pro_codeF != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_codeF.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_codeF");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 10,
                                    width = 86,
                                    field = "pro_codeF",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // pro_codeG follows with orderIndex 111 for a new column.
                    if (!string.IsNullOrEmpty(pro_codeG) && pro_codeG != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_codeG.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_codeG");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 11,
                                    width = 86,
                                    field = "pro_codeG",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // pro_codeH follows with orderIndex 112 for a new column.
                    if (!string.IsNullOrEmpty(pro_codeH) && pro_codeH != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_codeH.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_codeH");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 12,
                                    width = 86,
                                    field = "pro_codeH",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // pro_codeJ follows with orderIndex 113 for a new column.
                    if (!string.IsNullOrEmpty(pro_codeJ) && pro_codeJ != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_codeJ.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_codeJ");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 13,
                                    width = 86,
                                    field = "pro_codeJ",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // pro_codeM follows with orderIndex 114 for a new column.
                    if (!string.IsNullOrEmpty(pro_codeM) && pro_codeM != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_codeM.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_codeM");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 14,
                                    width = 86,
                                    field = "pro_codeM",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }

                    // pro_codeN is the last setting, with orderIndex 115 for a new column.
                    if (!string.IsNullOrEmpty(pro_codeN) && pro_codeN != "0")
                    {
                        bool enable = false;
                        string name = "";
                        var itemProP = pro_codeN.Split('/');
                        if (itemProP != null && itemProP.Length == 2)
                        {
                            enable = itemProP[0] == "1";
                            name = itemProP[1];
                        }
                        if (enable && !string.IsNullOrEmpty(name))
                        {
                            var proCol = defCols.FirstOrDefault(e => e.field == "pro_codeN");
                            if (proCol != null)
                            {
                                proCol.title = name;
                            }
                            else
                            {
                                defCols.Add(new PrintGridColumnDTO()
                                {
                                    temp_no = 0,
                                    hidden = false,
                                    orderIndex = 100 + 15,
                                    width = 86,
                                    field = "pro_codeN",
                                    title = name,
                                    align = "left",
                                    halign = "center",
                                });
                            }
                        }
                    }



                }
                #endregion

                //获取指定模板的列描述
                var cols = this.BaseAS.LoadPrintGridColumns(temp_no, pageID);
                // The service receives the default list after the extra-property step and before
                // the stored-template values are copied onto it.
                this.BaseAS.DealItemAdditionalProps(pageID, temp_no, defCols);

                // A stored column overrides temp_no, hidden, title, width and orderIndex of the
                // default column with the same field. Stored columns without a matching default
                // are dropped, and defaults without a stored match keep their values.
                foreach (var c in cols)
                {
                    var defCol = defCols.FirstOrDefault(e => e.field == c.field);
                    if (defCol != null)
                    {
                        defCol.temp_no = c.temp_no;
                        defCol.hidden = c.hidden;
                        defCol.title = c.title;
                        defCol.width = c.width;
                        defCol.orderIndex = c.orderIndex;
                    }
                }

                // menuId is optional; without it the per-menu column settings are skipped.
                var menuId = data["menuId"] == null ? "" : data["menuId"].ToObject<string>();

                //设置中心数据替换
                if (!string.IsNullOrEmpty(menuId))
                {
                    // Column settings for this menu and the current operator, passed with the
                    // fixed argument 1, override the stored template's title, visibility, width
                    // and order.
                    var cols2 = this.BaseAS.LoadOldSettingCols(menuId, this.CurrentOperId, 1);

                    foreach (var col in cols2)
                    {
                        var defCol = defCols.FirstOrDefault(e => e.field == col.field);
                        if (defCol != null)
                        {
                            defCol.title = col.title;
                            defCol.hidden = col.hidden;
                            defCol.width = col.width;
                            // Positive order indexes from these settings are shifted down by one
                            // and zero or negative ones are kept: 5 becomes 4, 1 becomes 0, 0
                            // stays 0.
                            defCol.orderIndex = col.orderIndex <= 0 ? col.orderIndex : col.orderIndex - 1;
                        }
                    }

                    // Sorting by orderIndex happens only when menu settings were applied;
                    // otherwise the columns stay in build order, defaults first and appended
                    // extra-property columns after them.
                    defCols = defCols.OrderBy(e => e.orderIndex).ToList();
                }



                result.Add(new JProperty("success", true));
                result.Add(new JProperty("columns", JArray.FromObject(defCols)));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", ex.Message));
                return result;
            }
            return result;
        }

        /// <summary>
        /// Returns the built-in columns for page_id sorted by orderIndex, ignoring stored templates
        /// and settings; an exception raised inside the try is reported through message.
        /// </summary>
        [HttpPost]
        public override JObject LoadDefaultPrintGridColumns(JObject data)
        {
            JObject result = new JObject();
            if (data == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return result;
            }
            if (data["page_id"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return result;
            }

            try
            {
                string pageID = data["page_id"].ToObject<string>();
                // OrderBy returns the same column objects in a new list; they are only serialized,
                // so the defaults are read but not changed.
                var list = PrintDefaultTemplates.DefaultReportColumns[pageID].OrderBy(p => p.orderIndex).ToList();
                result.Add(new JProperty("success", true));
                result.Add(new JProperty("columns", JArray.FromObject(list)));
                return result;
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", ex.Message));
                return result;
            }
        }
        #endregion
    }
}
