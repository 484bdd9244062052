/*
 * Provides a generic Web API base for sheet documents. Each endpoint takes a JObject body, checks
 * the keys it needs, turns them into master and detail DTOs, and passes them with the current
 * operator and branch to the sheet application service held in _sheetAS. The result is wrapped in
 * a response DTO whose success and message fields carry failures and caught exceptions, rather
 * than HTTP errors. Order queries build their filters through CreateWhereExpression and their sort
 * through the abstract CreateOrderByExpression, while virtual hooks such as
 * GetDetailDtoForApprove, handleDetail, GetDetailOfBarodesQty and the BuildSub…SystemSetting
 * methods return neutral defaults that subclasses can replace. Settings endpoints gather formats,
 * operator data and operation rights into a JObject, and LoadQuerySystemSetting caches it per
 * operator and menu. Because _sheetAS is one object per controller, QueryDetails sets its
 * GetDetailIsSpecail flag just before reading details, and that order must be kept.
 */
namespace EVMETOR.ESHOP5.WebApi
{

    #region 引用命名空间

    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Web;
    using System.Web.Http;

    #endregion

    /// <summary>
    /// 单据控制器基类
    /// </summary>
    /// <typeparam name="TMasterDTO">单据主表DTO</typeparam>
    /// <typeparam name="TDetailDTO">单据明细表DTO</typeparam>
    /// <typeparam name="TOrderDTO">订单DTO</typeparam>
    /// <typeparam name="TMaster">单据主表实体</typeparam>
    /// <typeparam name="TDetail">单据明细表实体</typeparam>
    public abstract class BaseSheetController<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> : BaseGridController
        where TMasterDTO : BaseSheetMasterDTO
        where TDetailDTO : BaseSheetDetailDTO
        where TMaster : BaseSheetMaster, new()
        where TDetail : BaseSheetDetail
    {

        /// <summary>
        /// 单据应用服务
        /// </summary>
        public BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> _sheetAS;

        /// <summary>
        /// 子类实现订单查询的排序
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <param name="asc">是否升序</param>
        /// <returns>排序表达式</returns>
        protected abstract Expression<Func<TOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc);

