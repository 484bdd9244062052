/*
 * Exposes HTTP endpoints for VIP plan records held as VipLsPlanMasterDTO. It adds create, edit,
 * delete, single lookup, approve and stop actions to the grid, print, export and summary endpoints
 * inherited from BaseReportController. Each write action validates the JSON body, converts it to
 * DTOs and builds a parameter dictionary with CreateQueryParamDic, then passes both to
 * LsPlanAppService. The service reports failure by returning null or false and filling an error
 * string passed by ref. In the actions written here, validation failures and caught exceptions
 * come back as a response with success false and a message instead of an HTTP error.
 * QueryCouponTypes returns a paged or full list of coupon types for a dropdown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class LsPlanController : BaseReportController<VipLsPlanMasterDTO>
    {
        /// <summary>
        /// Passes a new LsPlanAppService to the base; the AppService property below casts BaseAS
        /// back to that type.
        /// </summary>
        public LsPlanController()
            : base(new LsPlanAppService())
        {
        }

        /// <summary>
        /// The cast holds only while the constructor supplies an LsPlanAppService; a different
        /// service type there would throw InvalidCastException on the first action that uses
        /// AppService.
        /// </summary>
        private LsPlanAppService AppService { get => (LsPlanAppService)this.BaseAS; }

        /// <summary>
        /// Adds nothing to the base settings. This override and the four below it forward
        /// unchanged, so grid query, print, export and summary follow the BaseReportController
        /// flow.
        /// </summary>
        protected override void BuildSystemSetting(JObject setting)
        {
            base.BuildSystemSetting(setting);
        }

        public override GridResponseDTO<VipLsPlanMasterDTO> Query(JObject data)
        {
            return base.Query(data);
        }

        public override QueryListResponseDTO<VipLsPlanMasterDTO> QueryPrintData(JObject data)
        {
            return base.QueryPrintData(data);
        }

        public override ExportResponseDTO Export(JObject data)
        {
            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            return base.CreateReportSum(data);
        }

        [HttpPost]
        public QueryOneResponseDTO<VipLsPlanMasterDTO> Insert([FromBody]JObject data)
        {
            QueryOneResponseDTO<VipLsPlanMasterDTO> result = new QueryOneResponseDTO<VipLsPlanMasterDTO>();

            try
            {
                // Both presence checks return before any conversion, so a body without plan_no
                // never reaches the service; ArgNull is formatted with the name of the missing
                // field.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                // Only presence is checked. A plan_no that is sent as an empty string or as JSON
                // null is a non-null token, so it passes this check.
                if (data["plan_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "plan_no");
                    return result;
                }

                // The whole body is mapped onto the DTO, so any other master fields the client
                // sends travel with plan_no; the same body also feeds the parameter dictionary
                // built next.
                VipLsPlanMasterDTO data1 = data.ToObject<VipLsPlanMasterDTO>();

                Dictionary<string, Object> param = this.CreateQueryParamDic(data);

                string errMsg = string.Empty;

                // success is set true before the call so that a non-null result needs no further
                // assignment; a null result sets it back to false and returns the errMsg the
                // service filled by ref.
                result.success = true;
                // Insert receives the current operator id and branch number; Modify below receives
                // only the branch.
                result.data = this.AppService.Insert(data1, param, this.CurrentOperId, this.CurrentBranchNo, ref errMsg);
                if (result.data == null)
                {
                    result.success = false;
                    result.message = errMsg;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed conversion of the body to the DTO, becomes a
                // failed response carrying the exception text.
                result.success = false;
                result.message = ex.Message;
                return result;
            }

            return result;

        }

        [HttpPost]
        public QueryOneResponseDTO<VipLsPlanMasterDTO> Modify([FromBody]JObject data)
        {
            QueryOneResponseDTO<VipLsPlanMasterDTO> result = new QueryOneResponseDTO<VipLsPlanMasterDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["plan_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "plan_no");
                    return result;
                }

                // Validation, conversion and error handling follow Insert step for step; only the
                // service call differs.
                VipLsPlanMasterDTO data1 = data.ToObject<VipLsPlanMasterDTO>();

                Dictionary<string, Object> param = this.CreateQueryParamDic(data);

                string errMsg = string.Empty;

                result.success = true;
                // The service returns the updated DTO, or null with errMsg set, which the lines
                // below turn into a failed response.
                result.data = this.AppService.Modify(data1, param, this.CurrentBranchNo, ref errMsg);
                if (result.data == null)
                {
                    result.success = false;
                    result.message = errMsg;
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

            return result;

        }

        [HttpPost]
        public DeleteResponseDTO Delete([FromBody]JObject data)
        {
            DeleteResponseDTO result = new DeleteResponseDTO();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                // Deletion works on a batch: the body must hold a rows array of plan DTOs, so a
                // body that has only plan_no is rejected here.
                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }

                // An empty rows array passes the null check and reaches the service as an empty
                // list; it is not rejected at this level.
                List<VipLsPlanMasterDTO> dataList = data["rows"].ToObject<List<VipLsPlanMasterDTO>>();

                Dictionary<string, Object> param = this.CreateQueryParamDic(data);

                string errMsg = string.Empty;

                result.success = true;
                // Delete returns a bool, so the response carries only success and message and no
                // record data. No operator or branch is passed here.
                bool success = this.AppService.Delete(dataList, param, ref errMsg);
                if (!success)
                {
                    result.success = false;
                    result.message = errMsg;
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

            return result;

        }


        public QueryOneResponseDTO<VipLsPlanMasterDTO> QueryById([FromBody]JObject data)
        {
            QueryOneResponseDTO<VipLsPlanMasterDTO> result = new QueryOneResponseDTO<VipLsPlanMasterDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["plan_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "plan_no");
                    return result;
                }

                // plan_no was checked above, so id is the client value converted to a string. A
                // null return from QueryById is reported as a failure with errMsg.
                string id = data["plan_no"] != null ? data["plan_no"].ToObject<string>() : "";

                Dictionary<string, Object> param = this.CreateQueryParamDic(data);

                string errMsg = string.Empty;

                result.success = true;
                result.data = this.AppService.QueryById(id, param, ref errMsg);
                if (result.data == null)
                {
                    result.success = false;
                    result.message = errMsg;
                    return result;
                }

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

            return result;

        }

        [HttpPost]
        public QueryListResponseDTO<VipLsPlanMasterDTO> Approve([FromBody]JObject data)
        {
            // The response is typed as a list response, but only success and message are filled
            // here; no rows are added.
            QueryListResponseDTO<VipLsPlanMasterDTO> result = new QueryListResponseDTO<VipLsPlanMasterDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }

                // Like Delete, Approve works on a rows list. The operator id and branch number are
                // passed alongside the list and the parameter dictionary.
                List<VipLsPlanMasterDTO> dataList = data["rows"].ToObject<List<VipLsPlanMasterDTO>>();

                Dictionary<string, Object> param = this.CreateQueryParamDic(data);

                string errMsg = string.Empty;

                result.success = true;
                bool success = this.AppService.Approve(dataList, param, CurrentOperId, CurrentBranchNo, ref errMsg);
                if (!success)
                {
                    result.success = false;
                    result.message = errMsg;
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

            return result;

        }

        [HttpPost]
        public QueryListResponseDTO<VipLsPlanMasterDTO> Stop([FromBody]JObject data)
        {
            // Mirrors Approve in validation, conversion and error handling and differs only in
            // calling AppService.Stop; its list response likewise carries no rows.
            QueryListResponseDTO<VipLsPlanMasterDTO> result = new QueryListResponseDTO<VipLsPlanMasterDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }

                List<VipLsPlanMasterDTO> dataList = data["rows"].ToObject<List<VipLsPlanMasterDTO>>();

                Dictionary<string, Object> param = this.CreateQueryParamDic(data);

                string errMsg = string.Empty;

                result.success = true;
                bool success = this.AppService.Stop(dataList, param, CurrentOperId, CurrentBranchNo, ref errMsg);
                if (!success)
                {
                    result.success = false;
                    result.message = errMsg;
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

            return result;

        }


        #region 公共方法

        /// <summary>
        /// 查询券种下拉列表（分页）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CouponTypeDTO> QueryCouponTypes([FromBody]JObject data)
        {
            // The argument checks sit outside the try block. They only read properties and return
            // early, so rows and page are required even when loadAll is true.
            GridResponseDTO<CouponTypeDTO> result = new GridResponseDTO<CouponTypeDTO>();

            // 检查参数
            if (data == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "data");
                return result;
            }

            if (data["rows"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "rows");
                return result;
            }

            if (data["page"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "page");
                return result;
            }

            try
            {
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool _loadAll = false;
                if (data["loadAll"] != null)
                {
                    _loadAll = data["loadAll"].ToObject<bool>();
                }
                // status_flag defaults to false when absent and is passed to the service as its
                // last argument.
                bool _status = false;
                if (data["status_flag"] != null)
                {
                    _status = data["status_flag"].ToObject<bool>();
                }
                // loadAll clears both paging values so the service is asked for every row;
                // otherwise the rows and page values read above are read again unchanged.
                if (_loadAll)
                {
                    rows = null;
                    page = null;
                }
                else
                {
                    rows = data["rows"].ToObject<int?>();
                    page = data["page"].ToObject<int?>();
                }
                // A missing query becomes an empty string rather than null before it reaches the
                // service.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                int total = 0;

                // total comes back through out. The area number, branch number and IsAreaLogin
                // come from the base controller and are passed along with the paging values.
                var list = this.AppService.QueryCouponTypes(query, page, rows, out total, this.CurrentAreaNo, CurrentBranchNo, IsAreaLogin, _status);
                // With loadAll, the out total is replaced by the list length. For example, 37
                // returned types give total 37, matching the rows sent back.
                if (_loadAll)
                {
                    total = list.Count;
                }
                // Rows are appended only when the service returned at least one item.
                if (list != null && list.Count > 0)
                {
                    result.rows.AddRange(list);
                }

                result.total = total;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

        }

        #endregion
    }
}
