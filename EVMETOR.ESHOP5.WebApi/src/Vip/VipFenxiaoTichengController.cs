/*
 * Serves the REST endpoints for distribution commission plan master records, on top of a generic
 * base-info controller that is given the plan app service at construction and exposes it again as
 * fxAS. Request JSON is turned into filter expression lists for the DTO and entity queries. The
 * approve and stop endpoints parse an entity, pass it to the service with the current operator and
 * branch, and turn a false result into a failed response that carries the service's message. The
 * grid endpoints check required keys, map rows/page to page size and index, and fill a grid
 * response. Per-operator, per-menu settings are built once and then served from HttpRuntime.Cache.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using System.Web.Http;


namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 会员分销提成方案主表Rest服务
    /// </summary>
    public class VipFenxiaoTichengController : BaseInfoController<VipFenxiaoTichengDTO, VipFenxiaoTichengDetailDTO, t_vip_fa_plan_master>
    {
        GridCommonAppService _gridAS;
        ISysSettingService _sys;

        /// <summary>
        /// The cast holds because the constructor passes a VipFenxiaoTichengAppService to the base,
        /// which stores it as _dataAS.
        /// </summary>
        protected VipFenxiaoTichengAppService fxAS
        {
            get { return (VipFenxiaoTichengAppService)_dataAS; }
        }

        public VipFenxiaoTichengController()
            : base(new VipFenxiaoTichengAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }

        /// <summary>
        /// Builds the DTO filters from optional JSON keys. Each key that is present and non-blank
        /// adds one expression, and a missing key adds none, so an empty or null request returns an
        /// empty list.
        /// </summary>
        protected override List<Expression<Func<VipFenxiaoTichengDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var re = new List<Expression<Func<VipFenxiaoTichengDTO, bool>>>();
            // The date range is applied only when both ends are present; a lone beginDate or
            // endDate is ignored.
            if (data != null && data["beginDate"] != null && data["endDate"] != null)
            {
                var yyq = data["beginDate"].ToObject<DateTime>();
                // Passing the date through its short date string drops the time part. beginDate
                // becomes midnight and endDate becomes 23:59:59 of its day, so an endDate sent as
                // 14:20 still matches records stamped later that same day.
                DateTime beginDate = System.DateTime.Parse(yyq.ToShortDateString() + " 00:00:00");
                var fff = data["endDate"].ToObject<DateTime>();
                DateTime endDate = System.DateTime.Parse(fff.ToShortDateString() + " 23:59:59");

                re.Add(t => (t.oper_date >= beginDate && t.oper_date <= endDate));
            }

            if (data != null && data["plan_no"] != null)
            {
                string planNo = data["plan_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(planNo))
                {
                    // plan_no, plan_name and oper_id match as substrings here, unlike the exact
                    // plan_no match on the entity query below.
                    re.Add(t => t.plan_no.Contains(planNo));
                }
            }

            if (data != null && data["plan_name"] != null)
            {
                string name = data["plan_name"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    re.Add(t => t.plan_name.Contains(name));
                }
            }

            if (data != null && data["oper_id"] != null)
            {
                string name = data["oper_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    re.Add(t => t.oper_id.Contains(name));
                }
            }

            if (data != null && data["plan_status"] != null)
            {
                string type = data["plan_status"].ToObject<string>().Trim();
                // Upper-casing makes the status keyword case-insensitive. "ALL" and any
                // unrecognised value add no filter. TRUE means approved and not stopped, FALSE
                // means not approved, and STOP means stopped whatever the approval state.
                switch (type.ToUpper())
                {
                    case "ALL": break;
                    case "TRUE":
                        re.Add(t => t.approve_flag == "1" && t.stop_flag != "1");
                        break;
                    case "FALSE":
                        re.Add(t => t.approve_flag == "0");
                        break;
                    case "STOP":
                        re.Add(t => t.stop_flag == "1");
                        break;
                }
            }
            return re;
        }

        /// <summary>
        /// Adds to the base class's entity filters, not a fresh list, so the base conditions stay
        /// in force.
        /// </summary>
        protected override List<Expression<Func<t_vip_fa_plan_master, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            var re = base.CreateQueryEntityWhereExpression(data);
            if (data != null && data["plan_no"] != null)
            {
                string planNo = data["plan_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(planNo))
                {
                    // Exact equality, so the entity query targets the single plan named by
                    // plan_no.
                    re.Add(t => t.plan_no == planNo);
                }
            }
            return re;
        }

        #region Concession 定制化
        /// <summary>
        /// 查询单据明细
        /// </summary>
        [HttpPost]
        public virtual GridResponseDTO<VipFenxiaoTichengCodeDTO> LoadCodeDetail([FromBody] JObject data)
        {
            var re = new GridResponseDTO<VipFenxiaoTichengCodeDTO>();
            try
            {
                // The keys are checked in this order and only the first missing one is reported; a
                // key present with a JSON null value passes these checks.
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return re;
                }
                if (data["rows"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return re;
                }
                if (data["page"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return re;
                }
                if (data["plan_no"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "plan_no");
                    return re;
                }
                if (data["push_type"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "push_type");
                    return re;
                }

                int? pageSize = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();

                // loadAll overrides paging: the service gets null page index and size instead of
                // the requested rows/page.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    pageSize = null;
                    pageIndex = null;
                }

                string planNo;
                planNo = data["plan_no"].ToObject<string>();
                string pushType;
                pushType = data["push_type"].ToObject<string>();
                int total;
                // total comes from the service's out parameter and is returned even when no rows
                // come back.
                var models = fxAS.LoadCodeDetail(planNo, pushType, pageIndex, pageSize, out total);
                re.total = total;

                if (models != null && models.Any())
                {
                    re.rows.AddRange(models);
                }
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }
        #endregion

        /// <summary>
        /// 会员分销提成方案新增
        /// </summary>
        public override InsertResponseDTO<VipFenxiaoTichengDetailDTO> Insert(JObject data)
        {
            return base.Insert(data);
        }

        /// <summary>
        /// 会员分销提成方案审核
        /// </summary>
        [HttpPost]
        public virtual BaseResponseDTO ApproveSheet([FromBody] JObject data)
        {
            var re = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return re;
                }
                if (data["entity"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "entity");
                    return re;
                }

                var entity = data["entity"].ToObject<VipFenxiaoTichengDTO>();
                string msg = "";

                // The service reports failure by returning false and writing its reason into msg
                // through the ref parameter.
                var line = fxAS.ApproveSheet(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);

                // When the call succeeds, the response is returned as constructed, with nothing
                // set here.
                if (!line)
                {
                    re.success = false;
                    re.message = msg;
                    return re;
                }

                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }


        /// <summary>
        /// 会员分销提成方案作废
        /// </summary>
        [HttpPost]
        public virtual BaseResponseDTO StopSheet([FromBody] JObject data)
        {
            var re = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return re;
                }
                if (data["entity"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "entity");
                    return re;
                }

                var entity = data["entity"].ToObject<VipFenxiaoTichengDTO>();
                string msg = "";

                // Follows the same contract as ApproveSheet: false plus a message filled through
                // ref means failure.
                var line = fxAS.StopSheet(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);

                if (!line)
                {
                    re.success = false;
                    re.message = msg;
                    return re;
                }
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }


        #region Concession定制化商品查询_总找货
        /// <summary>
        /// Load商品查询
        /// </summary>
        [HttpPost]
        public virtual GridResponseDTO<POItemDTO> LoadSelectItems([FromBody] JObject data)
        {
            var re = new GridResponseDTO<POItemDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return re;
                }
                if (data["rows"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return re;
                }
                if (data["page"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return re;
                }
                if (data["id"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return re;
                }
                if (data["type"] == null)
                {
                    re.success = false;
                    re.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "type");
                    return re;
                }

                int? pageSize = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();

                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    pageSize = null;
                    pageIndex = null;
                }

                string id;
                id = data["id"].ToObject<string>();
                string type;
                // type names the calling module and id the record, and both go straight to
                // POAppService.LoadSelectItems.
                type = data["type"].ToObject<string>();//获取模块

                var branchNo = CurrentBranchNo;
                // branchNoParam holds the name of another request key, and that key's value
                // replaces the current branch. For example, branchNoParam "d_branch_no" with
                // d_branch_no "002" queries branch 002. Without branchNoParam, the logged-in
                // branch is used.
                var branchNoParam = data["branchNoParam"] != null ? data["branchNoParam"].ToObject<string>() : "";
                if (!string.IsNullOrEmpty(branchNoParam))
                {
                    branchNo = data[branchNoParam].ToObject<string>();
                }


                //查询参数
                var param = CreateQueryParamDic(data);
                var poAS = new POAppService();
                int total;
                var models = poAS.LoadSelectItems(type, id, branchNo, param, CurrentOperId, CurrentBranchNo, pageIndex, pageSize, out total, "Standard");


                // When loading everything there is no paging, so the count of returned rows is
                // used as the total.
                if (loadAll)
                {
                    total = models.Count;
                }

                // total is copied to the response only when rows were found; otherwise the
                // response keeps its default total.
                if (models != null && models.Count > 0)
                {
                    re.rows.AddRange(models);
                    re.total = total;
                }

                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }
        #endregion

        [HttpPost]
        public override JObject LoadSystemSetting([FromBody]JObject data)
        {
            // The cache key is per operator, plus the menu id when one is sent, because the
            // operation-right flags below depend on the menu.
            string systemSettingCacheName = "SystemSetting_" + CurrentOperId;

            if (data != null && data["menuId"] != null)
            {
                systemSettingCacheName = systemSettingCacheName + "_" + data["menuId"].ToString();
            }

            // A cache hit returns the stored object as is, so changes to formats or rights show up
            // only after the entry expires.
            var testCache = HttpRuntime.Cache.Get(systemSettingCacheName);
            if (testCache == null)
            {
                var result = new JObject();
                result.Add(new JProperty("qtyFormat", BaseAS.QtyFormat));
                result.Add(new JProperty("priceFormat", BaseAS.PriceFormat));
                result.Add(new JProperty("amountFormat", BaseAS.AmountFormat));
                result.Add(new JProperty("dateFormat", BaseAS.DateFormat));
                result.Add(new JProperty("rateFormat", BaseAS.RateFormat));
                result.Add(new JProperty("currentOperId", CurrentOperId));
                result.Add(new JProperty("currentOperName", CurrentOperName));
                result.Add(new JProperty("currentBranchNo", CurrentBranchNo));
                result.Add(new JProperty("currentBranchName", CurrentBranchName));
                result.Add(new JProperty("customerName", BaseAS.CustomerName));
                result.Add(new JProperty("customerAddress", BaseAS.CustomerAddress));
                result.Add(new JProperty("printDemoUse", BaseAS.PrintDemoUse));
                result.Add(new JProperty("isDemo", IsDemo));
                result.Add(new JProperty("isNoneDog", IsNoneDog));
                result.Add(new JProperty("tradeVersions", BaseAS.TradeVersions));
                result.Add(new JProperty("IsSupVisible", CurrentBranchSupVisible));
                result.Add(new JProperty("LockKey",
                                         GlobalContext.Gvar == null ? "" : GlobalContext.Gvar.LockKey));


                bool isAccessable = false;
                var checkAccess = new AccessAuthorization();
                isAccessable = checkAccess.IsAccessible();
                // isMarking is false only when the access check fails and the system is not in
                // demo mode; otherwise it is true.
                if (!isAccessable && IsDemo == false)
                {
                    result.Add(new JProperty("isMarking", false));
                }
                else
                {
                    result.Add(new JProperty("isMarking", true));
                }


                bool isWeb = false;
                var getVaFuncRight = new AccessAuthorization();
                isWeb = getVaFuncRight.IsAccessible("vafunc_20");
                // isWeb is true when the site check passes, when vafunc_20 is accessible, or in
                // demo mode, and false otherwise.
                if (getVaFuncRight.IsWebSiteFromEvmetorDemo())
                {
                    result.Add(new JProperty("isWeb", true));
                }
                else if (isWeb || IsDemo)
                {
                    result.Add(new JProperty("isWeb", true));
                }
                else
                {
                    result.Add(new JProperty("isWeb", false));
                }
                #region 操作权限
                // The rights flags are added only when menuId is present, the same condition that
                // adds the menu id to the cache key, so cached objects with and without rights
                // never share a key.
                if (data != null && data["menuId"] != null)
                {
                    var menuIds = data["menuId"].ToObject<string>();
                    var oper = BaseAS.GetOperationRight(menuIds, CurrentOperId, CurrentBranchTradeType);
                    result.Add(new JProperty("edit", oper.editGrant));
                    result.Add(new JProperty("setting", oper.settingGrant));
                    result.Add(new JProperty("print", oper.printGrant));
                    result.Add(new JProperty("export", oper.exportGrant));
                    result.Add(new JProperty("approve", oper.approveGrant));
                    result.Add(new JProperty("printSetGrant", oper.printSetGrant));
                    result.Add(new JProperty("delete", oper.deleteGrant));
                    result.Add(new JProperty("stop", oper.stopSheet));
                }
                #endregion

                #region 构建扫描设置参数
                // Runs after all the fixed properties are set, so whatever it puts on result is
                // cached along with them.
                BuildSystemSetting(result);
                #endregion

                // The sliding expiration is 15 minutes with no absolute expiry, so the entry lives
                // as long as it is read at least every 15 minutes. Cache.Add leaves an existing
                // entry under the same key in place.
                HttpRuntime.Cache.Add(systemSettingCacheName, result, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 0, 15, 0),
                System.Web.Caching.CacheItemPriority.Normal, null);
                return result;
            }
            else
            {
                return testCache as JObject;
            }
        }

    }
}
