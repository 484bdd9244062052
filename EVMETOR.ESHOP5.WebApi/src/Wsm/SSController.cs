/*
 * Serves the HTTP endpoints for sheets whose trans_no is "SS", plugging SS-specific hooks into a
 * generic base business controller and an SSAppService. List queries arrive as JSON: the sort and
 * filter overrides turn request keys into LINQ expressions over t_wm_sheet_master, and the filters
 * also narrow the branches an operator may see. Extra endpoints cover credit checks, branch,
 * customer and card type lookups, and scan entry. Detail export has two paths, picked by the
 * system value "ss_detail_export". When it is "1" and the grid pattern is Detail, the controller
 * builds its own Excel file from the grid column layout; otherwise the request goes to the base
 * export with a default grid flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using System.Data;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Adm;

namespace EVMETOR.ESHOP5.WebApi.Wsm
{
    /// <summary>
    /// Ties the base controller to the SS master, detail, order, item and barcode DTOs and the
    /// sheet master/detail entities; the protected and public overrides below replace base hooks
    /// for this sheet type.
    /// </summary>
    public class SSController : BaseFSBusinessController<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Created once per controller instance in the constructor.
        /// </summary>
        private ISSSetting _poSet; 

        /// <summary>
        /// The SSAppService passed to the base becomes base.BaseAS, which SSSRV reads back.
        /// </summary>
        public SSController()
            : base(new SSAppService())
        {
            _poSet = new SSSetting();
        }

        /// <summary>
        /// The cast relies on the constructor having handed an SSAppService to the base, so every
        /// SS service call in this class goes through this property.
        /// </summary>
        protected SSAppService SSSRV
        {
            get
            {
                return (SSAppService)base.BaseAS;
            }
        }

        public override List<SSDetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            return SSSRV.GetDetailDTOBySheetNo(sheetNo);
        }

        /// <summary>
        /// Builds one detail DTO per item number, in the given order and with only item_no set. The
        /// service then fills the price fields in place on those objects. For ["A","B"] two DTOs
        /// come back in that order; an empty list yields an empty result.
        /// </summary>
        protected override List<SSDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<SSDetailDTO> retDTO = new List<SSDetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new SSDetailDTO() { item_no = p }));
            SSSRV.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        #region 处理查询参数

        /// <summary>
        /// Maps the grid's sort key to a property selector. asc is true only when order is exactly
        /// "asc", so "ASC", "desc" or a missing key all give false. An empty or unrecognised sort
        /// key returns a null expression.
        /// </summary>
        protected override Expression<Func<SSOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<SSOrderDTO, object>> exp =  null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = order == "asc" ? true : false;

            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        exp = e => e.sheet_no ;
                        break;
                    case "approved":
                        exp = e => e.approved;
                        break;
                    case "branch_name":
                        exp = e => e.branch_name ;
                        break;
                    case "sup_name":
                        exp = e => e.sup_name;
                        break;
                    case "oper_date":
                        exp = e => e.oper_date;
                        break;
                    case "sheet_amt":
                        exp = e => e.sheet_amt;
                        break;
                    case "order_status":
                        exp = e => e.order_status;
                        break;
                }
            }

            return exp;
        }

        /// <summary>
        /// Each request key that is present and non-empty adds its own predicate. Branch scoping,
        /// the "SS" transaction filter and the approval filter follow their own rules, described
        /// below.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_wm_sheet_master, bool>>> ret = new List<Expression<Func<t_wm_sheet_master, bool>>>();

            //开始日期
            if (data["beginDate"] != null)
            {
                // The begin date is an inclusive lower bound on oper_date, used as given.
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    ret.Add(m => m.oper_date  >= bDate);
                }
            }
            //结束日期
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Moves the end bound to 23:59:59 so sheets entered later that day still
                    // match. A bare date at midnight becomes 23:59:59 the same day. A value that
                    // already carries a time is shifted too: 10:00 becomes 09:59:59 the next day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    ret.Add(m => m.oper_date <= eDate);
                }
            }
            //备注
            if (data["memo"] != null)
            {
                var memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    // Memo and sheet number match as substrings, so "0012" finds any sheet number
                    // containing it.
                    ret.Add(m => m.memo.Contains(memo));
                }
            }
            //单号
            if (data["sheetNo"] != null)
            {
                var sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    ret.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            //业务人员
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    // The operator filter is an exact match.
                    ret.Add(m => m.oper_id== operId);
                }
            }
            //审批标志
            if (data["approved"] != null)
            {
                // ToUpper makes the flag case-insensitive. "ALL" adds no filter, "TRUE" keeps
                // sheets with approve_flag "1", and any other value keeps every sheet whose flag
                // is not "1".
                var approved = data["approved"].ToObject<string>().ToUpper();

                if (approved != "ALL")
                {
                    if (approved == "TRUE")
                    {
                        ret.Add(m => m.approve_flag == "1");
                    }
                    else
                    {
                        ret.Add(m => m.approve_flag != "1");
                    }
                }
            }

            // Branch scoping is added for every operator id except "1001"; for that id only the
            // other filters apply.
            if (CurrentOperId != "1001")
            {
                //仓库查询
                IEvmetorRepository repo = new EvmetorRepository();
                // Collects every branch whose first four characters equal the number of a branch
                // with trade_type "1", so the list holds those branches and all branches numbered
                // under them.
                var temp = (from a in repo.t_bd_branch_info
                            join b in repo.t_bd_branch_info
                            on a.branch_no equals b.branch_no.Substring(0, 4)
                            where (a.trade_type == "1")
                            select b.branch_no).AsQueryable();
                // When the current branch itself has trade type "1", the list keeps only entries
                // starting with the current branch number.
                if (CurrentBranchTradeType == "1")
                {
                    temp = temp.Where(a => a.StartsWith(CurrentBranchNo));
                }
                var lstParent = new List<string>();
                // Any() followed by ToList() runs the query twice; an empty result leaves
                // lstParent as an empty list, not null.
                if (temp.Any())
                {
                    lstParent = temp.ToList();
                }
                var lstChild = new List<string>();
                
                // Takes branches whose branch_header is in lstParent, excluding trade_type "5".
                // The join below expands each one to every branch sharing its first four
                // characters, which gives lstChild.
                var temp1 = (from a in repo.t_bd_branch_info
                            where (a.trade_type != "5")
                            && lstParent.Contains(a.branch_header)
                            select a.branch_no).AsQueryable();
                temp1 = from a in temp1
                        join b in repo.t_bd_branch_info
                        on a equals b.branch_no.Substring(0, 4)
                        select b.branch_no;
                if (temp1.Any())
                {
                    lstChild = temp1.ToList();
                }

                // Four scopes, tried in order: area login, branch "0000", a current branch with
                // trade type "1", and any other branch.
                if (IsAreaLogin)
                {
                    //授权仓库
                    OperGrantService srv = new OperGrantService();
                    // Area login keeps sheets whose branch prefix is in the operator's granted
                    // list and drops those in the parent and child lists.
                    var grantBraList = srv.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo).GrantBranchNoList();

                    ret.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    ret.Add(e => !lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no));
                }
                else if (CurrentBranchNo == "0000")
                {
                    // Branch "0000" sees every sheet except those of the parent and child
                    // branches.
                    ret.Add(e => !lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no));
                }
                else if (CurrentBranchTradeType == "1")
                {
                    // A branch with trade type "1" sees only sheets of the parent and child
                    // branches.
                    ret.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                }
                else
                {
                    // Any other branch sees sheets whose branch_flag starts with its number. It
                    // also sees approved sheets stored under its branch_no that another branch
                    // issued. That issuing branch is read from sheet_no characters 2 to 5: for
                    // "SS0101..." Substring(2,4) gives "0101".
                    ret.Add(m => m.branch_flag.Substring(0, 4) == this.CurrentBranchNo ||
                                 ((m.sheet_no.Substring(2, 4) != this.CurrentBranchNo) && (m.branch_no.Substring(0, 4) == this.CurrentBranchNo) && (m.approve_flag == "1")));
                }
            }
            // Added for every caller, including operator "1001", so only SS sheets are ever
            // listed.
            ret.Add(m => m.trans_no == "SS");
            //销售类型
            if (data["orderStatus"] != null)
            {
                string orderStatus = data["orderStatus"].ToObject<string>();
                if (!string.IsNullOrEmpty(orderStatus))
                {
                    // Splits on commas without trimming: "0,1" keeps statuses "0" and "1", but "0,
                    // 1" produces " 1", which matches no status.
                    string[] lstOS = orderStatus.Split(',');
                    ret.Add(e => lstOS.Contains(e.order_status));
                }
                else
                {
                    // An empty status string adds a predicate that matches every row, so status
                    // does not narrow the result.
                    ret.Add(e => true);
                }
            }
            //客户
            if (data["customerNo"] != null)
            {
                var customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                {
                    // Customer number must match supcust_no exactly.
                    ret.Add(m => m.supcust_no == customerNo);
                }
            }
            //单据金额
            if (data["sheetAmt"] != null)
            {
                string amt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                // Only a parsable amount above zero adds a filter. The comparison is strict: "100"
                // keeps sheets above 100 and drops those of exactly 100. Zero, negative or
                // unparsable input adds nothing.
                if (decimal.TryParse(amt,out sheetAmtm)&&(sheetAmtm>0))
                {
                    ret.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds SS-specific keys after the base settings. JObject.Add throws if a name is already
        /// present, so the base must not have added any of these names.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("ssValidDay", SSSRV.SSValidDay));
            setting.Add(new JProperty("promptPriceBelowCost", SSSRV.PromptPriceBelowCost));
            setting.Add(new JProperty("payValidDay", SSSRV.PayValidDay));
            setting.Add(new JProperty("autoCalcPrice", SSSRV.AutoCalcPrice));
            AuditBaseSetAppService auditBaseSetSrv = new AuditBaseSetAppService();
            // The audit grant flag is looked up for sheet id "SS".
            setting.Add(new JProperty("isOpenAuditGrant", auditBaseSetSrv.GetAuGrantBySheetId("SS")));
            setting.Add(new JProperty("vipManageByArea", SSSRV.VipManageByArea));
            setting.Add(new JProperty("iswmusevip", SSSRV.Iswmusevip));
        }

        /// <summary>
        /// For the "orderStatus" format, codes 0 to 3 become the labels not sold, partly sold, sold
        /// and terminated. Other codes and other formats keep whatever the base formatter returned.
        /// </summary>
        protected override object GetFormatColInfoForQueryGrid(string fmt, object colVal)
        {
            var ret = base.GetFormatColInfoForQueryGrid(fmt, colVal);
            switch (fmt)
            {
                case "orderStatus":
                    switch (colVal.TryStr("0"))
                    {
                        case "0":
                            ret = "未销售";
                            break;
                        case "1":
                            ret = "部分销售";
                            break;
                        case "2":
                            ret = "已销售";
                            break;
                        case "3":
                            ret = "已终止";
                            break;
                    }
                    break;
            }
            return ret;
        }

        #endregion

        #region 重写接口

        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // The system value "ss_detail_export" chooses the export path; any value other than
            // "1" goes straight to the base export below.
            string isNewVersionExport = base.BaseAS.GetSystemValByVarId("ss_detail_export");


            if (isNewVersionExport == "1")
            {
                ExportResponseDTO ret = new ExportResponseDTO();
                // The custom path needs sheetNo. Without it the call fails with an empty file path
                // instead of falling back to the base.
                if (data["sheetNo"] == null)
                {
                    ret.success = false;
                    ret.filePath = string.Empty;
                    ret.message = "传入单据号无效！";
                    return ret;
                }
                string gridPattern = string.Empty;

                if (data["gridPattern"] != null)
                { 
                    gridPattern = ((JValue) data["gridPattern"]).ToString();
                }

                // Only the Detail grid pattern uses the custom column layout; other patterns
                // continue to the base export.
                if (gridPattern == GridPattern.Detail.ToString())
                {
                    return ExportDetail(((JValue)data["sheetNo"]).ToString());
                }
            }

            if (data["gridFlag"] == null)
            {

                // The request object is changed in place, giving the base export a default grid
                // flag of "SSGrid" when the caller sent none.
                data.Add("gridFlag", "SSGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 判断客户是否超出信用额度
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<bool> OverCredit([FromBody]JObject data)
        {
            // The service gives the credit result; any exception becomes a failed response
            // carrying its message instead of an HTTP error.
            QueryOneResponseDTO<bool> ret = new QueryOneResponseDTO<bool>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["custId"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "custId");
                    return ret;
                }
                string custId = data["custId"].ToObject<string>();

                ret.data = SSSRV.isOverCredit(custId);
                ret.success = true;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 导出Excel时，不列包装率这一列
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            // Drops the package ratio column before the base filter runs, and only if the table
            // has it.
            if (dt.Columns.Contains("package_ratio"))
            {
                dt.Columns.Remove("package_ratio");
            }
            base.FilterExportCols(data, sheetNo, dt);
        }

        /// <summary>
        /// 获取往来账信息和信用信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<FmRecpayFlowAndCreditDTO> GetFmRecpayFlowInfoAndCreditInfo([FromBody]JObject data)
        {
            QueryOneResponseDTO<FmRecpayFlowAndCreditDTO> ret = new QueryOneResponseDTO<FmRecpayFlowAndCreditDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["custId"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "custId");
                    return ret;
                }
                string custId = data["custId"].ToObject<string>();
                // sheetNo is read without a presence check, so the request must include it.
                // Without it the read throws and the catch returns the exception message.
                string sheetNo = data["sheetNo"].ToObject<string>();
                ret.data = SSSRV.GetFmRecpayFlowAndCreditDTO(custId, sheetNo);
                ret.success = true;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 查询仓库
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            // rows, page, tradeType, filterTradeType and clsNo must all be present, even though
            // their values are read with empty-string fallbacks below.
            GridResponseDTO<BranchDTO> ret = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["rows"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "rows");
                    return ret;
                }
                if (data["page"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "page");
                    return ret;
                }
                
                if (data["tradeType"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "tradeType");
                    return ret;
                }
                if (data["filterTradeType"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "tradeType");
                    return ret;
                }
                if (data["clsNo"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "clsNo");
                    return ret;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                //是否加载全部仓库
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // loadAll clears paging so the service returns every matching branch.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                // chainStoreType falls back to "0" when absent.
                var chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                var total = 0;
                List<BranchDTO> list = new List<BranchDTO>();
                var curBranchTradeType = CurrentBranchTradeType;
                list = SSSRV.QueryBranches(CurrentBranchNo, curBranchTradeType, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out total, CurrentOperId, chainStoreType);

                // With loadAll the total is the returned list's length, not the service's out
                // value.
                if (loadAll) total = list.Count;
                // A null or empty list leaves rows empty while total is still reported.
                if (list != null && list.Count > 0)
                {
                    ret.rows.AddRange(list);
                }
                ret.total = total;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 根据仓库编码查询仓库信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            // id, tradeType, filterTradeType and clsNo must be present before the lookup.
            QueryOneResponseDTO<BranchDTO> ret = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["id"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "id");
                    return ret;
                }
                if (data["tradeType"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "tradeType");
                    return ret;
                }
                if (data["filterTradeType"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "filterTradeType");
                    return ret;
                }
                if (data["clsNo"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "clsNo");
                    return ret;
                }

                var brano = data["id"].ToObject<string>();
                // An id that is empty or only whitespace is rejected.
                if (string.IsNullOrEmpty(brano.Trim()))
                {
                    ret.success = false;
                    ret.message = string.Format("请输入仓库编码！", brano);
                    return ret;
                }
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var curBranchTradeType = CurrentBranchTradeType;
                var list = SSSRV.QueryBranchById(brano, curBranchTradeType, tradeType, filterTradeType, clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, "0");
                if (list != null && list.Count > 0)
                {
                    // More than one match returns no data but the match count, so the caller can
                    // tell an ambiguous code from a missing one.
                    if (list.Count > 1)
                    {
                        ret.data = null;
                        ret.count = list.Count;
                    }
                    else
                    {
                        ret.data = list[0];
                        ret.count = list.Count;
                    }

                }
                else
                {
                    // No match sets only count 0 and a "does not exist" message; success is left
                    // as the response was constructed.
                    ret.data = null;
                    ret.count = 0;
                    ret.message = string.Format("仓库【{0}】不存在！", brano);
                }
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 还原出明细DTO的实际值（计算值）
        /// </summary>
        /// <param name="item"></param>
        protected override void ResumDetailDTO(ref SSDetailDTO item)
        {
            // Recomputes amounts from prices and real quantity, treating null inputs as zero.
            // tax_amt takes the tax out of the tax-inclusive sub_amt. Price 11.3 and quantity 10
            // give sub_amt 113, and tax 0.13 gives 113 × 0.13 / 1.13 = 13.
            item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            item.tax_amt = item.sub_amt.GetValueOrDefault() * item.tax.GetValueOrDefault() / (1 + item.tax.GetValueOrDefault());
            item.sale_amt = item.sale_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            item.orgi_amt = item.orgi_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
        }


        /// <summary>
        /// 获取供应商信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<CustomerDTO> GetSupplyInfo([FromBody]JObject data)
        {
            QueryOneResponseDTO<CustomerDTO> ret = new QueryOneResponseDTO<CustomerDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["custId"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "custId");
                    return ret;
                }
                string custId = data["custId"].ToObject<string>();

                // branchNo must be present in the request, or the read throws and the catch
                // returns the message.
                string branchNo = data["branchNo"].ToObject<string>();

                //根据编码直接查询
                var total = 0;

                CommonAppService srv = new CommonAppService();
                // Customers are read for the given branch, first page of 10. A custId is searched
                // page by page until found or all pages are read, and if it is not found data ends
                // up null even though the first row was set just before.
                var query = srv.QueryCustomers("", "", CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, branchNo, 1, 10, out total);
                if (query.Count() > 0)
                {
                    ret.data = query.FirstOrDefault();
                }


                if (!string.IsNullOrWhiteSpace(custId))
                {
                    ret.data = query.FirstOrDefault(u => u.id == custId);
                    // Pages of 10 are read while (page − 1) × 10 is below total, which each call
                    // refreshes. With total 25, pages 2 and 3 are read and the loop stops before
                    // page 4.
                    for (int page = 2; ret.data == null && (page - 1) * 10 < total; page++)
                    {
                        ret.data = srv.QueryCustomers("", "", CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, branchNo, page, 10, out total).FirstOrDefault(u => u.id == custId);
                    }
                }

                ret.success = true;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 查询卡类型
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CardTypeDTO> QueryCardTypes([FromBody]JObject data)
        {
            // Page "2" returns an empty response at once, so only the first page is ever loaded
            // from the service.
            GridResponseDTO<CardTypeDTO> ret = new GridResponseDTO<CardTypeDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }
                //查询第二页数据时直接返回，除仓库、供应商外，其他的无需查询多行
                if (data["page"] != null && data["page"].ToString() == "2")
                {
                    return ret;
                }
                int? rows = data["rows"] != null ? data["rows"].ToObject<int?>() : null;
                int? page = data["page"] != null ? data["page"].ToObject<int?>() : null;
                //是否加载全部仓库
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                var queryStr = data["query"] == null ? "" : data["query"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var total = 0;

                CardTypeAppService srv = new CardTypeAppService();

                var lst = srv.QueryCardTypes(clsNo, queryStr, IsAreaLogin, CurrentAreaNo, CurrentBranchNo, page, rows, out total);

                // The pid filter runs on the rows already returned, with both sides trimmed.
                // Unless loadAll is set, total still counts rows before this filter.
                if (data["pid"] != null)
                {
                    string pid = data["pid"].ToObject<string>();
                    lst=lst.Where(t=>t.pid.Trim()==pid.Trim()).ToList();
                }

                // With loadAll, total is the length of the list after the pid filter.
                if (loadAll) total = lst.Count;
                ret.total = total;
                if (lst != null && lst.Count > 0)
                {
                    ret.rows.AddRange(lst);
                }

                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        ///明细录入扫描新增
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override QueryOneResponseDTO<SSDetailDTO> ScanInsert([FromBody]JObject data)
        {
            // branchNo must be present. The request is tagged with Controller "SS" before the base
            // insert runs, and exceptions become a failed response.
            QueryOneResponseDTO<SSDetailDTO> ret = new QueryOneResponseDTO<SSDetailDTO>();
            try
            {
                if (data["branchNo"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "branchNo");
                    return ret;
                }
                data["Controller"] = "SS";

                ret = base.ScanInsert(data);
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 加载扫描选择商品
        /// </summary>
        /// <param name="data">{param:'barcode',val1:'条码'}</param>
        [HttpPost]
        public override GridResponseDTO<SSItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            // Tags the request with Controller "SS" and hands it to the base. Unlike ScanInsert
            // there is no try/catch here, so exceptions leave this method.
            GridResponseDTO<SSItemDTO> ret = new GridResponseDTO<SSItemDTO>();

            data["Controller"] = "SS";

            ret = base.LoadSelectItems(data);
            return ret;

        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 用指定列拼接一个新的导出数据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        private ExportResponseDTO ExportDetail(string sheetNo)
        {
            // The DataTable is disposed once the Excel file is written. A null or empty table
            // gives a failure message and no file path.
            ExportResponseDTO ret = new ExportResponseDTO();
            
            using (var dt = SSSRV.GetDetailDataBySheetNo(sheetNo))
            {
                if (dt == null || dt.Rows.Count == 0)
                {
                    ret.success = false;
                    ret.message = "没有查询到任何数据！";
                }
                else
                {
                    ret.filePath = SaveToExcel(dt, sheetNo);
                }
            }
            return ret;
        }

        /// <summary>
        /// 保存到Excel
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        private string SaveToExcel(DataTable data, string sheetNo)
        {
            // Reshapes the table to the operator's SSGrid Detail layout. Visible grid columns move
            // to the front in grid order and take the grid title. Hidden ones are removed, as are
            // data columns the grid does not list. Data [a,b,c] with grid [b visible, a hidden]
            // yields only b, renamed to its title.
            GridCommonAppService srv = new GridCommonAppService();
            var cols = srv.LoadGridColumns("SSGrid","SS", CurrentOperId, GridPattern.Detail.ToString());
            List<string> header = new List<string>();
            foreach (DataColumn col in data.Columns)
            {
                header.Add(col.ColumnName);
            }
            int index = 0;
            foreach (var column in cols)
            {
                if (header.Contains(column.field))
                {
                    if (column.hidden == null || !column.hidden.Value)
                    {
                       data.Columns[column.field].SetOrdinal(index);
                       data.Columns[column.field].ColumnName = column.title;
                       index++;                   
                    }
                    else
                    {
                        data.Columns.Remove(column.field);
                    }
                    // Removing the field from header marks it as handled, so a repeated grid field
                    // is skipped. Whatever is left in header is then removed.
                    header.Remove(column.field);
                }
            }
            foreach (string field in header)
            {
                data.Columns.Remove(field);
            }
            string fileName = BusAS.GenerateItemDetailsExportFileName(sheetNo);
            string exportDir = BusAS.GenerateExportDir();
            // The file is written to the physical export directory. The caller gets the public
            // path built from _exportDirName and the file name.
            string physicalFilePath = exportDir + "\\" + fileName;
            string publicPath = _exportDirName + "/" + fileName;
            ExcelHelper.GenerateExcel(data, physicalFilePath);
            return publicPath;
        }
        #endregion
    }
}
