/*
 * Serves the web endpoints for receipt/payment sheets whose trans_no is "RV", on top of a generic
 * sheet controller that handles the shared list and save flow. The listing query goes through two
 * hooks. One builds filter predicates from the request JSON: approval, customer, minimum amount,
 * sheet type, and the operator's branch scope. The other maps a sort field to a key selector. Two
 * extra POST actions return one customer's detail rows and a branch picker list. The picker list
 * may lead with an "ALL" entry, depending on the adm_customer_type system setting, which also goes
 * to the client with the other order settings.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Fim;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class RVController:BaseSheetController<RVMasterDTO,RVDetailDTO,RVOrderDTO, EVMETOR.ESHOP5.Entity.t_fm_recpay_master, EVMETOR.ESHOP5.Entity.t_fm_recpay_detail>
    {
        /// <summary>
        /// Provides the branch lookup used by QueryBranches.
        /// </summary>
        CommonAppService ComAS;
        /// <summary>
        /// Reads system settings; every AdmCustomerType read goes through this service.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        public RVController() : base(new RVAppService())
        {
            _sysSetSrv = new SysSettingService();
            ComAS = new CommonAppService();
        }
        /// <summary>
        /// Casts the service held by the base class. The cast throws InvalidCastException if BaseAS
        /// is not an RVAppService, such as the one the constructor passes to the base.
        /// </summary>
        protected RVAppService RVAS { get { return (RVAppService)BaseAS; } }

        protected override List<Expression<Func<t_fm_recpay_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base predicates, so these filters are ANDed onto them.
            var exps = base.CreateWhereExpression(data);
            bool approve;
            // A missing or unparseable "approved" value adds no filter. "true" keeps flag "1", and
            // "false" keeps every other flag value.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approve))
            {
                if (approve)
                    exps.Add(x => x.approve_flag == "1");
                else
                    exps.Add(x => x.approve_flag != "1");
            }
            if (data["vipId"] != null)
            {
                var vipId = data["vipId"].ToObject<string>();
                // An empty vipId is treated as no customer filter.
                if (!string.IsNullOrEmpty(vipId))
                    exps.Add(m => m.supcust_no == vipId);
            }
            if (data["sheetAmt"] != null)
            {
                var sheetAmtStr = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                // Non-numeric amounts are ignored. The comparison is strict, so "100" keeps a
                // sheet of 100.01 but drops one of exactly 100.
                if (decimal.TryParse(sheetAmtStr, out sheetAmtm))
                    exps.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
            };
            // Added on every call, so this list never returns other sheet types sharing the master
            // table.
            exps.Add(e => e.trans_no== "RV");
            // Operator "1001" gets no branch restriction at all.
            if (CurrentOperId != "1001")
            {
                if (IsAreaLogin)
                {
                    IOperGrantService _opergrant = new OperGrantService();
                    // For area logins, visibility comes from the granted branch list. Only the
                    // first four characters of branch_flag are matched against it.
                    var grant = _opergrant.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = grant.GrantBranchNoList();
                    exps.Add(m => grantBraList.Contains(m.branch_flag.Substring(0, 4)));
                }
                else if (CurrentBranchNo != "0000")
                {
                    // A branch login sees a sheet when branch_flag starts with its branch number,
                    // or when characters 3–6 of sheet_no equal it. For example, a sheet_no of
                    // "RV00010001" matches branch "0001". A login on branch "0000" falls through
                    // and is not restricted.
                    exps.Add(m => (m.branch_flag.Substring(0, 4) == CurrentBranchNo) ||
                   (CurrentBranchNo == m.sheet_no.Substring(2, 4)) ||
                    ((CurrentBranchNo != m.sheet_no.Substring(2, 4)) && ((CurrentBranchNo == m.branch_flag.Substring(0, 4)) || (m.branch_flag.Substring(0, 4) == CurrentBranchNo))));
                }
            }
            return exps;
        }
        protected override Expression<Func<RVOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<RVOrderDTO, object>> keySelector = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact string "asc" sorts ascending; a missing or other value sorts
            // descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort))
            {
                // An unknown or empty sort name leaves keySelector null, which is what gets
                // returned.
                switch (sort)
                {
                    case "sheet_no":
                        keySelector = e => e.sheet_no;
                        break;
                    case "approved":
                        keySelector = e => e.approved;
                        break;
                   
                    case "oper_name":
                        keySelector = e => e.oper_name;
                        break;
                    case "vipName":
                        keySelector = e => e.VipName;
                        break;
                    case "oper_date":
                        keySelector = e => e.oper_date;
                        break;
                    case "sheet_amt":
                        keySelector = e => e.sheet_amt;
                        break;
                }
            }
            return keySelector;
        }
        [HttpPost]
        public GridResponseDTO<RVDetailDTO> GetRvDtoBySelectedVipId([FromBody]JObject obj)
        {
            var result = new GridResponseDTO<RVDetailDTO>();
            try
            {
                // A missing key yields a null token, so each required field is rejected with its
                // own ArgNull message before any lookup.
                if (obj == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "obj");
                    return result;
                }
                if (obj["vipId"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "vipId");
                    return result;
                }
                if (obj["branchNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branchNo");
                    return result;
                }
                var vipId = obj["vipId"] != null ? obj["vipId"].ToObject<string>() : "";
                var branchNo = obj["branchNo"] != null ? obj["branchNo"].ToObject<string>() : "";
                var error = string.Empty;

                // The service reports problems through the ref error string rather than by
                // throwing.
                var list = RVAS.GetRvdtoBySelectedVipId(vipId, branchNo, ref error);
                // Rows are returned even when error is set; success only reflects whether the
                // error string is empty.
                result.rows.AddRange(list);
                result.total = list.Count;
                if (!string.IsNullOrEmpty(error))
                    result.success = false;
                else
                    result.success = true;
                result.message = error;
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
        /// Not cached: each access does a fresh settings lookup, so QueryBranches and
        /// BuildSubOrderSystemSetting read it several times per request.
        /// </summary>
        public string AdmCustomerType
        {
            get
            {
                return SysSettingSrv.GetSystemValByVarId("adm_customer_type", "3");
            }
        }
        protected ISysSettingService SysSettingSrv { get { return _sysSetSrv; } }
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            var result = new GridResponseDTO<BranchDTO>();
            try
            {
                // All six keys must be present even though query and loadAll are optional; missing
                // "clsNo" alone fails the request.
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
                if (data["tradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }
                if (data["filterTradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "filterTradeType");
                    return result;
                }
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }

                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // loadAll drops paging by passing null page and rows, so the service returns every
                // matching branch.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
    

                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var total = 0;
                var currentBranchTradeType = CurrentBranchTradeType;

                // The trailing "0", "0", "" arguments are fixed for this screen; total comes back
                // through the out parameter.
                var list = ComAS.QueryBranches(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out total, CurrentOperId, "0", "0", "");
                if (loadAll)
                    total = list.Count;
                if (list != null && list.Count > 0)
                    result.rows.AddRange(list);

                if (AdmCustomerType == "1" || AdmCustomerType == "3")
                {
                    // The "ALL" pseudo-branch goes at index 0, ahead of the page's rows, and
                    // appears on every page when paging is used.
                    result.rows.Insert(0, new BranchDTO() { id = "ALL", name = "所有分店", man = "", tel = "", apply_branch_no = "", apply_branch_name = ""  });
                }
                // The total counts one extra row only when the "ALL" entry is inserted. For
                // example, 10 branches with the entry report a total of 11.
                result.total = (AdmCustomerType == "1" || AdmCustomerType == "3") ? total + 1 : total;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base settings are added first. JObject.Add throws if the base has already added
            // any of the property names below.
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
            // Lets the client know the same setting that decides whether QueryBranches adds the
            // "ALL" entry.
            setting.Add(new JProperty("admCustomerType", AdmCustomerType));
        }
    }
}
