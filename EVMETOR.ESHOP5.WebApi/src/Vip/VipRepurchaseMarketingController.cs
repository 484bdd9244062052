/*
 * Serves repurchase marketing plan sheets over Web API: listing, insert, paged code detail,
 * approval, voiding, coupon type lookup and Excel export. Each request body arrives as a JObject.
 * Each action checks for the keys it needs, converts them, calls the
 * VipRepurchaseMarketingAppService reached through fxAS, and folds the outcome into a response DTO
 * that carries success and message. CreateQueryDTOWhereExpression turns request keys into list
 * conditions, and Export calls it directly, so an export uses the same filters as the list. The
 * actions defined here, apart from LoadData and Insert, catch exceptions and report them as
 * success false with the exception text instead of letting them reach the framework.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 营销活动单
    /// </summary>
    public class VipRepurchaseMarketingController
        : BaseInfoController<VipRepurchaseMarketingDTO, VipRepurchaseMarketingDetailDTO, t_vip_repurchase_plan_master>
    {
        private GridCommonAppService _gridAS;
        private SysSettingService _sys;

        /// <summary>
        /// fxAS
        /// </summary>
        protected VipRepurchaseMarketingAppService fxAS
        {
            // The cast holds only because the constructor passes a
            // VipRepurchaseMarketingAppService to the base; passing any other service type makes
            // every fxAS call throw InvalidCastException.
            get { return (VipRepurchaseMarketingAppService)this._dataAS; }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public VipRepurchaseMarketingController() :
            base(new VipRepurchaseMarketingAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }

        #region 控制权限

        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<VipRepurchaseMarketingDTO> LoadData(JObject data)
        {
            // Only the value-added filter attribute differs from the base method; the listing
            // itself is whatever base.LoadData returns.
            return base.LoadData(data);
        }

        /// <summary>
        /// 新增方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override InsertResponseDTO<VipRepurchaseMarketingDetailDTO> Insert(JObject data)
        {
            // As with LoadData, the override adds only the value-added filter attribute and
            // returns the base insert result unchanged.
            return base.Insert(data);
        }

        #endregion

        #region 列表DTO的查询条件
        /// <summary>
        /// 列表DTO的查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<VipRepurchaseMarketingDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // Each request key that is present and non-empty adds one expression to this list.
            // When data is null or no key matches, the list comes back empty and this method
            // contributes no conditions.
            List<System.Linq.Expressions.Expression<Func<VipRepurchaseMarketingDTO, bool>>> whereExpression = new List<System.Linq.Expressions.Expression<Func<VipRepurchaseMarketingDTO, bool>>>();

            #region 时间段查询
            // The date filter applies only when both beginDate and endDate are sent; a single
            // bound is ignored.
            if (data != null &&
                data["beginDate"] != null
                && data["endDate"] != null)
            {
                // A value that cannot be converted to DateTime throws here and stops the method.
                DateTime beginDate = data["beginDate"].ToObject<DateTime>();
                // Both dates are snapped to whole days so the range is inclusive: a beginDate of
                // 2020-03-05 14:20 becomes 2020-03-05 00:00:00 and an endDate of 2020-03-07
                // becomes 2020-03-07 23:59:59. The round trip through ToShortDateString and
                // DateTime.Parse relies on the server culture reading back its own short date
                // format.
                beginDate = DateTime.Parse(string.Format("{0} {1}", beginDate.ToShortDateString(), "00:00:00"));
                DateTime endDate = data["endDate"].ToObject<DateTime>();
                endDate = DateTime.Parse(string.Format("{0} {1}", endDate.ToShortDateString(), "23:59:59"));
                // Both bounds are inclusive, and the beginDate and endDate locals are captured
                // into the expression as fixed values.
                whereExpression.Add(
                    t => t.oper_date >= beginDate
                        && t.oper_date <= endDate);
            }
            #endregion

            #region 流水号查询

            // plan_no is matched by substring, so a request value of RP01 selects every sheet
            // whose plan number contains RP01 anywhere.
            if (data != null &&
                data["plan_no"] != null)
            {
                // A JSON null value here makes ToObject return null and Trim throw, which the base
                // LoadData path does not catch in this method.
                string plan_no = data["plan_no"].ToObject<string>().Trim();
                // The value is trimmed first, so a whitespace-only plan_no becomes empty and adds
                // no filter.
                if (!string.IsNullOrEmpty(plan_no))
                {
                    whereExpression.Add(
                        t => t.plan_no.Contains(plan_no)
                        );
                }
            }
            #endregion

            #region 优惠券名称查询

            // Plan name uses the same rule as plan_no: the value is trimmed, an empty result is
            // skipped, and anything else is matched by substring.
            if (data != null&&
                data["plan_name"] != null)
            {
                string plan_name = data["plan_name"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(plan_name))
                {
                    whereExpression.Add(
                        t => t.plan_name.Contains(plan_name));
                }
            }

            #endregion

            #region 活动操作员查询

            // The operator filter is a substring match, not an equality test, so an oper_id of 1
            // matches operators 1001 and 0010 alike.
            if (data != null &&
                data["oper_id"] != null)
            {
                string oper_id = data["oper_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(oper_id))
                {
                    whereExpression.Add(
                        t => t.oper_id.Contains(oper_id));
                }
            }

            #endregion

            #region 营销活动单状态

            if (data != null &&
                data["plan_status"] != null)
            {
                // The key is plan_status, but its value is held in approve_flag and compared
                // against both approve_flag and stop_flag below.
                string approve_flag = data["plan_status"].ToObject<string>().Trim();
                // Unknown status values, like "ALL", add no filter. "TRUE" means approved and not
                // stopped, so a stopped sheet shows only under "STOP", whatever its approve_flag.
                switch (approve_flag.ToUpper())
                {
                    // ToUpper makes the match case-insensitive, so true, True and TRUE all select
                    // the approved branch.
                    case "ALL":
                        break;
                    case "TRUE":
                        whereExpression.Add(
                                        t => t.approve_flag == "1"
                                            && t.stop_flag != "1");
                        break;
                    case "FALSE":
                        // FALSE tests approve_flag alone and ignores stop_flag, so a sheet that is
                        // unapproved and stopped appears under both FALSE and STOP.
                        whereExpression.Add(
                                        t => t.approve_flag == "0");
                        break;
                    case "STOP":
                        // STOP tests stop_flag alone, so it returns stopped sheets whether or not
                        // they were approved.
                        whereExpression.Add(
                                        t => t.stop_flag == "1");
                        break;
                }
            }
            #endregion
            return whereExpression;
        }
        #endregion




        #region 实体DTO的查询条件
        /// <summary>
        /// 实体DTO的查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<t_vip_repurchase_plan_master, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // The list starts from the base conditions, so anything the base adds stays in place
            // and the plan_no test is appended to it.
            List<System.Linq.Expressions.Expression<Func<t_vip_repurchase_plan_master, bool>>> whereExpression = base.CreateQueryEntityWhereExpression(data);


            //查询条件
            #region 营销活动单号查询

            if (data != null
                && data["plan_no"] != null)
            {
                // Unlike the list filter's Contains match, the entity lookup matches plan_no
                // exactly.
                var planNo = data["plan_no"].ToObject<string>().Trim();
                // An empty or whitespace-only plan_no adds nothing, which leaves the lookup with
                // only the base conditions.
                if (!string.IsNullOrEmpty(planNo))
                {
                    whereExpression.Add(
                        t => t.plan_no == planNo);
                }
            }
            #endregion
            return whereExpression;
        }
        #endregion

        /// <summary>
        /// 加载代码明细
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<VipRepurchaseMarketingCertDTO> LoadCertDetail([FromBody]JObject data)
        {
            // The keys are checked in the order data, rows, page, plan_no, and the first missing
            // one is named in the ArgNull message.
            GridResponseDTO<VipRepurchaseMarketingCertDTO> res = new GridResponseDTO<VipRepurchaseMarketingCertDTO>();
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
                if (data["plan_no"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "plan_no");
                    return res;
                }
                // A key that is present but holds JSON null gives a null rows or page value. The
                // value is passed on as it is, with no range check.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false when absent. rows and page must still be sent even
                // when loadAll will discard them.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<Boolean>() : false;
                // When loadAll is true, page and rows are passed as null, so the service returns
                // every code instead of one page.
                rows = loadAll ? (int?)null : rows;
                page = loadAll ? (int?)null : page;

                //条件
                string plan_no = data["plan_no"].ToObject<string>();

                int totalCount = 0;
                // totalCount comes from the service's out parameter and is not recomputed from the
                // returned page.
                List<VipRepurchaseMarketingCertDTO> rowsTmp = fxAS.LoadCodeDetail(plan_no, page, rows, out totalCount);

                // total is set before the row check, so an empty page still reports the service's
                // full count.
                res.total = totalCount;
                if (rowsTmp != null
                   && rowsTmp.Any())
                {
                    res.rows.AddRange(rowsTmp);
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
        /// 审核功能
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        [HttpPost]
        public virtual BaseResponseDTO ApproveSheet([FromBody]JObject data)
        {
            // The body must carry an entity key whose value deserializes into a
            // VipRepurchaseMarketingDTO. The approval decision and its message come entirely from
            // the service.
            BaseResponseDTO res = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                if (data["entity"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "entity");
                    return res;
                }
                VipRepurchaseMarketingDTO entity = data["entity"].ToObject<VipRepurchaseMarketingDTO>();
                string msg = "";
                // The current operator and branch are passed from the session context, not from
                // the request body.
                bool state = fxAS.ApproveSheet(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);
                // When the service returns false, its msg becomes the response message. When it
                // returns true, msg is not copied into the response.
                if (!state)
                {
                    res.success = false;
                    res.message = msg;
                    return res;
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
        /// 作废单子
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual BaseResponseDTO StopSheet([FromBody]JObject data)
        {
            // Input checks match ApproveSheet: data must be present and must hold an entity key.
            // This action carries no value-added filter attribute.
            BaseResponseDTO res = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                if (data["entity"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "entity");
                    return res;
                }
                VipRepurchaseMarketingDTO entity = data["entity"].ToObject<VipRepurchaseMarketingDTO>();
                string msg = "";
                // Voiding goes through the same session operator and branch as approval; the
                // outcome and message come from the service.
                bool state = fxAS.StopSheet(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);
                // A false result copies the service message into the response. On success the
                // response is returned without a message set here.
                if (!state)
                {
                    res.success = false;
                    res.message = msg;
                    return res;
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
        /// 获取优惠券类型列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<Application.Common.CouponTypeDTO> QueryCouponTypes([FromBody]JObject data)
        {
            // rows and page are required in the body even when loadAll is true, in which case both
            // are replaced by null before the call.
            GridResponseDTO<Application.Common.CouponTypeDTO> res = new GridResponseDTO<Application.Common.CouponTypeDTO>();
            try
            {
                #region 参数
                //data被序列化为Grid查询语句后是JSON格式的，下述参数与该JSON格式一一对应
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                int? rows = null, page = null;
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
                rows = data["rows"].ToObject<int?>();
                page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<Boolean>() : false;
                rows = loadAll ? (int?)null : rows;
                page = loadAll ? (int?)null : page;

                //查询条件
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                #endregion

                int totalCount = 0;
                // The area number, branch number and area-login flag come from the current
                // session, not from the body, and are passed straight to the service.
                List<Application.Common.CouponTypeDTO> rowsTmp = fxAS.QueryCouponTypes(query, page, rows, out totalCount, CurrentAreaNo, CurrentBranchNo, IsAreaLogin);

                // With loadAll the total is the row count, since the service's out count is
                // replaced. This runs before the null check, so a null list with loadAll throws
                // and is reported through the catch.
                if (loadAll)
                {
                    totalCount = rowsTmp.Count;
                }

                if (rowsTmp != null && rowsTmp.Count > 0)
                {
                    res.rows.AddRange(rowsTmp);
                }
                // total is assigned after the loadAll override. For example, loadAll with 37
                // returned types gives a total of 37, whatever the service's out count was.
                res.total = totalCount;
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
        /// 营销活动单导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO Export([FromBody]JObject data)
        {
            // gridFlag and columns must both be present. gridFlag is only checked for presence in
            // this method, and columns supplies the Excel column list.
            ExportResponseDTO res = new ExportResponseDTO();
            try
            {
                #region 参数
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

                //各项查询条件
                string filePath = string.Empty;
                string errMsg = string.Empty;

                // The columns key must deserialize into a list of ExcelColumn, or the conversion
                // throws and the catch reports it.
                List<ExcelColumn> columns = data["columns"].ToObject<List<ExcelColumn>>();
                var queryGridName = data["query"] != null ? data["query"].ToObject<string>() : string.Empty;

                // This dictionary stays empty when reportName is absent, and the export receives
                // it in that state.
                Dictionary<string, JToken> reportPropertys = new Dictionary<string, JToken>();
                if (data["reportName"] != null)
                {
                    // reportName is the only report property forwarded; other keys in data besides
                    // the filters are not passed to the export.
                    reportPropertys.Add("reportName", data["reportName"].ToObject<string>());
                }

                // CreateOrderByExpression sets descending through its out parameter, and both the
                // ordering and descending go to the service unchanged.
                bool? descending;
                // Export reuses the grid's sort and list filters, so the file holds the same rows
                // the list shows for the same request data.
                var orderByExpression = CreateOrderByExpression(data, out descending);
                List<System.Linq.Expressions.Expression<Func<VipRepurchaseMarketingDTO, bool>>> whereExpression = CreateQueryDTOWhereExpression(data);
                #endregion

                //导出excel
                var isExport = fxAS.Export(whereExpression, columns, reportPropertys, orderByExpression, descending, ref filePath, ref errMsg);
                // filePath and errMsg are filled by the service through ref. On failure the
                // response path is cleared and errMsg becomes the message.
                if (!isExport)
                {
                    res.success = false;
                    res.filePath = string.Empty;
                    res.message = errMsg;
                    return res;
                }

                // On success, the path produced by the service is returned to the caller.
                res.filePath = filePath;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
    }
}
