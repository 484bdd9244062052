/*
 * Serves HTTP POST actions for SaleManDeductPlan documents, keyed by plan_no. Each action reads a
 * JObject body and checks the keys it needs. It then calls SaleManDeductPlanAppService (through
 * Service or the base _dataAS), or POAppService for item lookup, and wraps the outcome in a
 * response DTO, turning any exception into failure text. Insert and Modify rebuild the nested
 * plan: a flat "items" list is shared out to the "details" rows by row_id. The query overrides
 * give the base class its filter and sort expressions. The import actions upload a file, let the
 * service parse it and report valid against total rows; Export writes an Excel file and returns a
 * relative path.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Linq.Expressions;
using System.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.WebApi;
using System.Net.Http;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// The base class is closed over the master list DTO, the detail DTO and the
    /// t_deduct_plan_master entity. The overrides below supply expressions for the base query code,
    /// and members used here but not declared here, such as CurrentOperId, CurrentBranchNo, Upload
    /// and CreateQueryParamDic, come through that base.
    /// </summary>
    public class SaleManDeductPlanController : BaseInfoController<SaleManDeductPlanMasterDTO, SaleManDeductPlanDetailDTO, t_deduct_plan_master>
    {
        public SaleManDeductPlanAppService Service
        {
            get
            {
                // The cast assumes BaseAS holds the SaleManDeductPlanAppService that the
                // constructor passes to the base; it gives typed access to the plan-specific
                // methods (StopSheet, ApproveSheet, LoadGridData, imports, export) that the
                // generic base does not expose.
                return (SaleManDeductPlanAppService)this.BaseAS;
            }
        }

        /// <summary>
        /// Each controller instance builds its own service and hands it to the base, which is what
        /// makes the Service cast above valid.
        /// </summary>
        public SaleManDeductPlanController()
            : base(new SaleManDeductPlanAppService())
        {

        }
        /// <summary>
        /// 终止单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO StopSheet([FromBody] JObject data)
        {
            // On the success path the response goes back as constructed, so the success flag
            // reported depends on BaseResponseDTO's own default; only failures set it explicitly.
            BaseResponseDTO response = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // Only plan_no is read from the "entity" object. If the body has no "entity" key,
                // the indexer yields null, ToObject throws, and the catch below reports the
                // exception text.
                SaleManDeductPlanMasterDTO master = data["entity"].ToObject<SaleManDeductPlanMasterDTO>();
                // Mapping a null master to an empty string lets one IsNullOrEmpty check cover both
                // a missing object and a blank number.
                string plan_no = master == null ? "" : master.plan_no;

                if (string.IsNullOrEmpty(plan_no))
                {
                    response.success = false;
                    response.message = "无法获取到需要终止的单号!";
                    return response;
                }
                // The stopping operator and branch come from the current login, not the request
                // body; failures inside the service reach the client only as exceptions caught
                // below.
                Service.StopSheet(plan_no, this.CurrentOperId, this.CurrentBranchNo);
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
        ///审核单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO ApproveSheet([FromBody] JObject data)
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
                string message = "";
                // Same extraction as StopSheet: the plan number comes from the "entity" object,
                // and a missing key ends in the catch block.
                SaleManDeductPlanMasterDTO master = data["entity"].ToObject<SaleManDeductPlanMasterDTO>();
                string plan_no = master == null ? "" : master.plan_no;

                if (string.IsNullOrEmpty(plan_no))
                {
                    response.success = false;
                    response.message = "无法获取到需要审核的单号!";
                    return response;
                }
                // Approval also passes the operator and branch display names, unlike StopSheet,
                // which passes only the ids.
                Service.ApproveSheet(plan_no, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, out message);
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
        /// 编辑
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override ModifyResponseDTO<SaleManDeductPlanDetailDTO> Modify([FromBody] JObject data)
        {
            // The body carries three parallel parts: "master" (the plan header), "details"
            // (deduct-set rows) and "items" (value rows tagged with row_id). They are stitched
            // into one object graph before the service call.
            ModifyResponseDTO<SaleManDeductPlanDetailDTO> response = new ModifyResponseDTO< SaleManDeductPlanDetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // Only "master" is required; "details" and "items" fall back to empty lists, so a
                // header-only edit is accepted.
                if (data["master"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "master");
                    return response;
                }
                string message = "";
                var master = data["master"].ToObject<SaleManDeductPlanDetailDTO>();
                var details = data["details"] != null ? data["details"].ToObject<List<SaleManDeductPlanDeductSetDTO>>() : new List<SaleManDeductPlanDeductSetDTO>();
                var items = data["items"] != null ? data["items"].ToObject<List<DeductValues>>() : new List<DeductValues>();
                // Any details list already present in the deserialized master is replaced by the
                // separately posted "details" array.
                master.details = details;
                // Items are shared out by row_id. Example: details with row_id 1 and 2, and items
                // with row_id 1, 2, 1, leave row 1 with two items and row 2 with one. Items whose
                // row_id matches no detail are dropped, and two details with the same row_id would
                // each receive the same items.
                for (int i = 0; i < master.details.Count; i++)
                {
                    int row_id = master.details[i].row_id;
                    // ToList evaluates the filter at once, so each detail gets a snapshot of its
                    // matches for the current row_id.
                    var detail_item = items.Where(e => e.row_id == row_id).ToList();
                    master.details[i].items.AddRange(detail_item);
                }
                // The service signals failure by returning null and putting the reason in message,
                // which is passed by ref so it can be filled in.
                SaleManDeductPlanDetailDTO result = this._dataAS.Modify(master, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref message);
                if (result == null)
                {
                    response.success = false;
                    response.message = message;
                    return response;
                }
                response.Data = result;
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
        /// 插入新单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override InsertResponseDTO<SaleManDeductPlanDetailDTO> Insert([FromBody] JObject data)
        {
            InsertResponseDTO<SaleManDeductPlanDetailDTO> response = new InsertResponseDTO<SaleManDeductPlanDetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["master"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "master");
                    return response;
                }
                // Builds the graph exactly as Modify does; the two assemblies must be kept in
                // step, or inserted and edited plans will disagree in shape.
                var master = data["master"].ToObject<SaleManDeductPlanDetailDTO>();
                var details = data["details"] != null ? data["details"].ToObject<List<SaleManDeductPlanDeductSetDTO>>() : new List<SaleManDeductPlanDeductSetDTO>();
                var items = data["items"] != null ? data["items"].ToObject<List<DeductValues>>() : new List<DeductValues>();
                master.details = details;
                for (int i = 0; i < master.details.Count; i++)
                {
                    int row_id = master.details[i].row_id;
                    var detail_item = items.Where(e => e.row_id == row_id).ToList();
                    master.details[i].items.AddRange(detail_item);
                }
                string message = "";
                // As with Modify, a null result means the insert was refused, and message holds
                // the service's reason.
                var result = this._dataAS.Insert(master, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref message);
                if (result == null)
                {
                    response.success = false;
                    response.message = message;
                    return response;
                }
                response.Data = result;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        [HttpPost]
        public  GridResponseDTO<SaleManDeductPlanDeductSetDTO> LoadGridData([FromBody] JObject data)
        {
            // Returns the deduct-set rows of one plan, filtered by range_flag and deduct_type, as
            // grid data.
            string planNo = string.Empty;
            GridResponseDTO<SaleManDeductPlanDeductSetDTO> response = new GridResponseDTO<SaleManDeductPlanDeductSetDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["plan_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "plan_no");
                    return response;
                }
                int? rows = null;
                int? page = null;
                // loadAll is fixed at true, so rows and page always end up null and the service is
                // asked for every matching row without paging.
                bool loadAll = true;

                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                planNo = data["plan_no"].ToObject<string>();
                // Unlike plan_no, these two keys are read without a presence check; if either is
                // absent, ToObject is called on null and control goes to the catch block.
                string range_flag = data["range_flag"].ToObject<string>();
                string deduct_type = data["deduct_type"].ToObject<string>();
                int totalRow = 0;


                var SaleManDeductPlanDeductSetDTOs = Service.LoadGridData(planNo, range_flag, deduct_type ,page,rows,out totalRow);

                // total comes from the service's out parameter and is set even when no rows are
                // returned.
                response.total = totalRow;
                if (SaleManDeductPlanDeductSetDTOs != null && SaleManDeductPlanDeductSetDTOs.Any())
                {
                    response.rows.AddRange(SaleManDeductPlanDeductSetDTOs);
                }
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                // This action reports ex.ToString(), which includes the exception type and stack
                // trace, where the other actions report only ex.Message.
                response.message = ex.ToString();
                return response;
            }
        }
        /// <summary>
        /// 定义查询主表DTO的条件
        /// </summary>
        /// <param name="data">查询条件对象</param>
        /// <returns></returns>
        protected override List<Expression<Func<SaleManDeductPlanMasterDTO, bool>>> CreateQueryDTOWhereExpression(Newtonsoft.Json.Linq.JObject data)
        {
            // Each filter key that is present and non-blank adds one predicate over the master
            // DTO; absent or blank keys add nothing.
            var lstWhereLambda = new List<Expression<Func<SaleManDeductPlanMasterDTO, bool>>>();
            if (data != null && data["plan_no"] != null)
            {
                string plan_no = data["plan_no"].ToObject<string>().Trim();

                if (!string.IsNullOrEmpty(plan_no))
                {
                    // plan_no and plan_name match as trimmed substrings, so a partial number finds
                    // every plan containing it.
                    lstWhereLambda.Add(t => t.plan_no.Contains(plan_no));
                }
            }
            if (data != null && data["plan_name"] != null)
            {
                string plan_name = data["plan_name"].ToObject<string>().Trim();

                if (!string.IsNullOrEmpty(plan_name))
                {
                    lstWhereLambda.Add(t => t.plan_name.Contains(plan_name));
                }
            }
            //制单人
            if (data != null && data["oper_id"] != null)
            {
                // The operator filter is an exact match and, unlike the text filters, is not
                // trimmed.
                var oper_id = data["oper_id"].ToObject<string>();
                if (!string.IsNullOrEmpty(oper_id))
                    lstWhereLambda.Add(t => t.oper_id == oper_id);
            }
            if (data != null && data["approve_flag"] != null)
            {
                var po_status = data["approve_flag"].ToObject<string>().Trim();
                // Matching is case-insensitive through ToUpper. "ALL" and any unrecognised value
                // add no predicate, so both list every status.
                switch (po_status.ToUpper())
                {
                    case "ALL":     //全部
                        break;
                    case "TRUE":    //已审核
                        // Approved and not approved both require an empty stop_id, so stopped
                        // plans show up only under "STOP", whatever their approve_flag.
                        lstWhereLambda.Add(t => t.approve_flag == "1" && (t.stop_id == null || t.stop_id == ""));
                        break;
                    case "FALSE":   //未审核
                        lstWhereLambda.Add(t => (t.approve_flag == "0" && (t.stop_id == null || t.stop_id == "")));
                        break;
                    case "STOP":    //已终止
                        lstWhereLambda.Add(t => ((t.stop_id != null && t.stop_id != "")));
                        break;
                }
            }
            // The date filter applies only when both ends are supplied; one bound alone is
            // ignored.
            if (data != null && data["beginDate"] != null && data["endDate"] != null)
            {
                var beginDate = data["beginDate"].ToObject<System.DateTime>();
                // The start is moved to midnight and the end to 23:59:59 of its day, so whole days
                // are included at both ends. The round trip goes through ToShortDateString and
                // Parse, which both use the current culture.
                beginDate = DateTime.Parse(beginDate.ToShortDateString() + " 00:00:00");
                var endDate = data["endDate"].ToObject<System.DateTime>();
                endDate = DateTime.Parse(endDate.ToShortDateString() + " 23:59:59");
                lstWhereLambda.Add(t => t.oper_date >= beginDate && t.oper_date <= endDate);
            }

            return lstWhereLambda;
        }
        /// <summary>
        /// 定义查询主表Entity的条件
        /// </summary>
        /// <param name="data">查询条件对象</param>
        /// <returns></returns>
        protected override List<Expression<Func<t_deduct_plan_master, bool>>> CreateQueryEntityWhereExpression(Newtonsoft.Json.Linq.JObject data)
        {
            // Starts from the base's entity predicates and adds to them. Here plan_no is matched
            // exactly, while the DTO filter above uses a substring match.
            List<Expression<Func<t_deduct_plan_master, bool>>> lstWhereLambda = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["plan_no"] != null)
            {
                string plusNo = data["plan_no"].ToObject<string>().Trim();

                if (!string.IsNullOrEmpty(plusNo))
                {
                    lstWhereLambda.Add(t => t.plan_no == plusNo);
                }
            }
            return lstWhereLambda;
        }

        /// <summary>
        /// 定义排序条件字段
        /// </summary>
        /// <param name="data">查询条件对象</param>
        /// <param name="asc">排序方向</param>
        /// <returns>排序条件字段</returns>
        protected override Expression<Func<SaleManDeductPlanMasterDTO, object>> CreateOrderByExpression(Newtonsoft.Json.Linq.JObject data, out bool? asc)
        {
            // Whatever the base chooses stays the sort when "sort" is absent or names a column not
            // listed below.
            Expression<Func<SaleManDeductPlanMasterDTO, object>> orderBy = base.CreateOrderByExpression(data, out asc);

            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Any order value other than exactly "desc" gives ascending, and this overrides the
            // direction the base returned; "DESC" in upper case still sorts ascending.
            asc = order != "desc";

            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    // The client sort key "plus_no" is what maps to the plan_no column.
                    case "plus_no":
                        orderBy = e => e.plan_no;
                        break;
                    case "plan_name":
                        orderBy = e => e.plan_name;
                        break;

                    case "deduct_type":
                        orderBy = e => e.deduct_type;
                        break;
                    default:
                        break;
                }
            }

            return orderBy;
        }

        /// <summary>
        /// 构建系统变量
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            // Adds queryDayRange after the base settings. JObject.Add throws if a property with
            // that name already exists, so the base must not define it.
            base.BuildSystemSetting(setting);
            setting.Add(new JProperty("queryDayRange", 30));
        }

        /// <summary>
        /// 商品批量导入
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> GoodsBatchImport( )
        {
            // The result is built as a plain response whose body is JSON text sent with a
            // text/html content type, for every outcome, including upload failure and exceptions.
            HttpResponseMessage result = Request.CreateResponse();
            ImportResponseDTO<POItemDTO> message = new ImportResponseDTO<POItemDTO>();
            try
            {
                //we have file upload here 同时读取系统ini配置的最大文件上传上限，如果不配置AppSetting，取默认值0.5M
                UploadResult uploadResult = await Upload();
                // When the upload fails, the UploadResult itself is serialized and returned, so
                // the client receives its fields instead of an ImportResponseDTO.
                if (!uploadResult.success)
                {
                    string rMsg = JObject.FromObject(uploadResult).ToString();
                    result.Content = new StringContent(rMsg, System.Text.Encoding.UTF8, "text/html");
                    return result;
                }

                //build up file path on upload server to be loaded
                string filePath = uploadResult.fileServerPath;
                string fileExt = uploadResult.fileExtension;

                //返回文件总的记录条数
                int totalRecords = 0;

                // The login context travels to the service as a JToken dictionary; the class and
                // brand imports below pass only the operator id.
                var setting = new Dictionary<string, JToken>();
                setting.Add("IsAreaLogin", JToken.FromObject(IsAreaLogin));
                setting.Add("CurrentAreaNo", JToken.FromObject(CurrentAreaNo));
                setting.Add("CurrentBranchNo", JToken.FromObject(CurrentBranchNo));
                setting.Add("CurrentOperId", JToken.FromObject(CurrentOperId));
                // The service returns the valid parsed items and reports, through totalRecords,
                // how many records the file held in all.
                List<POItemDTO> lstItems = this.Service.GoodsBatchImport(filePath, setting, out totalRecords);

                //处理需要保存到数据的数据
                int records = 0;
                // The invalid count is totalRecords minus the returned count. Example: a file of
                // 10 records with 7 valid gives "成功导入7个记录,3个记录无效,没有导入！".
                if (lstItems != null && lstItems.Count > 0)
                {
                    records = lstItems.Count;
                    message.details.AddRange(lstItems);
                    if (totalRecords - records == 0)
                    {
                        message.message = "成功导入" + records + "个记录,"
                                                + (totalRecords - records) + "个记录无效,没有导入！";
                    }
                    else
                    {
                        message.message = "成功导入" + records + "个记录,"
                                                + (totalRecords - records) + "个记录无效,没有导入！";
                    }

                }
                else
                {
                    // Reached when the service returns null or an empty list, meaning no record in
                    // the file was usable.
                    message.message = "导入文件中都为无效记录，没有数据导入，请确认！";
                }
            }
            catch (Exception ex)
            {
                // Failures are reported only through the serialized DTO's success and message
                // fields; the HTTP response itself is still the default one created at the top.
                message.success = false;
                message.message = ex.Message;
            }
            // Both the success and the failure paths serialize the same message object here.
            var rMessage = JObject.FromObject(message).ToString();
            result.Content = new StringContent(rMessage, System.Text.Encoding.UTF8, "text/html");
            return result;
        }
        /// <summary>
        /// 商品大类批量导入
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> ClsBatchImport()
        {
            HttpResponseMessage result = Request.CreateResponse();
            ImportResponseDTO<ItemClassDTO> message = new ImportResponseDTO<ItemClassDTO>();
            try
            {
                //we have file upload here 同时读取系统ini配置的最大文件上传上限，如果不配置AppSetting，取默认值0.5M
                HttpContext current = System.Web.HttpContext.Current;
                string exportServerDir = current.Server.MapPath("~/ExportFiles");  //要在其是否为Null,否则报错：HttpContext.Current为空

                // Same upload step as GoodsBatchImport; a failed upload returns the serialized
                // UploadResult right away.
                UploadResult uploadResult = await Upload();
                if (!uploadResult.success)
                {
                    string rMsg = JObject.FromObject(uploadResult).ToString();
                    result.Content = new StringContent(rMsg, System.Text.Encoding.UTF8, "text/html");
                    return result;
                }

                //build up file path on upload server to be loaded
                string filePath = uploadResult.fileServerPath;
                string fileExt = uploadResult.fileExtension;

                //返回文件总的记录条数
                int totalRecords = 0;
                // Class import needs only the file path and the operator id; totalRecords again
                // receives the record count of the whole file.
                List<ItemClassDTO> lstItems = this.Service.ClsBatchImport(filePath, this.CurrentOperId, out totalRecords);

                //处理需要保存到数据的数据
                int records = 0;
                // The valid and invalid counts are derived as in GoodsBatchImport: invalid equals
                // totalRecords minus the number of returned classes.
                if (lstItems != null && lstItems.Count > 0)
                {
                    records = lstItems.Count;
                    message.details.AddRange(lstItems);
                    if (totalRecords - records == 0)
                    {
                        message.message = "成功导入" + records + "个记录,"
                                                + (totalRecords - records) + "个记录无效,没有导入！";
                    }
                    else
                    {
                        message.message = "成功导入" + records + "个记录,"
                                                + (totalRecords - records) + "个记录无效,没有导入！";
                    }

                }
                else
                {
                    message.message = "导入文件中都为无效记录，没有数据导入，请确认！";
                }
            }
            catch (Exception ex)
            {
                message.success = false;
                message.message = ex.Message;
            }
            var rMessage = JObject.FromObject(message).ToString();
            result.Content = new StringContent(rMessage, System.Text.Encoding.UTF8, "text/html");
            return result;
        }
        /// <summary>
        /// 商品品牌批量导入
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> BrandBatchImport()
        {
            HttpResponseMessage result = Request.CreateResponse();
            ImportResponseDTO<ItemBrandDTO> message = new ImportResponseDTO<ItemBrandDTO>();
            try
            {
                //we have file upload here 同时读取系统ini配置的最大文件上传上限，如果不配置AppSetting，取默认值0.5M
                HttpContext current = System.Web.HttpContext.Current;
                string exportServerDir = current.Server.MapPath("~/ExportFiles");  //要在其是否为Null,否则报错：HttpContext.Current为空

                UploadResult uploadResult = await Upload();
                if (!uploadResult.success)
                {
                    string rMsg = JObject.FromObject(uploadResult).ToString();
                    result.Content = new StringContent(rMsg, System.Text.Encoding.UTF8, "text/html");
                    return result;
                }

                //build up file path on upload server to be loaded
                string filePath = uploadResult.fileServerPath;
                string fileExt = uploadResult.fileExtension;

                //返回文件总的记录条数
                int totalRecords = 0;
                // Brand import takes the same inputs as class import and returns the valid brands,
                // with the file's total record count in totalRecords.
                List<ItemBrandDTO> lstItems = this.Service.BrandBatchImport(filePath, this.CurrentOperId, out totalRecords);

                //处理需要保存到数据的数据
                int records = 0;
                // Counts are reported the same way as in the other imports: the returned list is
                // the valid part and the rest of totalRecords is invalid.
                if (lstItems != null && lstItems.Count > 0)
                {
                    records = lstItems.Count;
                    message.details.AddRange(lstItems);
                    if (totalRecords - records == 0)
                    {
                        message.message = "成功导入" + records + "个记录,"
                                                + (totalRecords - records) + "个记录无效,没有导入！";
                    }
                    else
                    {
                        message.message = "成功导入" + records + "个记录,"
                                                + (totalRecords - records) + "个记录无效,没有导入！";
                    }

                }
                else
                {
                    message.message = "导入文件中都为无效记录，没有数据导入，请确认！";
                }
            }
            catch (Exception ex)
            {
                message.success = false;
                message.message = ex.Message;
            }
            var rMessage = JObject.FromObject(message).ToString();
            result.Content = new StringContent(rMessage, System.Text.Encoding.UTF8, "text/html");
            return result;
        }

        /// <summary>
        /// ItemSelect加载数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<POItemDTO> LoadSelectItems([FromBody] JObject data)
        {
            // Loads items for an item picker through POAppService, with optional paging and a
            // branch that can be taken from the request body.
            GridResponseDTO<POItemDTO> response = new GridResponseDTO<POItemDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // rows, page, id and type must all be present, even when loadAll will then throw
                // the paging values away.
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "page");
                    return response;
                }
                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "id");
                    return response;
                }
                if (data["type"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "type");
                    return response;
                }
                //分页
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                // loadAll defaults to false; when true, it nulls both paging values so the service
                // returns every match.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                string id = data["id"].ToObject<string>();//单据编号(查询条件中)、厂家编号(下拉选择、按手机号、按会员号)
                string type = data["type"].ToObject<string>();//移动端选项类型
                string branch_no = this.CurrentBranchNo;//机构号

                //检查是否传入指定的机构号
                string branchNoParam = data["branchNoParam"] != null ? data["branchNoParam"].ToObject<string>() : "";
                if (!string.IsNullOrEmpty(branchNoParam))
                {
                    branch_no = data[branchNoParam].ToObject<string>();
                }
                //查询条件
                Dictionary<string, object> queryParam = this.CreateQueryParamDic(data);

                // Dictionary.Add throws if the helper already put a "showAllStatusGoods" key in
                // the dictionary.
                queryParam.Add("showAllStatusGoods", 1);//是否全状态商品   

                POAppService pm = new POAppService();

                int totalRow = 0;
                // The possibly overridden branch_no is the query branch, while CurrentBranchNo is
                // passed separately as the caller's own branch.
                List<POItemDTO> lstItems = pm.LoadSelectItems(type, id, branch_no, queryParam, CurrentOperId, CurrentBranchNo, page, rows, out totalRow);
                // With paging off, the returned count replaces the service's totalRow, so total
                // equals the number of rows sent.
                if (loadAll)
                {
                    totalRow = lstItems.Count;
                }
                // rows and total are filled only when items were found; an empty result keeps the
                // DTO's default total.
                if (lstItems != null && lstItems.Count > 0)
                {
                    response.rows.AddRange(lstItems);
                    response.total = totalRow;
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
        /// 导出营业员提成方案提成范围数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public ExportResponseDTO Export([FromBody] JObject data)
        {
            string exportClientDir = string.Empty;
            string exportServerDir = string.Empty;
            ExportResponseDTO response = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["plan_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "Details");
                    return response;
                }

                string plan_no = data["plan_no"].ToObject<string>();

                // Fetches the plan's range rows as a DataTable, which is written to the
                // spreadsheet below as it stands.
                System.Data.DataTable resultTable = Service.LoadExportRangeData(plan_no);

                // The file name joins the plan number with a timestamp. The yyyy-MM-dd_HHmmss
                // pattern has no colons, so the timestamp itself adds no characters that are
                // invalid in file names.
                string exportFilename = "营业员提成方案("+ plan_no + ")提成范围-" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                // Because plan_no comes from the request, this rejects any name with characters
                // invalid in file names, such as path separators, before a server path is built
                // from it.
                if (exportFilename.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    response.success = false;
                    response.message = "单号包含文件名中不允许的字符!";
                    return response;
                }

                // The physical directory comes from the service and is joined with a backslash,
                // while the client receives a forward-slash path under ExportFiles/.
                exportServerDir = Service.GenerateExportDir();
                var filePath = exportServerDir + "\\" + exportFilename;

                exportClientDir = "ExportFiles/" + exportFilename;
                // The Excel file is written before success is set, so any write failure ends in
                // the catch block with success false and no filePath.
                ExcelHelper.GenerateExcel(resultTable, filePath);
                response.success = true;
                response.filePath = exportClientDir;
                response.message = string.Empty;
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
