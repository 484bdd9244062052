/*
 * Serves the salesperson plan screens over Web API on top of a generic base controller that works
 * on plan DTOs, detail DTOs and the t_vip_saleman_plan entity. The two filter overrides turn
 * request JSON into lists of predicates, one list for the DTO query and one for the entity query.
 * The DTO list also limits rows by the current operator's branch. The POST actions check the
 * required JSON keys, pass the values to SaleManPlanAppService and wrap its result in a response
 * DTO with a success flag and message. Each action returns a missing key, a service failure or a
 * thrown exception as success=false with text instead of throwing.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Web.Http;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class SaleManPlanController : BaseInfoController<SaleManPlanDTO, SaleManPlanDetailDTO, t_vip_saleman_plan>
    {
        private GridCommonAppService _gridAS;
        private SysSettingService _sys;
        public SaleManPlanController()
            : base(new SaleManPlanAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
        }

        /// <summary>
        /// Gives typed access to the service passed to the base constructor, so the cast depends on
        /// the base keeping that same SaleManPlanAppService in _dataAS.
        /// </summary>
        public SaleManPlanAppService _appSrv
        {
            get
            {
                return (SaleManPlanAppService)_dataAS;
            }
        }

        /// <summary>
        /// Grid loading itself is done entirely by the base; this override only adds the
        /// value-added filter attribute to the action.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<SaleManPlanDTO> LoadData(JObject data)
        {
            return base.LoadData(data);
        }

        /// <summary>
        /// Each expression added here is one more condition a plan row must satisfy. An empty list
        /// puts no restriction on the rows.
        /// </summary>
        protected override List<Expression<Func<SaleManPlanDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var where = new List<Expression<Func<SaleManPlanDTO, bool>>>();
            // A branch value of " 01 " is trimmed to "01" and matches any branch_no containing it,
            // such as "0102". It is a substring match, not an equality test.
            if (data != null && data["branch_no"] != null)
            {
                // ToObject<string> on a JSON null gives null, which is treated here as a blank
                // filter.
                var branchNo = (data["branch_no"].ToObject<string>() ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    where.Add(t => t.branch_no.Contains(branchNo));
                }
            }
            if (data != null && data["sale_man"] != null)
            {
                // The salesperson filter uses the same null-to-blank handling as the branch filter
                // but compares sale_id for exact equality.
                var saleId = (data["sale_man"].ToObject<string>() ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(saleId))
                {
                    where.Add(t => t.sale_id == saleId);
                }
            }
            // Branch scoping is skipped entirely for operator id "1001". Every other operator goes
            // through the league or non-league rules below.
            if (CurrentOperId != "1001")
            {
                var gv = GlobalContext.Gvar;
                EvmetorRepository db = new EvmetorRepository();
                if (gv.IsBranchLeague)
                {

                    // In league mode a branch restriction is added only when the global
                    // BranchHeader is "0000". With any other header value, no branch condition is
                    // added here.
                    if (gv.BranchHeader == "0000")
                    {

                        //联盟总店的各个子条线
                        var childBranches = db.t_bd_branch_info.Where(b => b.branch_header.Equals(CurrentBranchNo) || b.branch_no.Equals(CurrentBranchNo)).Select(b => b.branch_no).ToList();
                        where.Add(t => childBranches.Contains(t.branch_no));
                    }
                }
                else
                {
                    // Outside league mode only branch "0000" gets a condition. Any other current
                    // branch gets no branch filter from this method.
                    if (CurrentBranchNo == "0000")
                    {
                        // Rows from branches with trade_type "1", or trade_type "3" under a header
                        // other than "0000", are excluded. Rows from all remaining branches stay
                        // visible.
                        var noChildBranches = db.t_bd_branch_info.Where(b => b.trade_type == "1" || (b.trade_type == "3" && b.branch_header != "0000")).Select(b => b.branch_no).ToList<string>();
                        where.Add(t => !noChildBranches.Contains(t.branch_no));
                    }
                }
            }
            return where;
        }

        /// <summary>
        /// Starts from the base's entity predicates and adds an exact sale_id match only when a
        /// non-blank sale_id is sent.
        /// </summary>
        protected override List<Expression<Func<t_vip_saleman_plan, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            var where = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["sale_id"] != null)
            {
                var saleId = data["sale_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(saleId))
                {
                    where.Add(t => t.sale_id == saleId);
                }
            }
            return where;
        }

        #region 个性化方法

        /// <summary>
        /// 验证营业员并获取营业员所属条线和管理区
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public QueryOneResponseDTO<SimpleBranchDTO> ValidSaleManAndGetBranch([FromBody] JObject data)
        {
            var result = new QueryOneResponseDTO<SimpleBranchDTO>();

            try
            {
                // The request is rejected before any lookup when the body or sale_id is missing.
                // only_branch is optional and defaults to false.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["sale_id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sale_id");
                    return result;
                }
                var saleId = data["sale_id"].ToObject<string>().Trim();
                var onlyBranch = false;
                if (data["only_branch"] != null)
                {
                    onlyBranch = data["only_branch"].ToObject<bool>();
                }

                // The call uses its own service instance, and the service reports why validation
                // failed through the msg out parameter.
                var appSrv = new SaleManPlanAppService();
                string msg;
                var dto = appSrv.ValidSaleManAndGetBranch(saleId, out msg, onlyBranch);
                // A null DTO means the salesperson did not validate, and the service's msg becomes
                // the response message.
                if (dto == null)
                {
                    result.success = false;
                    result.message = msg;
                    return result;
                }
                result.data = dto;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public InsertResponseDTO<SaleManDeductDTO> InsertData([FromBody] JObject data)
        {
            var result = new InsertResponseDTO<SaleManDeductDTO>();
            try
            {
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
                var entity = data["entity"].ToObject<SaleManDeductDTO>();

                var msg = "";
                // The service reports failure by returning null and writing the reason into msg
                // through ref.
                var dto = _appSrv.Insert(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);
                if (dto == null)
                {
                    result.success = false;
                    result.message = msg;
                    return result;
                }
                result.Data = dto;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public ModifyResponseDTO<SaleManDeductDTO> ModifyData([FromBody]JObject data)
        {
            var result = new ModifyResponseDTO<SaleManDeductDTO>();

            try
            {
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
                var entity = data["entity"].ToObject<SaleManDeductDTO>();

                var msg = "";
                // A null return means the change was refused, and msg carries the reason.
                var dto = _appSrv.Modify(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);
                if (dto == null)
                {
                    result.success = false;
                    result.message = msg;
                    return result;
                }
                result.Data = dto;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Loads the deduction settings of one salesperson into a grid response.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<SaleManDeductSetDTO> LoadSaleManDeductSetBySaleId([FromBody]JObject data)
        {
            var result = new GridResponseDTO<SaleManDeductSetDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["sale_id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sale_id");
                    return result;
                }
                if (data["loadAll"] != null)
                {
                    var loadAll = data["loadAll"].ToObject<bool>();
                }

                int total;
                var saleId = data["sale_id"].ToObject<string>();
                // total comes from the service's out parameter and is copied to the response even
                // when no rows come back.
                var list = _appSrv.LoadSaleManDeductSet(saleId, out total);
                result.total = total;
                // Rows are added only when the list is non-null and non-empty, so an empty result
                // leaves rows as the response created them.
                if (list != null && list.Any())
                {
                    result.rows.AddRange(list);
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


        [HttpPost]
        public GridResponseDTO<SaleManDeductDetailDTO> LoadSaleManDeductDetailBySaleMan([FromBody]JObject data)
        {
            var result = new GridResponseDTO<SaleManDeductDetailDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["sale_id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sale_id");
                    return result;
                }
                if (data["loadAll"] != null)
                {
                    var loadAll = data["loadAll"].ToObject<bool>();
                }

                int total;
                var saleId = data["sale_id"].ToObject<string>();
                // total is taken from the service regardless of how many rows are returned.
                var list = _appSrv.LoadSaleManDeductDetailBySaleMan(saleId, out total);
                result.total = total;
                if (list != null && list.Any())
                {
                    result.rows.AddRange(list);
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
        #endregion
    }
}
