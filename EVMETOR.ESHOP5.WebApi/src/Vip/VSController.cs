/*
 * Exposes HTTP endpoints over the t_rm_vip_speprice_master sheets and their detail lines:
 * querying, paging, sorting and filtering sheets, batch delete, stop and approve, loading display
 * settings and operator rights, and reading or saving sale-flow lists. Most POST actions follow
 * one pattern: check the JSON body and its required keys, read paging and filter values out of it,
 * call the `_service` field, and return a response DTO that carries the rows and total or a
 * `success` flag with a message. Each of these actions catches any exception and puts its message
 * in the response instead of letting it reach the client. For QueryOrders, the sort expression
 * from CreateOrderByExpression and the predicate list from CreateWhereExpression must both be
 * built before GetOrders is called. Operator, branch and lock values come from the statically
 * imported GlobalContext members and the base controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// API controller for the special-price sheets; the base class is typed on the master DTO and
    /// the master entity, while the actions here work through their own service field.
    /// </summary>
    public class VSController : BaseDataController<VSMasterDTO, t_rm_vip_speprice_master>
    {
        /// <summary>
        /// 单据服务
        /// </summary>
        private VSAppService _service = new VSAppService();

        /// <summary>
        /// 系统参数服务
        /// </summary>
        private ISysSettingService _sysSettingSrv = new SysSettingService();

        /// <summary>
        /// Passes its own new VSAppService to the base controller, so the base class and `_service`
        /// do not share an instance.
        /// </summary>
        public VSController()
            : base(new VSAppService())
        { }

        /// <summary>
        /// 创建排序
        /// </summary>
        /// <param name="data">查询参数</param>
        /// <param name="asc">是否升序</param>
        /// <returns>
        /// 返回排序表达式.
        /// </returns>
        protected Expression<Func<VSOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Stays null when `sort` is missing or names a column not listed below, and the null
            // is passed on to GetOrders unchanged.
            Expression<Func<VSOrderDTO, object>> expr = null;
            var orderByColName = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase string "asc" sets ascending; "ASC", "desc", an empty string
            // or a missing key all give false.
            asc = order == "asc";

            if (!string.IsNullOrEmpty(orderByColName))
            {
                switch (orderByColName)
                {
                    // Each case maps a grid column name sent by the client to a property of
                    // VSOrderDTO; only "sheet_no" and "begin_date" return the property itself, the
                    // rest return a one-member anonymous object.
                    case "sheet_no":
                        expr = e => e.SheetNo;
                        break;
                    case "sheet_memo":
                        expr = e => new { sheet_memo = e.SheetMemo };
                        break;
                    case "begin_date":
                        expr = e => e.BeginDate;
                        break;
                    case "oper_date":
                        expr = e => new { oper_date = e.OperDate };
                        break;
                    case "end_date":
                        expr = e => new { end_date = e.EndDate };
                        break;
                    case "approval_status":
                        expr = e => new { approval_status = e.IsApproved };
                        break;
                    case "stop_status":
                        expr = e => new { stop_status = e.IsStopped };
                        break;
                    case "vip_type":
                        expr = e => new { vip_type = e.VipType };
                        break;
                    case "oper_man":
                        expr = e => new { oper_man = e.OperMan };
                        break;
                    case "confirm_date":
                        expr = e => new { confirm_date = e.ConfirmDate };
                        break;
                    case "confirm_man":
                        expr = e => new { confirm_man = e.ConfirmMan };
                        break;
                    case "stop_date":
                        expr = e => new { stop_date = e.StopDate };
                        break;
                    case "stop_man":
                        expr = e => new { stop_man = e.StopMan };
                        break;
                }
            }

            return expr;
        }

        //master_single_query
        /// <summary>
        /// 数据查询单个实体
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>QueryOneResponseDTO&lt;TDto&gt;.</returns>
        [HttpPost]
        public override QueryOneResponseDTO<VSMasterDTO> QueryEntity([FromBody]JObject data)
        {
            // A new DTO per request; the error branches below set `success` to false and a
            // message, and the normal path leaves those fields untouched.
            var dto = new QueryOneResponseDTO<VSMasterDTO>();

            try
            {
                //非空验证
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                //非空验证
                if (data["sheetNo"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "sheetNo");
                    return dto;
                }

                //获取单号
                var sheetNo = data["sheetNo"].ToString();

                //获取当前记录
                var entity = _service.QueryEntity(sheetNo);
                // If the service finds no sheet for the number, whatever it returns is passed
                // through as `data`, and `success` is not changed here.
                dto.data = entity;

                return dto;
            }
            catch (Exception ex)
            {
                // Any exception, including a failing conversion or service call, becomes a failed
                // response carrying only the exception message.
                dto.success = false;
                dto.message = ex.Message;

                return dto;
            }
        }

        //master_multiple_query
        /// <summary>
        /// 数据查询返回单据主表列表
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>GridResponseDTO&lt;TDto&gt;.</returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            var dto = new GridResponseDTO<object>();

            try
            {
                //非空验证
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                //非空验证
                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "rows");
                    return dto;
                }

                //非空验证
                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "page");
                    return dto;
                }

                //获取分页条件
                var pageSize = data["rows"].ToObject<int?>();
                // `rows` is the page size and `page` the page number; both are nullable, so a JSON
                // null gets through the presence checks above and reaches the service as null.
                var page = data["page"].ToObject<int?>();

                //获取查询字符串(单号)
                var strFilter = data["query"] == null ? "" : data["query"].ToObject<string>();

                // 供应商编号
                var branchNo = data["branch_no"] == null ? "" : data["branch_no"].ToObject<string>();
                // 特价类型
                var vipType = data["vip_type"] == null ? "" : data["vip_type"].ToObject<string>();

                // Dashes are stripped from the search text before it reaches the service, so
                // "AB-12-3" is searched as "AB123".
                strFilter = strFilter.Replace("-", "");

                // 是否查询所有状态
                var allStatus = false;
                // Stays false when the key is absent or false; a value that cannot convert to bool
                // throws and is reported through the catch block.
                if (data["allStatus"] != null && data["allStatus"].ToObject<bool>())
                {
                    allStatus = true;
                }

                //获取符合条件的记录
                int totalCount;
                // Passes the current branch from GlobalContext alongside the branch number from
                // the request, with a null final argument; totalCount is filled by the service.
                var sheetNos = _service.QuerySheetNoList(
                    vipType,
                    CurrentBranchNo,
                    branchNo,
                    strFilter,
                    page,
                    pageSize,
                    out totalCount,
                    allStatus,
                    null
                    );

                // A null or empty result leaves `rows` as it was, while `total` is still set from
                // totalCount.
                if (sheetNos != null && sheetNos.Count > 0)
                    dto.rows.AddRange(sheetNos);

                // `total` is the count reported by the service, not the number of rows in this
                // page.
                dto.total = totalCount;
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;

                return dto;
            }
        }

        //detail_multiple_query
        /// <summary>
        /// 数据查询返回单据明细列表
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>GridResponseDTO&lt;TDetailDto&gt;.</returns>
        [HttpPost]
        public virtual GridResponseDTO<VSDetailDTO> QueryDetails([FromBody]JObject data)
        {
            var dto = new GridResponseDTO<VSDetailDTO>();
            try
            {
                //非空验证
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                //非空验证
                if (data["sheetNo"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "sheetNo");
                    return dto;
                }

                //非空验证
                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "rows");
                    return dto;
                }

                //非空验证
                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "page");
                    return dto;
                }

                // The branch filter is optional and defaults to an empty string when the key is
                // absent.
                var branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }

                //获取参数值

                var sheetNo = data["sheetNo"].ToObject<string>();
                var pageSize = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // With `loadAll` true, page and page size are cleared so the service is called
                // with nulls for both.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                if (loadAll)
                {
                    // Nulling both values is what turns a paged request into a request for every
                    // detail line of the sheet.
                    pageSize = null;
                    page = null;
                }

                var orderByColName = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                var order = data["order"] != null ? data["order"].ToObject<string>() : null;

                //获取当前单据的明细记录
                var totalCount = 0;
                // Returns the detail lines of one sheet for the given branch and page, and reports
                // the full count through totalCount.
                var details = _service.GetDetails(
                    sheetNo,
                    branchNo,
                    page,
                    pageSize,
                    out totalCount
                    );

                if (loadAll)
                {
                    // When everything was requested, the returned list length is used as the total
                    // instead of the service's count.
                    totalCount = details.Count;
                }

                //返回指定的明细记录列表(封装成指定格式，并追加到返回数据)
                if (details.Count > 0)
                    dto.rows.AddRange(details);

                // For a paged request this is the service count, so a grid can show page 2 of 5
                // while holding only the current page.
                dto.total = totalCount;
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;

                return dto;
            }
        }

        //master_single_delete
        /// <summary>
        /// 数据删除
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>BaseResponseDTO.</returns>
        [HttpPost]
        public override BaseResponseDTO DeleteEntity(JObject data)
        {
            var dto = new BaseResponseDTO();

            try
            {
                //非空验证
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                //声明返回结果变量
                var planNoList = data["planNoList"].ToObject<JArray>();
                // Each JSON array element is turned into its string form; an array ["A1","B2"]
                // yields a two-item list.
                var planNos = (from u in planNoList select u.ToString()).ToList();
                // Filled by the service through the ref parameter and used as the error message
                // when the delete reports failure.
                var noFindSheetNo = "";
                // Deletes every listed sheet in one call, passing the current operator and branch
                // identity.
                var result = _service.Delete(
                    planNos, 
                    base.CurrentOperId, 
                    base.CurrentOperName, 
                    CurrentBranchNo, 
                    CurrentBranchName, 
                    ref noFindSheetNo);

                //验证是否成功删除当前单据
                if (!result)
                {
                    // A false result is reported with the service's text, and a true result
                    // returns the DTO unchanged.
                    dto.success = false;
                    dto.message = noFindSheetNo;
                    return dto;
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// 特价查询加载系统参数信息
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>JObject.</returns>
        [HttpPost]
        public virtual JObject LoadQuerySystemSetting([FromBody]JObject data)
        {
            JObject dto = new JObject();

            if (data == null)
            {
                // Errors here are built as plain JSON properties, since this action returns a raw
                // JObject rather than a response DTO.
                dto.Add(new JProperty("success", false));
                dto.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));

                return dto;
            }

            //非空验证
            if (data["menuId"] == null)
            {
                dto.Add(new JProperty("success", false));
                dto.Add(new JProperty("message", string.Format(Message.ArgNull, "menuId")));

                return dto;
            }

            // Number formats for quantity, price, amount and rate are read from the service so the
            // client can format grid values the same way.
            dto.Add(new JProperty("qtyFormat", _service.QtyFormat));
            dto.Add(new JProperty("priceFormat", _service.PriceFormat));
            dto.Add(new JProperty("amountFormat", _service.AmountFormat));
            dto.Add(new JProperty("rateFormat", _service.RateFormat));
            // 日期格式
            dto.Add(new JProperty("dateFormat", _service.DateFormat));
            // Both this value and the query day range come from the system settings service, not
            // from `_service`.
            dto.Add(new JProperty("fontSize", _sysSettingSrv.PrintDetailFontSize()));
            //明据单据查询默认查询天数
            dto.Add(new JProperty("queryDayRange", _sysSettingSrv.SheetQueryDayRange()));
            // 当前总部名称
            dto.Add(new JProperty("customerName", _service.CustomerName));
            // 当前总部地址
            dto.Add(new JProperty("customerAddress", _service.CustomerAddress));
            // 当前操作员编号
            dto.Add(new JProperty("currentOperId", CurrentOperId));
            // 当前操作员名称
            dto.Add(new JProperty("currentOperName", CurrentOperName));
            // 是否演示版
            dto.Add(new JProperty("isDemo", IsDemo));
            // 是否加密锁
            dto.Add(new JProperty("isNoneDog", IsNoneDog));
            dto.Add(new JProperty("printDemoUse", _service.PrintDemoUse));

            dto.Add(new JProperty("currentBranchAddress", CurrentBranchAddress));
            dto.Add(new JProperty("currentBranchTel", CurrentBranchTel));
            dto.Add(new JProperty("currentBranchMan", CurrentBranchMan));

            // Sent to the client together with the demo and lock flags above.
            dto.Add(new JProperty("LockKey", Gvar.LockKey));
            //菜单权限
            //获取菜单信息
            var menuId = data["menuId"].ToObject<string>();
            // Looks up the operator's rights on the given menu, taking the current branch's trade
            // type into account.
            var rights = _service.GetOperationRight(menuId, CurrentOperId, CurrentBranchTradeType);

            // When no rights record comes back, none of the eight permission keys are added, so
            // the client receives the settings without them.
            if (rights != null)
            {
                dto.Add(new JProperty("open", rights.openGrant));
                dto.Add(new JProperty("edit", rights.editGrant));
                dto.Add(new JProperty("delete", rights.deleteGrant));
                dto.Add(new JProperty("approve", rights.approveGrant));
                dto.Add(new JProperty("setting", rights.settingGrant));
                dto.Add(new JProperty("print", rights.printGrant));
                dto.Add(new JProperty("export", rights.exportGrant));
                dto.Add(new JProperty("changePrice", rights.changePriceGrant));
            }

            return dto;
        }

        //master_multiple_query
        /// <summary>
        /// 数据查询返回单据主表列表
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>GridResponseDTO&lt;TDto&gt;.</returns>
        [HttpPost]
        public virtual GridResponseDTO<VSOrderDTO> QueryOrders([FromBody]JObject data)
        {
            var dto = new GridResponseDTO<VSOrderDTO>();

            try
            {
                //非空验证
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                //非空验证
                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "rows");
                    return dto;
                }

                //非空验证
                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "page");
                    return dto;
                }

                //获取分页条件
                var pageSize = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();

                // Same rule as in QueryDetails: a true `loadAll` clears paging and the row count
                // then replaces the service total.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                if (loadAll)
                {
                    pageSize = null;
                    page = null;
                }

                //获取排序条件
                bool asc;
                // Must run before GetOrders because it also sets `asc` through the out parameter.
                var orderCondition = CreateOrderByExpression(data, out asc);

                //获取查询条件
                var condition = CreateWhereExpression(data);

                //根据不同条件获取符合条件的单据列表
                int totalCount = 0;
                // Receives the predicate list, nullable paging values, the sort expression and
                // direction, and reports the total through the out parameter.
                var orders = _service.GetOrders(
                    condition,
                    page,
                    pageSize,
                    orderCondition,
                    asc,
                    out totalCount);

                if (loadAll)
                {
                    // Reads `orders.Count` before the null check below, so the null test there
                    // only protects the paged path.
                    totalCount = orders.Count;
                }

                if (orders != null && orders.Count > 0)
                    dto.rows.AddRange(orders);

                dto.total = totalCount;
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;

                return dto;
            }
        }

        protected List<Expression<Func<t_rm_vip_speprice_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Builds one predicate per filter key that is present and non-empty; an empty body
            // yields an empty list, and the caller hands the list to GetOrders.
            var expressions = new List<Expression<Func<t_rm_vip_speprice_master, bool>>>();

            //组合(开始日期运算符——全部) or 组合(开始日期运算符 and 开始日期)
            if (data["beginDate"] != null)
            {
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    // The begin date is inclusive and is compared against `oper_date`.
                    expressions.Add(m => m.oper_date >= bDate.Value);
                }
            }

            //组合(结束日期运算符——全部) or 组合(结束日期运算符 and 结束日期)
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();

                if (eDate.HasValue)
                {
                    // Moves a date at midnight to 23:59:59 of the same day so records from that
                    // whole day pass; a value already carrying 06:00 would end at 05:59:59 the
                    // next day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    expressions.Add(m => m.oper_date <= eDate.Value);
                }
            }

            //组合(备注运算符 and 备注)
            if (data["planMemo"] != null)
            {
                var memo = data["planMemo"].ToObject<string>();

                if (!string.IsNullOrEmpty(memo))
                {
                    // Substring match on the memo field.
                    expressions.Add(m => m.sheet_memo.Contains(memo));
                }
            }

            // 组合(方案号码)
            if (data["planNo"] != null)
            {
                var planNo = data["planNo"].ToObject<string>();

                if (!string.IsNullOrEmpty(planNo))
                {
                    // Substring match, so "12" matches any sheet number containing those two
                    // characters.
                    expressions.Add(m => m.sheet_no.Contains(planNo));
                }
            }

            // 组合(方案名称)
            if (data["planName"] != null)
            {
                var planName = data["planName"].ToObject<string>();

                if (!string.IsNullOrEmpty(planName))
                {
                    // Also matches on `sheet_memo`, so sending both `planMemo` and `planName` adds
                    // two separate memo predicates.
                    expressions.Add(m => m.sheet_memo.Contains(planName));
                }
            }

            //组合(操作员运算符 and 操作员)
            if (data["operMan"] != null)
            {
                var operMan = data["operMan"].ToObject<string>();

                if (!string.IsNullOrEmpty(operMan))
                {
                    // Operator and type filters below use exact equality rather than substring
                    // matching.
                    expressions.Add(m => m.oper_man == operMan);
                }
            }

            // 组合(特价类型运算符 and 特价类型)
            if (data["vipType"] != null)
            {
                var vipType = data["vipType"].ToObject<string>();

                if (!string.IsNullOrEmpty(vipType))
                {
                    expressions.Add(m => m.vip_type == vipType);
                }
            }

            //组合(审核状态运算符 and 审核状态)
            bool approved;
            // The token's text is parsed, so JSON true or the string "true" in any case works; "1"
            // or "yes" fails to parse and no approval filter is added.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                {
                    // Approved maps to flag 1 and not approved to flag 0; rows with any other flag
                    // value match neither choice.
                    expressions.Add(x => x.approve_flag == 1);
                }
                else
                {
                    expressions.Add(x => x.approve_flag == 0);
                }
            }

            return expressions;
        }

        /// <summary>
        /// 批量终止单据
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>BaseResponseDTO.</returns>
        [HttpPost]
        public BaseResponseDTO BatchStopSheet(JObject data)
        {
            var dto = new BaseResponseDTO();

            try
            {
                //非空验证
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                //声明返回结果变量
                var planNoList = data["planNoList"].ToObject<JArray>();
                // Same list handling as DeleteEntity: each array element becomes a sheet number
                // string.
                var planNos = (from u in planNoList select u.ToString()).ToList();
                var noFindSheetNo = "";
                // Stops all listed sheets in one call; on failure the service's text in
                // noFindSheetNo becomes the message.
                var result = _service.StopSheet(
                    planNos, 
                    base.CurrentOperId, 
                    base.CurrentOperName, 
                    CurrentBranchNo, 
                    CurrentBranchName, 
                    ref noFindSheetNo);

                //验证是否成功终止当前单据
                if (!result)
                {
                    dto.success = false;
                    dto.message = noFindSheetNo;
                    return dto;
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// 批量审核单据
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>BaseResponseDTO.</returns>
        [HttpPost]
        public BaseResponseDTO BatchApproveSheet(JObject data)
        {
            var dto = new BaseResponseDTO();

            try
            {
                //非空验证
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                //声明返回结果变量
                var planNoList = data["planNoList"].ToObject<JArray>();
                var planNos = (from u in planNoList select u.ToString()).ToList();
                var noFindSheetNo = "";
                // Approves all listed sheets in one call, with the same failure reporting through
                // noFindSheetNo.
                var result = _service.ApproveSheet(
                    planNos, 
                    base.CurrentOperId, 
                    base.CurrentOperName, 
                    CurrentBranchNo, 
                    CurrentBranchName, 
                    ref noFindSheetNo);

                //验证是否成功审核当前单据
                if (!result)
                {
                    dto.success = false;
                    dto.message = noFindSheetNo;
                    return dto;
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// Checks the body and `menuId` the same way as LoadQuerySystemSetting but returns only the
        /// lock key.
        /// </summary>
        [HttpPost]
        public virtual JObject LoadOrderSystemSetting([FromBody]JObject data)
        {
            JObject dto = new JObject();

            if (data == null)
            {
                dto.Add(new JProperty("success", false));
                dto.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                
                return dto;
            }

            //非空验证
            if (data["menuId"] == null)
            {
                dto.Add(new JProperty("success", false));
                dto.Add(new JProperty("message", string.Format(Message.ArgNull, "menuId")));

                return dto;
            }

            dto.Add(new JProperty("LockKey", Gvar.LockKey));

            return dto;
        }

        /// <summary>
        /// An empty or missing `vipType` throws a bare exception, which the catch block rethrows to
        /// the caller instead of wrapping it in a response.
        /// </summary>
        [HttpGet]
        public List<SpcPriceSaleFlowDTO> GetOldSaleFlow([FromUri]string vipType)
        {
            var result = new List<SpcPriceSaleFlowDTO>();
            try
            {
                if (string.IsNullOrEmpty(vipType))
                    throw new Exception();

                // The list returned by the service replaces the empty list created above.
                result = _service.getSaleFlow(vipType);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Takes the sale-flow list as a JSON string in the query string and returns the empty list
        /// created at the start whenever saving completes.
        /// </summary>
        [HttpGet]
        public List<SpcPriceSaleFlowDTO> SaveSpeSaleFlow([FromUri]string data)
        {
            var result = new List<SpcPriceSaleFlowDTO>();
            try
            {
                if (string.IsNullOrEmpty(data))
                    throw new Exception();

                // With a format set, the converter parses dates with exactly "yyyy-MM-dd", so a
                // date string that includes a time part fails to deserialize.
                var timeConvert = new IsoDateTimeConverter() {DateTimeFormat = "yyyy-MM-dd"};

                var vipFlowList = JsonConvert.DeserializeObject<List<SpcPriceSaleFlowDTO>>(data, timeConvert);
                // Any deserialization or save error is rethrown by the catch block below.
                _service.SaveSpeSaleFlow(vipFlowList);

                return result;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Always returns true as soon as the route is reached; it performs no other check.
        /// </summary>
        [HttpGet]
        public bool TestConnectionBD_NEW()
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                return false;   
            }
        }
    }
}
