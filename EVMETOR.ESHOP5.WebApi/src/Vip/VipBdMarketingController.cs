/*
 * Serves the HTTP endpoints for VIP marketing plans. Each endpoint reads a JSON body, checks its
 * required keys, turns the remaining fields into filter expressions or DTOs and hands them to the
 * VipBdMarketingAppService given to the base class. Grid loading and inserting run in the base
 * controller, which this class extends by overriding the DTO and entity filter builders. Export,
 * coupon detail, approval, stopping and coupon-type queries call the service directly through
 * fxAS. The endpoints that have their own bodies catch every exception and return its message with
 * success set to false, so they never propagate it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class VipBdMarketingController : BaseInfoController<VipBdMarketingDTO, VipBdMarketingDetailDTO, t_vip_bd_plan_master>
    {
        GridCommonAppService _gridAS;
        SysSettingService _sys;

        /// <summary>
        /// Casts the base class's service back to its concrete type. The cast only holds because
        /// the constructor passes a VipBdMarketingAppService; passing any other service type would
        /// make every fxAS call throw InvalidCastException.
        /// </summary>
        protected VipBdMarketingAppService fxAS { get => (VipBdMarketingAppService)_dataAS; }

        /// <summary>
        /// The service created here is the one fxAS later reads back through _dataAS, so its type
        /// must stay VipBdMarketingAppService.
        /// </summary>
        public VipBdMarketingController() : base(new VipBdMarketingAppService()) {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual ExportResponseDTO Export([FromBody]JObject data)
        {
            // The success path never sets success itself, so a successful export relies on the
            // DTO's default value together with the filePath set below.
            ExportResponseDTO result = new ExportResponseDTO();
            try
            {
                // The keys data, gridFlag and columns are checked in that order, and the first
                // missing one returns at once with Message.ArgNull formatted with that key's name.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["gridFlag"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridFlag");
                    return result;
                }

                if (data["columns"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "columns");
                    return result;
                }

                string filePath = string.Empty;
                string resultMsg = string.Empty;

                #region 数据
                // Columns are deserialized into the Excel column layout the service writes; a
                // value that is not an array of columns throws and is reported by the catch below.
                List<ExcelColumn> columns = data["columns"].ToObject<List<ExcelColumn>>();
                string query = null;
                if (data["query"] != null)
                    query = data["query"].ToObject<string>();

                // Only an optional reportName is forwarded to the export, under the same key.
                Dictionary<string, JToken> param = new Dictionary<string, JToken>();
                if (data["reportName"] != null)
                    param.Add("reportName", data["reportName"].ToObject<string>());

                bool? desc = null;
                // The sort expression and its direction come from the same body; desc is filled as
                // an out value and both go unchanged into Export.
                Expression<Func<VipBdMarketingDTO, object>> orderByExpr = CreateOrderByExpression(data, out desc);
                #endregion

                // Uses the DTO filter builder overridden below, so the export is filtered by the
                // same date, number, name, operator and status keys.
                List<Expression<Func<VipBdMarketingDTO, bool>>> listExpression = CreateQueryDTOWhereExpression(data);
                
                // filePath and resultMsg are filled by the service through ref. On failure
                // filePath is blanked and the service's message becomes the response message.
                bool ok = fxAS.Export(listExpression, columns, param, orderByExpr, desc, ref filePath, ref resultMsg);
                if (!ok)
                {
                    result.success = false;
                    result.filePath = string.Empty;
                    result.message = resultMsg;
                    return result;
                }

                result.filePath = filePath;

                return result;
            }
            catch (Exception ex)
            {
                // Deserialization failures (for example a bad columns or date value) and service
                // exceptions all end here.
                result.success = false;
                result.message = ex.Message;
                return result;
            }

        }

        /// <summary>
        /// 页加载
        /// </summary>
        /// <param name="data">参数 rows:页行数，page:页数</param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<VipBdMarketingDTO> LoadData(JObject data)
        {
            // Adds only the value-added filter attribute; paging and querying are left to the base
            // implementation.
            return base.LoadData(data);
        }

        /// <summary>
        /// Each present, non-blank key adds one predicate over the DTO. A null body, or a body with
        /// none of these keys, yields an empty list.
        /// </summary>
        protected override List<Expression<Func<VipBdMarketingDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var listExpression = new List<Expression<Func<VipBdMarketingDTO, bool>>>();

            //操作日期
            if (data != null && data["beginDate"] != null && data["endDate"] != null)
            {
                // Both beginDate and endDate must be present; with only one of them no date filter
                // is added. Each is widened to a whole day, so a begin at 14:20 becomes 00:00:00
                // of that day and an end at 09:00 becomes 23:59:59 of its day. The round trip
                // through ToShortDateString and Parse uses the current culture's short date
                // format.
                DateTime beginDate = data["beginDate"].ToObject<DateTime>();
                beginDate = DateTime.Parse(beginDate.ToShortDateString() + " 00:00:00");

                DateTime endDate = data["endDate"].ToObject<DateTime>();
                endDate = DateTime.Parse(endDate.ToShortDateString() + " 23:59:59");

                // The range includes both ends, and a time after 23:59:59 within that last second
                // falls outside it.
                listExpression.Add(t => t.oper_date >= beginDate && t.oper_date <= endDate);
            }

            //方案编号
            if (data != null && data["plan_no"] != null)
            {
                // Trimming first means whitespace-only input adds no filter; Contains gives a
                // substring match, so "01" matches any plan number containing it.
                var plan_no = data["plan_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(plan_no))
                {
                    listExpression.Add(t => t.plan_no.Contains(plan_no));
                }
            }

            //方案名称
            if (data != null && data["plan_name"] != null)
            {
                var plan_name = data["plan_name"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(plan_name))
                {
                    listExpression.Add(t => t.plan_name.Contains(plan_name));
                }
            }

            //制单人
            if (data != null && data["oper_id"] != null)
            {
                var oper_id = data["oper_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(oper_id))
                {
                    listExpression.Add(t => t.oper_id.Contains(oper_id));
                }
            }

            //是否审核
            if (data != null && data["plan_status"] != null)
            {
                var plan_status = data["plan_status"].ToObject<string>().Trim();
                // ToUpper makes the status match case-insensitive. ALL and any unknown value add
                // nothing. TRUE means approved and not stopped, FALSE only checks approve_flag
                // "0", and STOP matches stop_flag "1" whatever the approval state.
                switch (plan_status.ToUpper())
                {
                    case "ALL": break;
                    case "TRUE": listExpression.Add(t => t.approve_flag == "1" && t.stop_flag != "1");break;
                    case "FALSE": listExpression.Add(t => t.approve_flag == "0");break;
                    case "STOP": listExpression.Add(t => t.stop_flag == "1");break;
                    default: break;
                }
            }

            return listExpression;

        }

        /// <summary>
        /// Starts from the base's entity filters and adds an exact plan_no match, unlike the
        /// substring match used for the DTO filter above.
        /// </summary>
        protected override List<Expression<Func<t_vip_bd_plan_master, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            var listExpression = base.CreateQueryEntityWhereExpression(data);

            //活动编号
            if (data != null && data["plan_no"] != null)
            {
                var planNo = data["plan_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(planNo))
                {
                    listExpression.Add(t => t.plan_no == planNo);
                }
            }

            return listExpression;
        }

        ///<summary>
        ///查询优惠券明细
        ///</summary>
        ///<param name="data" type="JObject">{plan_no:"方案单号",page:"页索引",rows:"每页记录数"}</param>
        ///<returns type="GridResponseDTO"> </returns>
        [HttpPost]
        public virtual GridResponseDTO<VipBdMarketingCertDTO> LoadCertDetail([FromBody]JObject data)
        {
            // rows, page and plan_no are all required, even when loadAll later discards the paging
            // values.
            GridResponseDTO<VipBdMarketingCertDTO> resultJson = new GridResponseDTO<VipBdMarketingCertDTO>();

            try
            {
                #region 检查参数
                if (data == null)
                {
                    resultJson.success = false;
                    resultJson.message = string.Format(Message.ArgNull, "data");
                    return resultJson;
                }

                if (data["rows"] == null)
                {
                    resultJson.success = false;
                    resultJson.message = string.Format(Message.ArgNull, "rows");
                    return resultJson;
                }

                if (data["page"] == null)
                {
                    resultJson.success = false;
                    resultJson.message = string.Format(Message.ArgNull, "page");
                    return resultJson;
                }

                if (data["plan_no"] == null)
                {
                    resultJson.success = false;
                    resultJson.message = string.Format(Message.ArgNull, "plan_no");
                    return resultJson;
                }

                //接收参数
                int? maxRows = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();
                // loadAll is optional and defaults to false; when true, both paging values are set
                // to null before the service call.
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();

                if (loadAll)
                {
                    maxRows = null;
                    pageIndex = null;
                }
                #endregion

                string planNo = data["plan_no"].ToObject<string>();

                int totalRecords = 0;
                // totalRecords comes back from the service as an out value and becomes total
                // whether or not any rows are returned; a null or empty list leaves rows empty.
                List<VipBdMarketingCertDTO> rows = this.fxAS.LoadCodeDetail(planNo,   pageIndex, maxRows, out totalRecords);
                resultJson.total = totalRecords;

                if (rows != null && rows.Any())
                {
                    resultJson.rows.AddRange(rows);
                }

                return resultJson;
            }
            catch (Exception ex)
            {
                resultJson.success = false;
                resultJson.message = ex.Message;
                return resultJson;
            }
        }

        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override InsertResponseDTO<VipBdMarketingDetailDTO> Insert(JObject data)
        {
            // Adds only the value-added filter attribute; the insert itself is done by the base.
            return base.Insert(data);
        }


        ///<summary>
        ///审核单
        ///</summary>
        ///<param name="data" type="JObject">{entity:{单头信息}}</param>
        ///<returns type="BaseResponseDTO"> </returns>
        [HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public virtual BaseResponseDTO ApproveSheet([FromBody]JObject data)
        {
            // The body must have an entity key, and its value is deserialized into the plan DTO.
            BaseResponseDTO result = new BaseResponseDTO();
            try
            {
                #region 检查参数
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["entity"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "entity");
                    return result;
                }
                #endregion

                var entity = data["entity"].ToObject<VipBdMarketingDTO>();

                string msg = "";
                // The current operator and branch come from the controller base and go to the
                // service with the plan. A false result returns the service's msg as the response
                // message.
                bool ok = fxAS.ApproveSheet(entity, CurrentOperId, CurrentOperName,
                    CurrentBranchNo, CurrentBranchName, ref msg);
                if (!ok)
                {
                    result.success = false;
                    result.message = msg;
                    return result;
                }


                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }


        ///<summary>
        ///停用方案单
        ///</summary>
        ///<param name="data" type="JObject">{entity:{单头信息}}</param>
        ///<returns type="BaseResponseDTO"> </returns>
        [HttpPost]
        public virtual BaseResponseDTO StopSheet([FromBody]JObject data)
        {
            // Follows the same steps as ApproveSheet, except that it calls StopSheet and carries
            // no value-added filter attribute.
            BaseResponseDTO result = new BaseResponseDTO();
            try
            {
                #region 检查参数
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["entity"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "entity");
                    return result;
                }
                #endregion

                var entity = data["entity"].ToObject<VipBdMarketingDTO>();

                string msg = "";
                // As with approval, the service reports failure through its return value and msg
                // instead of throwing.
                bool ok = fxAS.StopSheet(entity, CurrentOperId, CurrentOperName,
                    CurrentBranchNo, CurrentBranchName, ref msg);
                if (!ok)
                {
                    result.success = false;
                    result.message = msg;
                    return result;
                }


                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        ///<summary>
        ///加载优惠卷类型列表
        ///</summary>
        ///<param name="data" type="string">{"rows":"20","page":"1"}</param>
        ///<returns type="GridResponseDTO&lt;CouponTypeDTO&gt;"> </returns>
        [HttpPost]
        public GridResponseDTO<CouponTypeDTO> QueryCouponTypes([FromBody]JObject data)
        {
            // rows and page are required; loadAll, when true, nulls both so the service gets no
            // paging values.
            GridResponseDTO<CouponTypeDTO> resultJson = new GridResponseDTO<CouponTypeDTO>();
            try
            {
                #region 检查参数
                if (data == null)
                {
                    resultJson.success = false;
                    resultJson.message = string.Format(Message.ArgNull, "data");
                    return resultJson;
                }

                if (data["rows"] == null)
                {
                    resultJson.success = false;
                    resultJson.message = string.Format(Message.ArgNull, "rows");
                    return resultJson;
                }

                if (data["page"] == null)
                {
                    resultJson.success = false;
                    resultJson.message = string.Format(Message.ArgNull, "page");
                    return resultJson;
                }
                //接收参数
                int? maxRows = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();

                if(loadAll)
                {
                    maxRows = null;
                    pageIndex = null;
                }
                #endregion

                // A missing query becomes an empty string rather than null.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                int totalRecords = 0;
                //优惠卷类型数据
                List<CouponTypeDTO> coupontypes = this.fxAS.QueryCouponTypes(query, pageIndex, maxRows, out totalRecords, CurrentAreaNo, CurrentBranchNo, IsAreaLogin);
                // With loadAll the service's out count is replaced by the number of rows returned,
                // so 37 returned rows give a total of 37.
                if(loadAll)
                {
                    totalRecords = coupontypes.Count;
                }


                if (coupontypes != null && coupontypes.Count > 0)
                {
                    resultJson.rows.AddRange(coupontypes);
                }
                // total is set after the rows in both cases, so it is either the service's count
                // or the overwritten loadAll count.
                resultJson.total = totalRecords;

                return resultJson;
            }
            catch (Exception e)
            {

                resultJson.success = false;
                resultJson.message = e.Message;
                return resultJson;
            }
        }

    }
}
