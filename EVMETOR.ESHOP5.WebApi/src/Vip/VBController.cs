/*
 * Serves Web API actions over plan sheets stored as t_vip_birthday_plan_master rows. It offers
 * paged lookups of plan numbers, single plans, detail lines and a filtered, sorted plan list,
 * along with batch delete, stop and approve, and settings for the client page. Each action reads
 * its arguments from a posted JObject and checks the required keys. A missing key returns success
 * false with a message, and actions with a try block return any exception's message the same way.
 * QueryOrders builds its filters and sort key here as expression trees. The batch actions pass the
 * current operator and branch to the service along with the plan numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// Binds the generic base controller to VBMasterDTO and the t_vip_birthday_plan_master entity;
    /// the constructor gives the base class its own VBAppService instance.
    /// </summary>
    public class VBController : BaseDataController<VBMasterDTO, t_vip_birthday_plan_master>
    {
        /// <summary>
        /// Service called by every action written in this class; it is a separate instance from the
        /// one passed to base in the constructor.
        /// </summary>
        VBAppService _service = new VBAppService();
        /// <summary>
        /// Supplies the print font size and sheet query day range returned by
        /// LoadQuerySystemSetting.
        /// </summary>
        ISysSettingService _sysSettingSrv = new SysSettingService();

        public VBController() : base(new VBAppService())
        {

        }

        /// <summary>
        /// Maps the grid's sort column name to a key selector over VBOrderDTO and reports direction
        /// through asc. asc is true only when order is exactly "asc"; a missing order, "desc" or
        /// any other text gives false. A missing, empty or unrecognised sort name leaves the result
        /// null, and QueryOrders passes that null to the service unchanged. Most cases wrap the
        /// property in a one-member anonymous object, while plan_no and begin_date select the
        /// property directly.
        /// </summary>
        protected Expression<Func<VBOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<VBOrderDTO, object>> expression = null;
            string orderName = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string orderType = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = (orderType == "asc");

            if (!string.IsNullOrEmpty(orderName))
            {
                switch (orderName)
                {
                    case "plan_no":
                        expression = e => e.PlanNo;
                        break;
                    case "plan_name":
                        expression = e => new { plan_name = e.PlanName };
                        break;
                    case "begin_date":
                        expression = e => e.BeginDate;
                        break;
                    case "oper_date":
                        expression = e => new { oper_date = e.OperDate };
                        break;
                    case "end_date":
                        expression = e => new { end_date = e.EndDate };
                        break;
                    case "approval_status":
                        expression = e => new { approval_status = e.IsApproved };
                        break;
                    case "stop_status":
                        expression = e => new { stop_status = e.IsStopped };
                        break;
                    case "vip_type":
                        expression = e => new { vip_type = e.VipType };
                        break;
                    case "oper_man":
                        expression = e => new { oper_man = e.OperMan };
                        break;
                    case "confirm_date":
                        expression = e => new { confirm_date = e.ConfirmDate };
                        break;
                    case "confirm_man":
                        expression = e => new { confirm_man = e.ConfirmMan };
                        break;
                    case "stop_date":
                        expression = e => new { stop_date = e.StopDate };
                        break;
                    case "stop_man":
                        expression = e => new { stop_man = e.StopMan };
                        break;
                    case "plan_type_name":
                        expression = e => new { plan_type_name = e.PlanTypeName };
                        break;
                    case "day_type_name":
                        expression = e => new { day_type_name = e.DayTypeName };
                        break;
                    case "discount_value":
                        expression = e => new { discount_value = e.DiscountValue };
                        break;
                    case "max_num":
                        expression = e => new { max_num = e.MaxNum };
                        break;

                }
            }

            return expression;
        }

        /// <summary>
        /// Insert and Modify only add the ValueAddedActionFilter attribute and otherwise defer
        /// entirely to the base implementation.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override InsertResponseDTO<VBMasterDTO> Insert(JObject data)
        {
            return base.Insert(data);
        }

        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override ModifyResponseDTO<VBMasterDTO> Modify(JObject data)
        {
            return base.Modify(data);
        }

        [HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override QueryOneResponseDTO<VBMasterDTO> QueryEntity([FromBody] JObject data)
        {
            var t = new QueryOneResponseDTO<VBMasterDTO>();
            try
            {
                // Required keys are checked in order, and the message names the first one missing.
                if (data == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "data");
                    return t;
                }
                if (data["planNo"] == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "planNo");
                    return t;
                }

                // ToString is used instead of ToObject<string>, so a planNo sent as a number
                // arrives as its JSON text, for example 1001 becomes "1001".
                string planNo = data["planNo"].ToString();
                var result = _service.QueryEntity(planNo);
                t.data = result;

                return t;
            }
            catch (Exception e)
            {
                t.success = false;
                t.message = e.Message;
                return t;
            }
        }

        /// <summary>
        /// Returns one page of plan numbers that match a free-text query. The rows and page keys
        /// must exist but may hold JSON null, in which case ToObject&lt;int?&gt; yields null and
        /// that null goes to the service.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody] JObject data)
        {
            var t = new GridResponseDTO<object>();

            try
            {
                if (data == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "data");
                    return t;
                }
                if (data["rows"] == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "rows");
                    return t;
                }
                else if (data["page"] == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "page");
                    return t;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // query, branch_no and vip_type are optional and default to empty strings, so the
                // replace below never runs on null.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string operBranchNo = data["branch_no"] == null ? "" : data["branch_no"].ToObject<string>();
                string vipType = data["vip_type"] == null ? "" : data["vip_type"].ToObject<string>();

                //过滤查询条件
                query = query.Replace("-", ""); //生日会的planNo和日期自带一个"-"，需要去掉
                                                //是否包括审批和终止状态的单据
                bool allState = false;
                // allState becomes true only when allStatus is present and converts to true; when
                // it is absent or false, the default of false is passed as the service's last
                // argument.
                if (data["allStatus"] != null && data["allStatus"].ToObject<bool>())
                {
                    allState = true;
                }

                int total;
                // The service gets both CurrentBranchNo from the base controller and the branch_no
                // sent by the client, as separate arguments.
                List<object> data4Page = _service.QuerySheetNoList(vipType, CurrentBranchNo, operBranchNo, query, page, rows, out total, allState);
                // A null or empty list leaves t.rows as constructed, and total is set from the out
                // parameter either way.
                if (data4Page != null && data4Page.Count > 0)
                {
                    t.rows.AddRange(data4Page);
                }
                t.total = total;

                return t;
            }
            catch (Exception e)
            {
                t.success = false;
                t.message = e.Message;
                return t;
            }
        }

        /// <summary>
        /// Returns one page of detail lines for a single sheet. sheetNo, rows and page must be
        /// present, and branchNo is optional with an empty default. With loadAll true, page and
        /// rows go to the service as null and total becomes the number of lines returned. For
        /// example, rows 20, page 3 and loadAll true send null and null, and a result of 57 lines
        /// gives total 57.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 加载单据明细
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual GridResponseDTO<VBDetailDTO> QueryDetails([FromBody] JObject data)
        {
            var t = new GridResponseDTO<VBDetailDTO>();
            try
            {
                if (data == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "data");
                    return t;
                }
                if (data["sheetNo"] == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "sheetNo");
                    return t;
                }
                if (data["rows"] == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "rows");
                    return t;
                }
                if (data["page"] == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "page");
                    return t;
                }

                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                string sheetNo = data["sheetNo"].ToObject<string>();

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                string sort = (data["sort"] != null ? data["sort"].ToObject<string>() : null);
                string order = (data["order"] != null ? data["order"].ToObject<string>() : null);
                bool asc = false;
                if (!string.IsNullOrEmpty(sort))
                {
                    asc = order == "desc" ? false : true;
                }


                int total = 0;

                var data4page = _service.GetDetails(sheetNo, branchNo, page, rows, out total);

                if (loadAll)
                {
                    // In loadAll mode the count of returned lines replaces the total from the
                    // service.
                    total = data4page.Count;
                }

                if (data4page.Count > 0)
                {
                    t.rows.AddRange(data4page);
                }
                t.total = total;

                return t;
            }
            catch (Exception e)
            {
                t.success = false;
                t.message = e.Message;
                return t;
            }
        }

        /// <summary>
        /// Deletes the plans named in planNoList, turning each array element into a string with
        /// ToString. When the service returns false, its message becomes the response message with
        /// success false; otherwise the response is returned as constructed.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override BaseResponseDTO DeleteEntity(JObject data)
        {
            var t = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "data");
                    return t;
                }
                // planNoList must be present, because a missing key makes the ToObject call fail
                // and the catch returns that exception's message.
                JArray jaryStr = data["planNoList"].ToObject<JArray>();
                List<string> planNoList = jaryStr.Select(u => u.ToString()).ToList();


                string message = "";

                // message is passed by ref so the service can write the reason before returning
                // false.
                bool result = _service.Delete(planNoList, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref message);
                if (!result)
                {
                    t.success = false;
                    t.message = message;
                    return t;
                }

                return t;
            }
            catch (Exception e)
            {
                t.success = false;
                t.message = e.Message;
                return t;
            }
        }


        /// <summary>
        /// Builds a flat JObject for the client page containing formats, print and query limits,
        /// customer and branch details, operator identity, demo and lock flags, the marking flag
        /// and the operator's rights for menuId. If data or menuId is missing, only success and
        /// message are returned. This method has no try block, so an exception from a service call
        /// is not turned into a message here.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 加入系统设置
        /// </summary>
        /// <returns></returns>
        public virtual JObject LoadQuerySystemSetting([FromBody] JObject data)
        {
            JObject o = new JObject();

            if (data == null)
            {
                o.Add(new JProperty("success", false));
                o.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return o;
            }

            if (data["menuId"] == null)
            {
                o.Add(new JProperty("success", false));
                o.Add(new JProperty("message", string.Format(Message.ArgNull, "menuId")));
                return o;
            }


            o.Add(new JProperty("qtyFormat", _service.QtyFormat));
            o.Add(new JProperty("priceFormat", _service.PriceFormat));
            o.Add(new JProperty("amountFormat", _service.AmountFormat));
            o.Add(new JProperty("rateFormat", _service.RateFormat));
            o.Add(new JProperty("dateFormat", _service.DateFormat));
            o.Add(new JProperty("fontSize", _sysSettingSrv.PrintDetailFontSize()));
            //单据查询天数控制
            o.Add(new JProperty("queryDayRange", _sysSettingSrv.SheetQueryDayRange()));
            //加载客户信息
            o.Add(new JProperty("customerName", _service.CustomerName));
            o.Add(new JProperty("customerAddress", _service.CustomerAddress));
            o.Add(new JProperty("currentOperId", CurrentOperId));
            o.Add(new JProperty("currentOperName", CurrentOperName));
            o.Add(new JProperty("isDemo", IsDemo));
            o.Add(new JProperty("isNoneDog", IsNoneDog));
            o.Add(new JProperty("printDemoUse", _service.PrintDemoUse));
            //添加当前门店地址
            o.Add(new JProperty("currentBranchAddress", CurrentBranchAddress));
            o.Add(new JProperty("currentBranchTel", CurrentBranchTel));
            o.Add(new JProperty("currentBranchMan", CurrentBranchMan));
            //是否已上锁
            o.Add(new JProperty("LockKey", GlobalContext.Gvar.LockKey));


            //标记功能是否已授权
            bool bBatchMarking = false;
            // isMarking is false only when the authorization check fails and IsDemo is false. For
            // example, a failed check with IsDemo true still gives isMarking true.
            AccessAuthorization authorization = new AccessAuthorization();
            bBatchMarking = authorization.IsAccessible();
            if (!bBatchMarking && !IsDemo)
            {
                o.Add(new JProperty("isMarking", false));
            }
            else
            {
                o.Add(new JProperty("isMarking", true));  //可以使用标志菜单
            }
            
            //取操作权限
            string menuId = data["menuId"].ToObject<string>();
            OperationRights right = _service.GetOperationRight(menuId, CurrentOperId, CurrentBranchTradeType);
            // When no rights record comes back, none of the grant keys are added, so the client
            // gets the settings without open, edit, delete or the other flags.
            if (right != null)
            {
                o.Add(new JProperty("open", right.openGrant));
                o.Add(new JProperty("edit", right.editGrant));
                o.Add(new JProperty("delete", right.deleteGrant));
                o.Add(new JProperty("approve", right.approveGrant));
                o.Add(new JProperty("setting", right.settingGrant));
                o.Add(new JProperty("print", right.printGrant));
                o.Add(new JProperty("export", right.exportGrant));
                o.Add(new JProperty("changePrice", right.changePriceGrant));
                o.Add(new JProperty("printSetGrant", right.printSetGrant));
            }
            return o;
        }

        /// <summary>
        /// Checks the same data and menuId keys as LoadQuerySystemSetting, but returns only
        /// LockKey; menuId is required yet not otherwise read.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 加入系统设置
        /// </summary>
        /// <returns></returns>
        public virtual JObject LoadOrderSystemSetting([FromBody] JObject data)
        {
            JObject o = new JObject();

            if (data == null)
            {
                o.Add(new JProperty("success", false));
                o.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return o;
            }

            if (data["menuId"] == null)
            {
                o.Add(new JProperty("success", false));
                o.Add(new JProperty("message", string.Format(Message.ArgNull, "menuId")));
                return o;
            }

            //是否已上锁
            o.Add(new JProperty("LockKey", GlobalContext.Gvar.LockKey));

            return o;
        }

        /// <summary>
        /// Returns a page of plan rows for the main grid, with filters from CreateWhereExpression
        /// and a sort key from CreateOrderByExpression, both built from the same posted object.
        /// loadAll works as in QueryDetails: page and rows become null and total becomes the row
        /// count.
        /// </summary>
        [HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        /// <summary>
        /// 查寿星列表
        /// </summary>
        /// <param name="data">参数：page第几页，rows每页行数</param>
        /// <returns></returns>
        public virtual GridResponseDTO<VBOrderDTO> QueryOrders([FromBody] JObject data)
        {
            var t = new GridResponseDTO<VBOrderDTO>();
            try
            {
                if (data == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "data");
                    return t;
                }
                if (data["rows"] == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "rows");
                    return t;
                }
                else if (data["page"] == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "page");
                    return t;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                bool loadAll = (data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false);
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                
                // Each entry is a separate predicate on the entity, and the list goes to the
                // service as is without being combined here.
                var wheres = CreateWhereExpression(data);
                bool asc = false;
                //排序表达式
                var orderBy = CreateOrderByExpression(data, out asc);
                int total = 0;
                var data4page = _service.GetOrders(wheres, page, rows, orderBy, asc, out total);
                if (loadAll)
                {
                    total = data4page.Count;
                }

                if (data4page != null && data4page.Count > 0)
                {
                    t.rows.AddRange(data4page);
                }
                t.total = total;

                return t;
            }
            catch (Exception e)
            {
                t.success = false;
                t.message = e.Message;
                return t;
            }
        }

        /// <summary>
        /// Turns optional filter keys into predicates on t_vip_birthday_plan_master. A key is
        /// skipped when absent, and string keys are also skipped when empty. planMemo, planName and
        /// planNo match by substring, vipType and operMan by equality, and beginDate and endDate
        /// bound oper_date. When no key applies, the result is an empty list.
        /// </summary>
        protected List<Expression<Func<t_vip_birthday_plan_master, bool>>> CreateWhereExpression(JObject data)
        {
            var e = new List<Expression<Func<t_vip_birthday_plan_master, bool>>>();

            if (data["beginDate"] != null)
            {
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    e.Add(m => m.oper_date >= bDate.Value);
                }
            }
            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // endDate is moved forward by 23:59:59 so the bound covers that whole day; an
                    // endDate at midnight becomes 23:59:59 of the same day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    // The lambda captures the variable eDate itself, so it sees the adjusted value
                    // set above.
                    e.Add(m => m.oper_date <= eDate.Value);
                }
            }

            if (data["planMemo"] != null)
            {
                string memo = data["planMemo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    e.Add(m => m.plan_memo.Contains(memo));
                }
            }

            if (data["planName"] != null)
            {
                string planName = data["planName"].ToObject<string>();
                if (!string.IsNullOrEmpty(planName))
                {
                    e.Add(m => m.plan_name.Contains(planName));
                }
            }

            if (data["vipType"] != null)
            {
                string vipType = data["vipType"].ToObject<string>();
                if (!string.IsNullOrEmpty(vipType))
                {
                    e.Add(m => m.vip_type == vipType);
                }
            }

            if (data["planNo"] != null)
            {
                string planNo = data["planNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(planNo))
                {
                    e.Add(m => m.plan_no.Contains(planNo));
                }
            }

            if (data["operMan"] != null)
            {
                string operMan = data["operMan"].ToObject<string>();
                if (!string.IsNullOrEmpty(operMan))
                {
                    e.Add(m => m.oper_man == operMan);
                }
            }

            bool approved = false;
            // approved is parsed from the token's text. A JSON true prints as "True" and
            // Boolean.TryParse accepts it regardless of case, and a value that does not parse adds
            // no approval filter at all.
            if (data["approved"] != null && Boolean.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                {
                    // approve_flag is cast to int and compared with 1 when approved is true and
                    // with 0 otherwise; rows holding any other value match neither filter.
                    e.Add(x => ((int)x.approve_flag) == 1);
                }
                else
                {
                    e.Add(x => ((int)x.approve_flag) == 0);
                }
            }

            return e;
        }

        /// <summary>
        /// Stops each plan in planNoList through the service, passing the current operator and
        /// branch. A false result returns the service's message with success false, and a missing
        /// planNoList fails in the same way as in DeleteEntity.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 终止单据，加终止人和终止时间
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public BaseResponseDTO BatchStopSheet(JObject data)
        {
            var t = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "data");
                    return t;
                }
                JArray jaryStr = data["planNoList"].ToObject<JArray>();

                List<string> planNoList = jaryStr.Select(u => u.ToString()).ToList();

                string message = "";

                bool result =_service.StopSheet(planNoList, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref message);
                if (!result)
                {
                    t.success = false;
                    t.message = message;
                    return t;
                }

                return t;
            }
            catch (Exception e)
            {
                t.success = false;
                t.message = e.Message;
                return t;
            }
        }

        /// <summary>
        /// Approves the listed plans the same way BatchStopSheet stops them, but also carries the
        /// ValueAddedActionFilter attribute, which BatchStopSheet lacks.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        [HttpPost]
        /// <summary>
        /// 审批
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public BaseResponseDTO BatchApproveSheet(JObject data)
        {
            var t = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    t.success = false;
                    t.message = string.Format(Message.ArgNull, "data");
                    return t;
                }
                JArray jaryStr = data["planNoList"].ToObject<JArray>();
                List<string> planNoList = jaryStr.Select(u => u.ToString()).ToList();
                string message = "";
                // The ref message receives the service's reason when approval returns false, and
                // that reason becomes the response message.
                bool result = _service.ApproveSheet(planNoList, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName,ref message);
                if (!result)
                {
                    t.success = false;
                    t.message = message;
                    return t;
                }

                return t;
            }
            catch (Exception e)
            {
                t.success = false;
                t.message = e.Message;
                return t;
            }
        }
    }
}