        /// <summary>
        /// 表格列名中文名转换
        /// </summary>
        /// <param name="dt"></param>
        public virtual void ResetTableColName(DataTable dt)
        {
            // Each rename is guarded by Contains, so a table missing some of these columns is
            // skipped for those names, and every other column keeps its name. Renaming changes the
            // column in place, so later lookups must use the new header with its embedded spaces,
            // e.g. dt.Columns["款  号"] instead of "item_no".
            if (dt.Columns.Contains("item_no"))
            {
                dt.Columns["item_no"].ColumnName = "款  号";
            }
            if (dt.Columns.Contains("item_barcode"))
            {
                dt.Columns["item_barcode"].ColumnName = "子  码";
            }
            if (dt.Columns.Contains("real_qty"))
            {
                dt.Columns["real_qty"].ColumnName = "数   量";
            }
            if (dt.Columns.Contains("color_name"))
            {
                dt.Columns["color_name"].ColumnName = "花   色";
            }
            if (dt.Columns.Contains("size_name"))
            {
                dt.Columns["size_name"].ColumnName = "尺   码";
            }
            if (dt.Columns.Contains("sale_price"))
            {
                dt.Columns["sale_price"].ColumnName = "零售价";
            }
            if (dt.Columns.Contains("memo"))
            {
                dt.Columns["memo"].ColumnName = "备   注";
            }
            if (dt.Columns.Contains("flow_id"))
            {
                dt.Columns["flow_id"].ColumnName = "序列号";
            }
            if (dt.Columns.Contains("row_id"))
            {
                dt.Columns["row_id"].ColumnName = "行   号";
            }
            if (dt.Columns.Contains("sheet_no"))
            {
                dt.Columns["sheet_no"].ColumnName = "单   号";
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sheetAS">单据应用服务</param>
        public BaseSheetController(BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> sheetAS)
            : base(sheetAS)
        {
            // The same service instance goes to the base grid controller and is also kept here
            // with its full generic type, so base and derived code act on one object, and state
            // set on it, such as GetDetailIsSpecail, persists between calls on this controller.
            _sheetAS = sheetAS;
        }

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <returns>是否成功</returns>
        [HttpPost]
        public virtual SaveResponseDTO<TMasterDTO> SaveSheet([FromBody]JObject data)
        {
            // The response is created first so that every exit, including the catch, returns this
            // same object; callers always get a normal reply, and failures show up as success
            // false plus a message.
            SaveResponseDTO<TMasterDTO> response = new SaveResponseDTO<TMasterDTO>();
            try
            {
                // Keys are checked in the order data, master, details, and the first missing one
                // is named in the message through Message.ArgNull; later keys are not checked once
                // one fails.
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
                if (data["details"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "details");
                    return response;
                }

                // Master and the full detail list are required, while insertedDetails,
                // deletedDetails and updatedDetails are optional change sets passed on as null
                // when absent, so the service receives null for each one the client leaves out.
                TMasterDTO masterDTO = data["master"].ToObject<TMasterDTO>();
                List<TDetailDTO> detailDTOs = data["details"].ToObject<List<TDetailDTO>>();
                List<TDetailDTO> insertedDetails = data["insertedDetails"] != null ? data["insertedDetails"].ToObject<List<TDetailDTO>>() : null;
                List<TDetailDTO> deletedDetails = data["deletedDetails"] != null ? data["deletedDetails"].ToObject<List<TDetailDTO>>() : null;
                List<TDetailDTO> updatedDetails = data["updatedDetails"] != null ? data["updatedDetails"].ToObject<List<TDetailDTO>>() : null;
                string message = "";
                // message (by ref) and focus are output channels the service writes into; message
                // is returned on both success and failure.
                FocusHelper focus = new FocusHelper();

                // A null return is the service's failure signal; on success the master it returns,
                // not the posted one, is sent back to the client.
                masterDTO = _sheetAS.SaveSheet(masterDTO, detailDTOs, insertedDetails, deletedDetails, updatedDetails, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref message, focus);

                if (masterDTO == null)
                {
                    // Focus is attached only when key is non-null and field is non-empty, e.g. key
                    // set but field "" gives no focus, so the client never receives half of a
                    // focus target.
                    if (focus.key != null && !string.IsNullOrEmpty(focus.field))
                    {
                        response.focus = focus;
                    }
                    response.success = false;
                    response.message = message;
                    return response;
                }

                // On success only master and message are set, and success keeps the response
                // type's initial value; message is copied even here, so any text the service wrote
                // still reaches the client.
                response.master = masterDTO;
                response.message = message;
                return response;
            }
            catch (Exception ex)
            {
                // Any exception from JSON conversion or from the service becomes a failed response
                // carrying only ex.Message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <returns>是否成功</returns>
        [HttpPost]
        public virtual DeleteResponseDTO DeleteSheet([FromBody]JObject data)
        {
            DeleteResponseDTO response = new DeleteResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["sheetNoList"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheetNoList");
                    return response;
                }

                // _message is reused across iterations by ref, so on failure it holds whatever the
                // failing call wrote.
                string _message = "";

                // sheetNoList must convert to a list of strings; an empty list deletes nothing and
                // returns the untouched response.
                List<string> sheetNoList = data["sheetNoList"].ToObject<List<string>>();
                // Sheets are deleted one at a time, and the loop stops at the first one the
                // service refuses; sheets deleted before it stay deleted, e.g. for A, B, C with B
                // failing, A is gone and C is never tried.
                foreach (var sheetNo in sheetNoList)
                {
                    if (!_sheetAS.DeleteSheet(sheetNo, CurrentOperId, CurrentBranchNo, ref _message))
                    {
                        response.success = false;
                        response.message = _message;
                        return response;
                    }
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
        /// 单据审核
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <returns>审核结果</returns>
        [HttpPost]
        public virtual ApproveResponseDTO<TMasterDTO> ApproveSheet([FromBody]JObject data)
        {
            ApproveResponseDTO<TMasterDTO> response = new ApproveResponseDTO<TMasterDTO>();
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
                // details is required unless isMPO converts to the string "1"; ToString gives "1"
                // for both the string "1" and the number 1, while true, "0" or a missing key keep
                // details required.
                if (data["isMPO"] == null || data["isMPO"].ToString() != "1")
                {
                    if (data["details"] == null)
                    {
                        response.success = false;
                        response.message = string.Format(Message.ArgNull, "details");
                        return response;
                    }
                }
                string _message = "";
                FocusHelper focus = new FocusHelper();
                // The master is parsed before the details because the MPO branch needs
                // masterDTO.sheet_no to fetch them.
                TMasterDTO masterDTO = data["master"].ToObject<TMasterDTO>();
                List<TDetailDTO> detailDTOs = new List<TDetailDTO>();
                // In MPO mode details come from GetDetailDtoForApprove by sheet number instead of
                // from the body; if the hook returns null or an empty list, the empty list created
                // above is sent, which is what the base hook always produces.
                if (data["isMPO"] == null || data["isMPO"].ToString() != "1")
                {
                    detailDTOs = data["details"].ToObject<List<TDetailDTO>>();
                }
                else
                {
                    var list = this.GetDetailDtoForApprove(masterDTO.sheet_no);
                    if (list != null && list.Count > 0)
                    {
                        detailDTOs = list;
                    }
                }
                // Same contract as SaveSheet: a null master means the service refused, and
                // _message and focus explain why.
                masterDTO = this._sheetAS.ApproveSheet(masterDTO, detailDTOs, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref _message, focus);

                if (masterDTO == null)
                {
                    if (focus.key != null && !string.IsNullOrEmpty(focus.field))
                    {
                        response.focus = focus;
                    }
                    response.success = false;
                    response.message = _message;
                    return response;
                }

                response.master = masterDTO;
                response.message = _message;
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
        /// Hook for the isMPO approval path. The base returns an empty list, so unless a subclass
        /// supplies rows, ApproveSheet hands the service no details in that mode.
        /// </summary>
        public virtual List<TDetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            return new List<TDetailDTO>();
        }

        /// <summary>
        /// 查询单据主表记录
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <returns>查询结果</returns>
        [HttpPost]
        public virtual QueryMasterResponseDTO<TMasterDTO> QueryMaster([FromBody]JObject data)
        {
            QueryMasterResponseDTO<TMasterDTO> response = new QueryMasterResponseDTO<TMasterDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["sheetNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheetNo");
                    return response;
                }
                // sheetNo goes straight to GetMaster, and whatever comes back is set as master
                // without further checks; success is not changed here.
                string sheetNo = data["sheetNo"].ToObject<string>();

                TMasterDTO masterDTO = _sheetAS.GetMaster(sheetNo);
                response.master = masterDTO;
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
        /// 获取每种条码数量
        /// </summary>
        /// <param name="detDTOs"></param>
        /// <param name="isVoucher"></param>
        /// <returns></returns>
        public virtual List<object> GetDetailOfBarodesQty(List<TDetailDTO> detDTOs, string isVoucher = "0")
        {
            // The base returns an empty list, and QueryDetails attaches otherInfo only for a
            // non-empty list, so without an override the MP summary branch adds nothing to the
            // response.
            return new List<object>();
        }

        /// <summary>
        /// 查询单据明细表记录
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <returns>查询结果</returns>
        [HttpPost]
        public virtual GridResponseDTO<TDetailDTO> QueryDetails([FromBody]JObject data)
        {
            GridResponseDTO<TDetailDTO> response = new GridResponseDTO<TDetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["sheetNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheetNo");
                    return response;
                }
                // rows and page must be present even when loadAll is sent, because these checks
                // run before loadAll is read.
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

                string sheetNo = data["sheetNo"].ToObject<string>();
                // Both are read as nullable ints, so a JSON null for rows or page reaches
                // GetDetails as null.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                //如果是MPI查询出的数据很少时，就直接输出不分页的数据
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // loadAll clears paging, so GetDetails is asked for every row, and total is later
                // replaced by the number of rows actually returned.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                var sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                //1=凭证  0=单据
                string isVoucher = data["isVoucher"] != null ? data["isVoucher"].ToObject<string>() : "0";
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;
                // asc starts true and becomes false only when sort is non-empty and order is
                // exactly "desc"; e.g. sort "item_no" with order "DESC" stays ascending, and order
                // "desc" with no sort has no effect.
                bool asc = true;
                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        asc = false;
                    }
                }

                // Only the exact value "SS" sets the service flag to "ss"; any other value, or a
                // missing key, resets it to "", so a flag left by an earlier call on the same
                // service is cleared before GetDetails reads it.
                string detailSpecial = data["detailSpecial"] == null ? "" : data["detailSpecial"].ToObject<string>();
                if (detailSpecial != null && detailSpecial == "SS")
                {
                    this._sheetAS.GetDetailIsSpecail = "ss";
                }
                else
                {
                    this._sheetAS.GetDetailIsSpecail = "";
                }

                int total = 0;

                // total comes back through out and is overwritten further down when loadAll is
                // set.
                List<TDetailDTO> detDTOs = _sheetAS.GetDetails(sheetNo, page, rows, sort, asc, out total);

                // Voucher mode ("1") runs the rows through handleDetail before counting and footer
                // building, so the loadAll total and the footer both reflect the handled list.
                if (isVoucher == "1")
                {
                    detDTOs = this.handleDetail(detDTOs);
                }

                if (loadAll)
                {
                    // Under loadAll the total is the count after handleDetail, e.g. 12 rows
                    // returned gives total 12.
                    total = detDTOs.Count;
                }

                // Rows, and the MP summary package computed by GetDetailOfBarodesQty with the same
                // isVoucher flag, are added only when at least one detail came back; the systype
                // value is trimmed before comparing with "MP".
                if (detDTOs.Count > 0)
                {
                    response.rows.AddRange(detDTOs);

                    //进货单汇总查询增加额外查询汇总数量，生成一个包裹信息
                    if (data["systype"] != null && (data["systype"]).ToString().Trim() == "MP" && data["systype"].ToString().Trim() == "MP")
                    {
                        List<object> list = this.GetDetailOfBarodesQty(detDTOs, isVoucher);

                        if (list != null && list.Count > 0)
                        {
                            response.otherInfo = list;
                        }
                    }
                }
                response.total = total;

                // The footer is computed even when no rows came back, from the same list that was
                // placed in rows.
                List<TDetailDTO> footDTO = _sheetAS.GetFooterDTO(detDTOs);
                response.footer.AddRange(footDTO);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        public virtual List<TDetailDTO> handleDetail(List<TDetailDTO> detDTOs)
        {
            // Identity in the base class: the list is returned unchanged, so voucher mode alters
            // nothing unless a subclass overrides this.
            return detDTOs;
        }

        public virtual List<TDetailDTO> ReSortDetail(List<TDetailDTO> listDetail, GridPattern pattern, string sort, bool asc)
        {
            List<TDetailDTO> listDetailResult = new List<TDetailDTO>();
            // Null or empty input yields a new empty list, never null.
            if (listDetail == null || listDetail.Count == 0) return listDetailResult;
            // From here on, every path that does not sort returns the input list itself, so
            // callers may get back the same instance they passed in.
            listDetailResult = listDetail;
            // Sorting applies only to GridPattern.Pattern1 with a non-empty sort name; other
            // patterns keep the incoming order.
            if (pattern != GridPattern.Pattern1)
            {
                return listDetailResult;
            }
            if (string.IsNullOrEmpty(sort))
            {
                return listDetailResult;
            }
            // sort must be a public property name, matched case-sensitively on the runtime type of
            // the first element, e.g. "real_qty"; an unknown name returns the list unsorted.
            System.Reflection.PropertyInfo prop = listDetail[0].GetType().GetProperty(sort);
            if (prop == null) return listDetailResult;
            // Keys are read by reflection for each element and compared as object, so values of
            // the chosen property must be comparable with each other. The sorted result is a new
            // list, and OrderBy keeps equal keys in their input order.
            if (asc)
                listDetailResult = listDetail.OrderBy(t => prop.GetValue(t, null)).ToList<TDetailDTO>();
            else
                listDetailResult = listDetail.OrderByDescending(t => prop.GetValue(t, null)).ToList<TDetailDTO>();
            return listDetailResult;
        }

        /// <summary>
        /// 查询订单表记录
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <returns>查询结果</returns>
        [HttpPost]
        public virtual GridResponseDTO<TOrderDTO> QueryOrders([FromBody]JObject data)
        {
            GridResponseDTO<TOrderDTO> response = new GridResponseDTO<TOrderDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // rows and page are required even when loadAll is sent, as in QueryDetails.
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

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                //如果是MPI查询出的数据很少时，就直接输出不分页的数据
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                int total;
                // Filters come from the virtual CreateWhereExpression, and the sort from the
                // abstract CreateOrderByExpression, which also sets asc through out; both read the
                // same request body.
                List<System.Linq.Expressions.Expression<Func<TMaster, bool>>> whereList = CreateWhereExpression(data);
                bool asc;
                Expression<Func<TOrderDTO, object>> orderByExpression = CreateOrderByExpression(data, out asc);
                // GetOrders receives the filter list, paging, sort expression and direction, and
                // reports total through out.
                List<TOrderDTO> orderDTOs = _sheetAS.GetOrders(whereList, page, rows, orderByExpression, asc,out total);
                // With loadAll, total is taken from the returned list, e.g. 5 orders gives total
                // 5.
                if (loadAll)
                {
                    total = orderDTOs.Count;
                }

                if (orderDTOs != null && orderDTOs.Count > 0)
                {
                    response.rows.AddRange(orderDTOs);
                }
                response.total = total;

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
        /// 子类实现不同的查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual List<System.Linq.Expressions.Expression<Func<TMaster, bool>>> CreateWhereExpression(JObject data)
        {

            // Each present, non-empty key adds one predicate to the list handed to the service; a
            // body with none of these keys yields an empty list.
            var whereList = new List<System.Linq.Expressions.Expression<Func<TMaster, bool>>>();

            if (data["beginDate"] != null)
            {
                // Dates are read as nullable, so a JSON null skips the filter; beginDate is
                // compared inclusively against oper_date.
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate != null)
                {
                    whereList.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate != null)
                {
                    // endDate is pushed forward by 23:59:59 so the whole day is included; a
                    // midnight value becomes the last second of that day, while a value carrying a
                    // time, e.g. 10:00, moves to 09:59:59 on the next day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    whereList.Add(m => m.oper_date <= eDate);
                }
            }

            if (data["memo"] != null)
            {
                string memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    // The database setting ydgj_MQueryOrders_GetAll, defaulting to "0", enables
                    // the exception to the memo filter checked below.
                    bool MQueryOrders_GetAll = string.Equals("1", ConfigManager.GetDBConfig<string>("ydgj_MQueryOrders_GetAll", "0"));
                    string[] strList = new string[]{ "MPO", "MPI", "MRO", "MSS", "MSO", "MRI",
                                            "MDY", "MDI", "MDO", "MOO", "MCR", "MPX","MAO"};
                    string[] queryOrder= new string[]{ "MQueryOrders" };
                    // The memo filter is skipped only when that setting is "1", an action
                    // descriptor exists, and either the controller name is in strList or the
                    // action is MQueryOrders; e.g. setting "1" with controller MPI skips it, while
                    // setting "0" always adds it.
                    if (!MQueryOrders_GetAll || this.ActionContext.ActionDescriptor == null || (MQueryOrders_GetAll && this.ActionContext.ActionDescriptor != null && !strList.Contains(this.ActionContext.ActionDescriptor.ControllerDescriptor.ControllerName) && !queryOrder.Contains(this.ActionContext.ActionDescriptor.ActionName)))
                    {
                        // memo and sheetNo use Contains, a substring match, while operId below
                        // must match exactly.
                        whereList.Add(m => m.memo.Contains(memo));
                    }
                }
            }

            if (data["sheetNo"] != null)
            {
                string sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    whereList.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                string operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    // operId is compared with equality, so a partial operator id matches nothing.
                    whereList.Add(m => m.oper_id == operId);
                }
            }
            return whereList;
        }

        /// <summary>
        /// Builds the same date, memo, sheetNo and operId filters as CreateWhereExpression, but
        /// typed on t_im_sheet_master instead of TMaster, and memo is always applied with no
        /// configuration exception.
        /// </summary>
        protected virtual List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpressionMD(JObject data)
        {

            var whereList = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>>();

            if (data["beginDate"] != null)
            {
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate != null)
                {
                    whereList.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate != null)
                {
                    // Same end-of-day extension as in CreateWhereExpression, so the whole endDate
                    // day is included.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    whereList.Add(m => m.oper_date <= eDate);
                }
            }

            if (data["memo"] != null)
            {
                string memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    whereList.Add(m => m.memo.Contains(memo));
                }
            }

            if (data["sheetNo"] != null)
            {
                string sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    whereList.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                string operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    whereList.Add(m => m.oper_id == operId);
                }
            }
            return whereList;
        }

        /// <summary>
        /// 批量打印时查询单据
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <returns>查询结果</returns>
        public virtual BatchPrintResponseDTO<TMasterDTO, TDetailDTO> BatchQuerySheet([FromBody]JObject data)
        {
            BatchPrintResponseDTO<TMasterDTO, TDetailDTO> response = new BatchPrintResponseDTO<TMasterDTO, TDetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["sheetNos"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheetNos");
                    return response;
                }

                // sheetNos is a single string joined by '|', not an array; an empty string is
                // refused with its own message instead of ArgNull.
                string sheetNos = data["sheetNos"] != null ? data["sheetNos"].ToObject<string>() : string.Empty;

                if (string.IsNullOrEmpty(sheetNos))
                {
                    response.success = false;
                    response.message = "没有获取到需要打印的单据！";
                    return response;
                }

                // Split keeps empty pieces, e.g. "A||B" gives A, "" and B, and the list goes
                // unchanged to both GetMasters and GetDetails.
                List<string> sheetNoList = sheetNos.Split('|').ToList<string>();

                List<TMasterDTO> masterDTOs = _sheetAS.GetMasters(sheetNoList);
                List<TDetailDTO> detailDTOs = _sheetAS.GetDetails(sheetNoList);

                List<TDetailDTO> footDTOAll = new List<TDetailDTO>();
                // Details are grouped by sheet_no so that GetFooterDTO works on one sheet's rows
                // at a time and each printed sheet gets its own totals.
                var groupDetails = detailDTOs.GroupBy(e => e.sheet_no).ToList();
                foreach (var group in groupDetails)
                {
                    List<TDetailDTO> detDTOs = group.ToList();

                    List<TDetailDTO> detDTOTemps = _sheetAS.GetFooterDTO(detDTOs);
                    if (detDTOTemps.Any())
                    {
                        // Footer rows are tagged with the group's sheet_no so the client can match
                        // each footer to its master; e.g. groups A and B produce footers tagged A
                        // and B.
                        detDTOTemps.ForEach(e =>
                        {
                            var d = detDTOs.First();
                            e.sheet_no = d.sheet_no;
                        });
                        footDTOAll.AddRange(detDTOTemps);
                    }
                }
                // Masters, details and footers are added only when non-empty; footers follow
                // GroupBy, which keeps the order in which each sheet_no first appears.
                if (masterDTOs.Any())
                {
                    response.masters.AddRange(masterDTOs);
                }
                if (detailDTOs.Any())
                {
                    response.details.AddRange(detailDTOs);
                }
                if (footDTOAll.Any())
                {
                    response.footers.AddRange(footDTOAll);
                }

            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// 加载系统设置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual JObject LoadQuerySystemSetting([FromBody]JObject data)
        {
            JObject response = new JObject();

            if (data == null)
            {
                response.Add(new JProperty("success", false));
                response.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return response;
            }

            if (data["menuId"] == null)
            {
                response.Add(new JProperty("success", false));
                response.Add(new JProperty("message", string.Format(Message.ArgNull, "menuId")));
                return response;
            }

            // The cache key combines operator and menu, e.g. operator 001 and menu 12 give
            // QuerySystemSetting_001_12, so each pair has its own entry.
            string cacheIndex = "QuerySystemSetting_" + CurrentOperId;
            if (data != null && data["menuId"] != null)
            {
                cacheIndex += "_" + (data["menuId"]).ToString();
            }
            //加载缓存
            object cache = System.Web.HttpRuntime.Cache.Get(cacheIndex);

            // On a miss the full settings object, including operation rights, is built and stored;
            // on a hit the stored JObject is returned as is, so changed settings or rights appear
            // only after the entry expires.
            if (cache == null)
            {
                response.Add(new JProperty("qtyFormat", _sheetAS.QtyFormat));
                response.Add(new JProperty("priceFormat", _sheetAS.PriceFormat));
                response.Add(new JProperty("amountFormat", _sheetAS.AmountFormat));
                response.Add(new JProperty("rateFormat", _sheetAS.RateFormat));
                response.Add(new JProperty("dateFormat", _sheetAS.DateFormat));
                response.Add(new JProperty("fontSize", this._sheetAS.PrintDetailFontSize));
                response.Add(new JProperty("queryDayRange", this._sheetAS.QueryDayRange));
                response.Add(new JProperty("customerName", _sheetAS.CustomerName));
                response.Add(new JProperty("customerAddress", _sheetAS.CustomerAddress));
                response.Add(new JProperty("currentOperId", CurrentOperId));
                response.Add(new JProperty("currentOperName", CurrentOperName));
                response.Add(new JProperty("itemBatch", this._sheetAS.ItemBatch));
                response.Add(new JProperty("isDemo", IsDemo));
                response.Add(new JProperty("isNoneDog", IsNoneDog));
                response.Add(new JProperty("printDemoUse", _sheetAS.PrintDemoUse));
                response.Add(new JProperty("currentBranchAddress", CurrentBranchAddress));
                response.Add(new JProperty("currentBranchTel", CurrentBranchTel));
                response.Add(new JProperty("currentBranchMan", CurrentBranchMan));
                response.Add(new JProperty("LockKey", PublicComponent.GlobalContext.Gvar.LockKey));
                response.Add(new JProperty("isSupVisible", CurrentBranchSupVisible));
                response.Add(new JProperty("isReportShowImg", _sheetAS.IsReportShowImg));
                response.Add(new JProperty("stockQueryBigClassGroup", _sheetAS.StockQueryBigClassGroup));
                string controllerActionId = data["menuId"].ToObject<string>();
                // Rights are looked up by menu, operator and branch trade type; when none are
                // found the grant keys are simply absent rather than false.
                OperationRights operationRight = _sheetAS.GetOperationRight(controllerActionId, CurrentOperId, CurrentBranchTradeType);
                if (operationRight != null)
                {
                    response.Add(new JProperty("open", operationRight.openGrant));
                    response.Add(new JProperty("edit", operationRight.editGrant));
                    response.Add(new JProperty("delete", operationRight.deleteGrant));
                    response.Add(new JProperty("approve", operationRight.approveGrant));
                    response.Add(new JProperty("setting", operationRight.settingGrant));
                    response.Add(new JProperty("print", operationRight.printGrant));
                    response.Add(new JProperty("export", operationRight.exportGrant));
                    response.Add(new JProperty("changePrice", operationRight.changePriceGrant));
                }

                // The subclass hook runs before caching, so what it adds is cached too.
                // JObject.Add throws when a property name already exists, so the hook must add new
                // keys or overwrite through the indexer.
                this.BuildSubQuerySystemSetting(response);

                // Sliding expiration of 15 minutes with no absolute expiry, so each hit within 15
                // minutes keeps the entry alive; Cache.Add leaves an existing entry in place if
                // another request stored the same key first.
                System.Web.HttpRuntime.Cache.Add(cacheIndex, response, null,
                     System.Web.Caching.Cache.NoAbsoluteExpiration,
                     new TimeSpan(0, 15, 0),
                     System.Web.Caching.CacheItemPriority.Normal, null);

                return response;
            }
            else
            {
                return cache as JObject;
            }
        }

        /// <summary>
        /// 加载报表设置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual JObject LoadReportSetting([FromBody]JObject data)
        {
            JObject response = new JObject();

            if (data == null)
            {
                response.Add(new JProperty("success", false));
                response.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return response;
            }

            if (data["menuId"] == null)
            {
                response.Add(new JProperty("success", false));
                response.Add(new JProperty("message", string.Format(Message.ArgNull, "menuId")));
                return response;
            }

            // Only currentOperName and reportTitle are returned; a null or empty stored title
            // becomes "" so the reportTitle key is always present.
            string controllerActionId = data["menuId"].ToObject<string>();
            response.Add(new JProperty("currentOperName", CurrentOperName));
            string reportTitle = _sheetAS.LoadOldSettingReportName(controllerActionId, CurrentOperId);
            response.Add(new JProperty("reportTitle", !string.IsNullOrEmpty(reportTitle) ? reportTitle : ""));
            return response;
        }

        /// <summary>
        /// 订单查询的自定义设置，默认为空，这样子类可以覆盖这个方法实现不同的功能
        /// </summary>
        /// <param name="setting"></param>
        protected virtual void BuildSubQuerySystemSetting(JObject setting)
        {
        }

        /// <summary>
        /// Builds the order-entry settings afresh on every call, with no cache, so currentDateTime
        /// is the server time of this request and the grants come from a fresh lookup; unlike the
        /// query settings, this object also includes printSetGrant, branch, stock and grid pattern
        /// data.
        /// </summary>
        [HttpPost]
        public virtual JObject LoadOrderSystemSetting([FromBody]JObject data)
        {
            JObject response = new JObject();

            if (data == null)
            {
                response.Add(new JProperty("success", false));
                response.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return response;
            }


            if (data["menuId"] == null)
            {
                response.Add(new JProperty("success", false));
                response.Add(new JProperty("message", string.Format(Message.ArgNull, "menuId")));
                return response;
            }

            // A new SysSettingService is created per call for the batch, product-code and image
            // switches, while the exact-match, page-size and enter-key values come from
            // _sheetAS.sysSetSrv.
            ISysSettingService sysSettingService = new SysSettingService();

            response.Add(new JProperty("qtyFormat", _sheetAS.QtyFormat));
            response.Add(new JProperty("priceFormat", _sheetAS.PriceFormat));
            response.Add(new JProperty("amountFormat", _sheetAS.AmountFormat));
            response.Add(new JProperty("dateFormat", _sheetAS.DateFormat));
            response.Add(new JProperty("rateFormat", _sheetAS.RateFormat));
            response.Add(new JProperty("printDetailFontSize", this._sheetAS.PrintDetailFontSize));
            response.Add(new JProperty("currentOperId", CurrentOperId));
            response.Add(new JProperty("currentOperName", CurrentOperName));
            response.Add(new JProperty("currentTradeType", CurrentBranchTradeType));
            response.Add(new JProperty("currentBranchNo", this.CurrentBranchNo));
            response.Add(new JProperty("currentBranchName", this.CurrentBranchName));
            response.Add(new JProperty("currentBranchAddress", CurrentBranchAddress));
            response.Add(new JProperty("currentBranchTel", CurrentBranchTel));
            response.Add(new JProperty("currentBranchMan", CurrentBranchMan));
            response.Add(new JProperty("currentStockNo", CurrentStockNo));
            response.Add(new JProperty("currentStockName", CurrentStockName));
            response.Add(new JProperty("currentDateTime", DateTime.Now));
            response.Add(new JProperty("customerName", _sheetAS.CustomerName));
            response.Add(new JProperty("customerAddress", _sheetAS.CustomerAddress));
            response.Add(new JProperty("isDemo", IsDemo));
            response.Add(new JProperty("isNoneDog", IsNoneDog));
            response.Add(new JProperty("isArea", IsAreaLogin));
            response.Add(new JProperty("itemBatch", this._sheetAS.ItemBatch));
            response.Add(new JProperty("printDemoUse", _sheetAS.PrintDemoUse));
            response.Add(new JProperty("tradeVersions", _sheetAS.TradeVersions));
            response.Add(new JProperty("LockKey", PublicComponent.GlobalContext.Gvar.LockKey));

            string controllerActionId = data["menuId"].ToObject<string>();
            OperationRights operationRight = _sheetAS.GetOperationRight(controllerActionId, CurrentOperId, CurrentBranchTradeType);
            if (operationRight != null)
            {
                response.Add(new JProperty("open", operationRight.openGrant));
                response.Add(new JProperty("edit", operationRight.editGrant));
                response.Add(new JProperty("delete", operationRight.deleteGrant));
                response.Add(new JProperty("approve", operationRight.approveGrant));
                response.Add(new JProperty("setting", operationRight.settingGrant));
                response.Add(new JProperty("print", operationRight.printGrant));
                response.Add(new JProperty("export", operationRight.exportGrant));
                response.Add(new JProperty("changePrice", operationRight.changePriceGrant));
                response.Add(new JProperty("printSetGrant", operationRight.printSetGrant));
            }

            // openQuicklyProduceBatch is true only when both item_batch and quick_produce_batch
            // are on; with batches off it is false whatever the second switch says.
            bool openBatch = sysSettingService.ShowSysVarId("item_batch");
            if(openBatch)
            {
                var openQuicklyProduceBatch = sysSettingService.ShowSysVarId("quick_produce_batch");
                response.Add(new JProperty("openQuicklyProduceBatch", openQuicklyProduceBatch));
            }
            else
            {
                response.Add(new JProperty("openQuicklyProduceBatch", false));
            }

            response.Add(new JProperty("isProCodeOpen", sysSettingService.IsProCodeOpen()));

            // These switches count as on only when the stored value is exactly "1"; a missing
            // value falls back to "0", which means off.
            bool isItemExactMatch = _sheetAS.sysSetSrv.GetSystemValByVarId("isItemExactMatch", "0").Equals("1");
            response.Add(new JProperty("isItemExactMatch", isItemExactMatch));

            int popPageSizeSet = _sheetAS.sysSetSrv.PopPageSizeSet();
            response.Add(new JProperty("popPageSizeSet", popPageSizeSet));

            bool qtyEnterAsDown = _sheetAS.sysSetSrv.GetSystemValByVarId("qtyEnterAsDown", "0").Equals("1");
            response.Add(new JProperty("qtyEnterAsDown", qtyEnterAsDown));
            var isOrderShowImg = sysSettingService.ShowSysVarId("bi_order_show_img");
            response.Add(new JProperty("isOrderShowImg", isOrderShowImg));

            // gridPattern defaults to the name of Pattern1; only a gridFlag found in the list
            // below is looked up for this operator, and an unknown or missing flag keeps Pattern1.
            string gridPattern = GridPattern.Pattern1.ToString();
            if (data["gridFlag"] != null)
            {
                string gridFlag = data["gridFlag"].ToObject<string>();
                string[] gridFlags = new string[] { "POGrid", "PIGrid", "ROGrid", "SSGrid", "SOGrid", "RIGrid", "OOGrid", "CRGrid", "IOGrid", "DYGrid", "APGrid", "DOGrid", "DIGrid", "MDGrid", "RTGrid" };
                if (gridFlags.Contains(gridFlag))
                {
                    string disHeader = string.Empty;
                    GridCommonAppService service = new GridCommonAppService();
                    gridPattern = service.GetSheetPattern(gridFlag, this.CurrentOperId, ref disHeader);
                }
            }
            response.Add(new JProperty("gridPattern", gridPattern));

            // The subclass hook runs last, after all base keys exist, so it must add new names or
            // use the indexer, since JObject.Add throws on a name already present.
            this.BuildSubOrderSystemSetting(response);

            return response;
        }

        /// <summary>
        /// 订单查询的自定义设置，默认为空，这样子类可以覆盖这个方法实现不同的功能
        /// </summary>
        /// <param name="setting"></param>
        protected virtual void BuildSubOrderSystemSetting(JObject setting)
        {
        }


        /// <summary>
        /// 单据打印次数加1
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual IncPrintNumResponseDTO<TMasterDTO> IncPrintNum([FromBody]JObject data)
        {
            IncPrintNumResponseDTO<TMasterDTO> response = new IncPrintNumResponseDTO<TMasterDTO>();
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

                // A null print_num becomes 1, and any other value passes unchanged, e.g. 3 stays
                // 3, so the service receives the count as posted.
                TMasterDTO masterDTO = data["master"].ToObject<TMasterDTO>();
                masterDTO.print_num = masterDTO.print_num == null ? 1 : masterDTO.print_num;
                string message = "";
                // A null return from the service means failure, and the message it wrote is
                // returned.
                masterDTO = _sheetAS.IncPrintNum(masterDTO, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref message);

                if (masterDTO == null)
                {
                    response.success = false;
                    response.message = message;
                    return response;
                }

                response.master = masterDTO;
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
        /// 单据批量打印更新打印次数加1
        /// </summary>
        /// <param name="data">传递参数</param>
        /// <returns>是否成功</returns>
        public virtual BatchIncPrintNumResponseDTO<TMasterDTO> BatchPrintIncPrintNum([FromBody]JObject data)
        {
            BatchIncPrintNumResponseDTO<TMasterDTO> response = new BatchIncPrintNumResponseDTO<TMasterDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["masters"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "masters");
                    return response;
                }

                // Each master's count is raised here before the service call, e.g. print_num 2 is
                // sent as 3.
                List<TMasterDTO> masterDTOs = data["masters"].ToObject<List<TMasterDTO>>();
                // A null print count starts at 1 here, as in IncPrintNum, so a sheet that has
                // never been printed is counted on its first batch print.
                masterDTOs.ForEach(e => e.print_num = e.print_num == null ? 1 : e.print_num + 1);
                string message = "";
                // The whole list goes to the service in one call; a null return fails the entire
                // batch with the service message, and no masters are returned.
                masterDTOs = _sheetAS.BatchPrintIncPrintNum(masterDTOs, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref message);

                if (masterDTOs == null)
                {
                    response.success = false;
                    response.message = message;
                    return response;
                }

                response.masters = masterDTOs;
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
        /// 判断是否能使用 汇总打印模式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual JObject isSumPrint([FromBody]JObject data)
        {
            JObject response = new JObject();

            // A missing body or controller name defaults to allowing summary printing.
            if (data == null)
            {
                response.Add(new JProperty("isSumPrint", true));
                return response;
            }
            if (data["controller"] == null)
            {
                response.Add(new JProperty("isSumPrint", true));
            }
            else
            {
                // PriceRight is read as a string of '1' flags; a blank value becomes "111111",
                // which grants all three flags below, and any position beyond the string's length
                // also counts as granted.
                string cost = PublicComponent.GlobalContext.Gvar.PriceRight;

                if (string.IsNullOrWhiteSpace(cost)) { cost = "111111"; }
                // The first character governs the PI/PO group, the fourth SO/SS/RI, and the sixth
                // the DI/DO group; e.g. "100000" allows PI but denies SO and DI.
                bool hasPadPrice = cost.Length >= 1 ? cost.Substring(0, 1) == "1" : true;
                bool hasPosPrice = cost.Length >= 4 ? cost.Substring(3, 1) == "1" : true;
                bool hasPosCost = cost.Length >= 6 ? cost.Substring(5, 1) == "1" : true;   //成本价

                string controller = data["controller"].ToObject<string>();

                // Matching is a substring search that needs an index above zero, so a bare code
                // such as "SO" is found at index 10 of the full list; a name not in the list, or
                // found only at index 0 such as "" or "/PI", falls to the else branch and allows
                // summary printing.
                if ("/PI/PO/RO/SO/SS/RI/DI/DO/DY/MD/AP/IO/OO/JO/DC/RT".IndexOf(controller) > 0)
                {
                    // Each group checks its own flag; e.g. controller "SO" is not in the first
                    // group, is found at index 1 of "/SO/SS/RI", and then depends on the fourth
                    // flag.
                    if ("/PI/PO/RO/IO/OO/JO/DC/RT".IndexOf(controller) > 0 && hasPadPrice != false)
                    {
                        response.Add(new JProperty("isSumPrint", true));
                    }
                    else if ("/SO/SS/RI".IndexOf(controller) > 0 && hasPosPrice != false)
                    {
                        response.Add(new JProperty("isSumPrint", true));
                    }
                    else if ("/DI/DO/DY/MD/AP".IndexOf(controller) > 0 && hasPosCost != false)
                    {
                        response.Add(new JProperty("isSumPrint", true));
                    }
                    else
                    {
                        response.Add(new JProperty("isSumPrint", false));
                    }
                }
                else
                {
                    response.Add(new JProperty("isSumPrint", true));
                }
            }

            return response;
        }

        /// <summary>
        /// 获取是否超市版本通用过滤
        /// </summary>
        /// <returns></returns>
        protected virtual IList<string> SupermarketWhereExpression()
        {
            // Returns BaseAS.SupermarketWhereExpression's list unchanged; since the method is
            // virtual, a subclass can return a different list.
            return BaseAS.SupermarketWhereExpression();
        }
    }
}
