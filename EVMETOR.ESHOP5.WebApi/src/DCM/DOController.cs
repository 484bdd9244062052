/*
 * Web API controller for DO transfer sheets, built on a generic sheet controller base that is
 * handed a DOAppService at construction and reached again through the DOAS property. List queries
 * arrive as JSON. CreateWhereExpression turns the request fields into separate predicates over
 * t_im_sheet_master, then adds branch-visibility rules that depend on the current operator, login
 * mode and branch trade type. CreateOrderByExpression picks the sort key. The remaining endpoints
 * check that the JSON fields they need are present, call DOAS, and put either the result or the
 * exception message into a response DTO instead of throwing. The overrides of ResumDetailDTO,
 * RebuildTable, ExportDetail and BuildSubOrderSystemSetting adjust data and settings that the base
 * class produces.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// The type arguments bind the base controller to the DO master, detail, order and item DTOs
    /// and to the t_im_sheet_master and t_im_sheet_detail entities, so every predicate built below
    /// is over t_im_sheet_master.
    /// </summary>
    public class DOController : BaseFSBusinessController<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, 
        Application.Core.BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// The base keeps this service as BaseAS. The DOAS getter casts it back, so the base must
        /// hold a DOAppService or that cast throws InvalidCastException.
        /// </summary>
        public DOController()
            : base(new DOAppService())
        {
            
        }
        /// <summary>
        /// 随访商通调拨业务的应用服务
        /// </summary>
        protected DOAppService DOAS
        {
            get
            {
                return (DOAppService)BaseAS;
            }
        }
        /// <summary>
        /// Creates one DODetailDTO per requested item number, in the order of itemNos, and lets
        /// DOAS.CompletePriceInfo fill the price fields in place on those objects before the same
        /// list is returned. For an area login, the branch used for pricing is replaced by the
        /// first four characters of queryParams["branchNo"]; for example "30010002" becomes "3001".
        /// </summary>
        protected override List<DODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<DODetailDTO> retDTO = new List<DODetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new DODetailDTO() { item_no = p }));
            if (IsAreaLogin)
            {
                // Requires queryParams to contain "branchNo", otherwise the indexer throws
                // KeyNotFoundException. The value must also have at least four characters for the
                // Substring below.
                string areaNo = (dynamic)queryParams["branchNo"];
                curBranchNo = areaNo.Substring(0, 4);
            }
            // curBranchNo here is either the caller's value or the four-character area prefix set
            // just above.
            DOAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }
        /// <summary>
        /// Returns a list of separate conditions, one per filter field that is present and
        /// non-empty, plus the visibility and sheet-type conditions; an absent key adds nothing to
        /// the list.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_im_sheet_master, bool>>> wl = new List<Expression<Func<t_im_sheet_master, bool>>>();

            if (data["beginDate"] != null)
            {
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    wl.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Moves the end date to 23:59:59 of the same day, so sheets stamped at any
                    // time on the end date still pass the less-or-equal test; a midnight end value
                    // would otherwise keep only that day's midnight records.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    wl.Add(m => m.oper_date <= eDate);
                }
            }
            if (data["memo"] != null)
            {
                var memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    // The database setting ydgj_MQueryOrders_GetAll counts as on only when it
                    // equals "1"; a missing setting defaults to "0".
                    bool IsAll = Domain.Core.ConfigManager.GetDBConfig<string>("ydgj_MQueryOrders_GetAll", "0") == "1";
                    // The memo filter is left out only when the setting is on, an action
                    // descriptor exists, and either its controller name is in matnrArr or its
                    // action name is in actionArr. In every other case, including a null
                    // descriptor, the memo condition is added.
                    string[] matnrArr = new string[] { "MPO", "MPI", "MRO", "MSS", "MSO", "MRI", "MDY", "MDI", "MDO", "MOO", "MCR", "MPX", "MAO" };
                    string[] actionArr = new string[] { "MQueryOrders" };
                    //判断所有查询模式 
                    if (!IsAll || ((ActionContext.ActionDescriptor == null)
                        || (IsAll && ActionContext.ActionDescriptor != null && (!matnrArr.Contains(ActionContext.ActionDescriptor.ControllerDescriptor.ControllerName) && !actionArr.Contains(ActionContext.ActionDescriptor.ActionName)))))
                    {
                        // Substring match, so a memo fragment anywhere in the stored memo
                        // qualifies.
                        wl.Add(m => m.memo.Contains(memo));
                    }
                }
            }
            if (data["sheetNo"] != null)
            {
                var sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    // Also a substring match: part of a sheet number from any position finds the
                    // sheet.
                    wl.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    // Operator ids must match exactly, unlike memo and sheet number.
                    wl.Add(m => m.oper_id == operId);
                }
            }
            if (data["approved"] != null)
            {
                // Upper-casing makes the keywords case-insensitive. "ALL" adds no condition,
                // "TRUE" keeps approve_flag "1", and any other text, such as "false", keeps rows
                // whose flag is not "1".
                var approved = data["approved"].ToObject<string>().ToUpper();
                if (approved != "ALL")
                {
                    if (approved == "TRUE")
                    {
                        wl.Add(m => m.approve_flag == "1");
                    }
                    else
                    {
                        wl.Add(m => m.approve_flag != "1");
                    }
                }
            }

            // Operator "1001" skips this whole block. Every other operator gets exactly one of the
            // visibility conditions chosen below by area login, branch "0000" and trade type.
            if (CurrentOperId != "1001")  // 新增“1001”操作员权限可以查询所有
            {
                List<string> lstParent;
                List<string> lstChild;

                //关联的父层单位
                using (EvmetorRepository rep = new EvmetorRepository())
                {
                    // Collects every branch number whose first four characters equal the number of
                    // a branch with trade_type "1". A four-character number and all longer numbers
                    // under it are therefore included together.
                    var qry = (from a in rep.t_bd_branch_info
                               join b in rep.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                               where a.trade_type == "1"
                               select b).Select(a => a.branch_no);

                    //总部地区公司可发往区域仓
                    if (CurrentBranchTradeType == "1")
                    {
                        // For a current branch of trade type "1", only the numbers starting with
                        // its own branch number are kept.
                        qry = qry.Where(a => a.StartsWith(CurrentBranchNo));
                    }

                    lstParent = new List<string>();
                    // When nothing matches, lstParent stays an empty list rather than null, so the
                    // Contains calls in later predicates still work and simply match nothing.
                    if (qry.Any())
                    {
                        lstParent = qry.ToList();
                    }
                    //关联的子层
                    lstChild = new List<string>();
                    // Child branches are those, other than trade_type "5", whose branch_header is
                    // in lstParent. The join on the first four characters then expands each one to
                    // every branch number beginning with it.
                    var qryChild = rep.t_bd_branch_info.Where(a => a.trade_type != "5" && lstParent.Contains(a.branch_header)).Select(a => a.branch_no);
                    var query = qryChild.Join(rep.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);
                    if (query.Any())
                    {
                        lstChild = query.ToList();
                    }

                    // Area logins see sheets whose sending branch prefix is among the operator's
                    // granted branches, with any sheet from a child branch removed by the second
                    // condition.
                    if (IsAreaLogin)
                    {
                        //所有授权门店列表
                        var grantBraList = new Domain.Admin.Implement.OperGrantService().GetGrantBranchForSheet(CurrentOperId,
                             CurrentBranchNo, IsAreaLogin, CurrentAreaNo).GrantBranchNoList();
                        // Compares only the first four characters of branch_no, so a granted
                        // four-character number covers every longer number under it.
                        wl.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));

                        //除去授权的期门店
                        wl.Add(e => !lstChild.Contains(e.branch_no));

                    }
                    else if (CurrentBranchNo == "0000")
                    {
                        // Branch "0000" sees every DO sheet except those whose branch_no is a
                        // child branch.
                        wl.Add(e => !lstChild.Contains(e.branch_no));
                    }
                    else
                    {
                        //下层或者直属关系
                        if (CurrentBranchTradeType == "1")
                        {
                            // Trade type "1" sees only sheets whose branch_no is in the child or
                            // parent lists; both lists were built with the trade-type narrowing
                            // applied.
                            wl.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                        }
                        else if (CurrentBranchTradeType == "3" && DOAS.IsZBInOut)  //转储业务允许承储仓同步的调出配送调拨单（v2016_1.130）
                        {

                            // With trade type "3" and IsZBInOut, three alternatives qualify. The
                            // first is a branch_flag starting with "0000" and a branch_no starting
                            // with the current branch. The second is a branch_flag starting with
                            // the current branch. The third is an approved sheet whose branch_no
                            // starts with the current branch, while characters three to six of its
                            // sheet number differ from it. The final else uses the last two
                            // alternatives only.
                            wl.Add(m => (m.branch_flag.Substring(0, 4) == "0000" && m.branch_no.Substring(0, 4) == CurrentBranchNo)
                                || m.branch_flag.Substring(0, 4) == CurrentBranchNo
                                || (m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo
                                && m.approve_flag == "1"));
                        }

                        else
                        {
                            //本级
                            wl.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo || (
                                m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo
                                && m.approve_flag == "1"));
                        }

                    }

                }
            }


            //拼单据类型
                wl.Add(m => m.trans_no == "DO");
        
                
            // Filters on the receiving branch d_branch_no. A value longer than four characters is
            // trimmed and compared whole; otherwise its first four characters are compared. Like
            // the sheet-type condition just above, this applies to every operator.
            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    if (branchNo.Length > 4)
                        wl.Add(m => m.d_branch_no == branchNo.Trim());
                    else
                        wl.Add(m => m.d_branch_no == branchNo.Substring(0, 4));
                }
            }
            // Unlike branchNo, this filters on the sending branch_no column, not d_branch_no.
            if (data["sendBranchNo"] != null)
            {
                var sendBranchNo = data["sendBranchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sendBranchNo))
                {
                    // The sending branch is compared on the first four characters of the order's
                    // branch_no; a shorter number matches as a prefix of it.
                    if (sendBranchNo.Length>4)
                      wl.Add(m => m.branch_no.Substring(0,4) == sendBranchNo.Substring(0, 4));
                    else
                      wl.Add(m => m.branch_no.StartsWith(sendBranchNo));
                }
            }
            if (data["orderStatus"] != null)
            {
                // The value is upper-cased before it is compared with order_status; an empty value
                // or "ALL" adds no condition.
                var orderStatus = data["orderStatus"].ToObject<string>().ToUpper();
                if (!string.IsNullOrEmpty(orderStatus) && orderStatus != "ALL")
                {
                    wl.Add(m => m.order_status == orderStatus);
                }
            }
            return wl;
        }
        /// <summary>
        /// Maps the "sort" field to a key selector over DOOrderDTO. A missing or unlisted name
        /// returns null, leaving the ordering to the base. asc is true only for the exact lowercase
        /// "asc", so "ASC" or a missing order gives descending.
        /// </summary>
        protected override Expression<Func<DOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<DOOrderDTO, object>> orderExpression = null;
            var sortName = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var orderName = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = (orderName == "asc");
            if (!string.IsNullOrEmpty(sortName))
            {
                switch (sortName)
                {
                    case "sheet_no":
                        orderExpression = e => e.sheet_no;
                        break;
                    case "approved":
                        orderExpression = e => new
                        {
                            approved = e.approved
                        };
                        break;
                    case "branch_name":
                        orderExpression = e => e.branch_name;
                        break;
                    case "oper_date":
                        orderExpression = e => new
                        {
                            oper_date = e.oper_date
                        };
                        break;
                    case "sheet_amt":
                        orderExpression = e => new
                        {
                            sheet_amt = e.sheet_amt
                        };
                        break;
                }
            }
            return orderExpression;
        }

        /// <summary>
        /// Appends DO-specific switches to the settings JSON that the base builds first.
        /// JObject.Add throws on a duplicate property name, so none of these names may also be
        /// added by the base.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            // The two stock display flags come from a separate DYAppService instance, not from
            // DOAS.
            DYAppService ssAS = new DYAppService();
            setting.Add(new JProperty("curStockDisplay", ssAS.CurStockDisplay));
            setting.Add(new JProperty("targetStockDisplay", ssAS.TargetStockDisplay));
            //查询结果显示日期范围 
            setting.Add(new JProperty("queryDayRange", this.DOAS.QueryDayRange));
            setting.Add(new JProperty("noPriceWarning", this.DOAS.NoPriceWarning));
            // The flag comes from whether the system setting function "di_difference" is shown,
            // not from a DO service property.
            setting.Add(new JProperty("isOrNotProduceDifference", this.DOAS.IsShowSysSetFunc("di_difference")));
            setting.Add(new JProperty("autoCalcPrice", this.DOAS.AutoCalcPrice));
            setting.Add(new JProperty("ignoreItemBatch", this.DOAS.IgnoreItemBatch));
            setting.Add(new JProperty("isShowRecpayMsg", this.DOAS.IsShowRecpayMsg));
            setting.Add(new JProperty("transOutBySend", this.DOAS.TransOutBySend));
            setting.Add(new JProperty("transOutType", this.DOAS.TransOutType));
            setting.Add(new JProperty("isCanStopSheet", this.DOAS.DOCanStopSheet));

            var _SysSettingService = new SysSettingService();

            //DO调拨缺货警告
            var isDOOrderShowWarn = _SysSettingService.ShowSysVarId("do_order_show_warn");

            setting.Add(new JProperty("isDOOrderShowWarn", isDOOrderShowWarn));

            //承储仓出配送单时同时产生子门店配送单(穿透)
            var isZBOrderAndMD = _SysSettingService.ShowSysVarId("do_zborder_andmd");
            // transOutBySheet starts from the DO service setting. It is forced to false when
            // do_zborder_andmd is on and the current branch is not "0000"; at branch "0000" the
            // service value is kept.
            var transOutBySheet = DOAS.TransOutBySheet;
            //如果总部承储仓并且穿透选中，转储功能页面改变
            if (isZBOrderAndMD && CurrentBranchNo != "0000")
            {
                transOutBySheet = false;
            }
            setting.Add(new JProperty("transOutBySheet", transOutBySheet));
            setting.Add(new JProperty("refWOrder", _SysSettingService.ShowSysVarId("do_ref_worder")));
        }
        /// <summary>
        /// 导出明细数据
        /// </summary>
        /// <param name="data">{"headId":"d0d2012b-57c3-4c5e-8023-fdc3215100cc","fileType":"excel"}</param>
        /// <returns></returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // Sets the grid identifier to "DOGrid" only when the caller did not send one, then
            // leaves the export to the base.
            if (data["gridFlag"] == null)
                data.Add("gridFlag", "DOGrid");
            return base.ExportDetail(data);
        }
        /// <param name="data">
        /// {
        /// "branch":"分店编号",
        /// "dbranch":"配送门店",
        /// "itemNos":["A010000001","A010000002"]
        ///         }
        /// </param>
        [HttpPost]
        public QueryListResponseDTO<Domain.Common.Contract.PriceDTO> QueryItemSchemePrice([FromBody]JObject data)
        {
            // Each required field is checked for presence only. Both branch numbers are then cut
            // to their first four characters, so a value shorter than four characters throws and
            // is reported through the catch block.
            var response = new QueryListResponseDTO<Domain.Common.Contract.PriceDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["branch"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "branch");
                    return response;
                }
                if (data["dbranch"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "dbranch");
                    return response;
                }
                if (data["itemNos"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "itemNos");
                    return response;
                }
                var itemNos = data["itemNos"].ToObject<List<string>>();
                var dbranch = data["dbranch"].ToObject<string>().Substring(0, 4);
                var branch = data["branch"].ToObject<string>().Substring(0, 4);
                var operId = CurrentBranchNo;
                // Prices are looked up for every requested item number between the two
                // four-character branch prefixes.
                response.data = DOAS.GetSchemePrice(itemNos, dbranch, branch, operId);
                response.success = true;
                return response;
            }
            catch (Exception e)
            {
                // Every exception, whether from parsing or from the service, becomes success false
                // with the exception message instead of an HTTP error.
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }
        [HttpPost]
        public QueryOneResponseDTO<Application.Wsm.FmRecpayFlowAndCreditDTO> GetFmRecpayFlowInfoAndCreditInfo([FromBody]JObject data)
        {
            // Checks data and branch_no, then returns the DTO built by
            // DOAS.GetFmRecpayFlowAndCreditDTO for that branch and sheet number.
            var response = new QueryOneResponseDTO<Application.Wsm.FmRecpayFlowAndCreditDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["branch_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "branch_no");
                    return response;
                }
                var branchNo = data["branch_no"].ToObject<string>();
                var sheetNo = data["sheetNo"].ToObject<string>();
           
                response.data = DOAS.GetFmRecpayFlowAndCreditDTO(branchNo, sheetNo);
                response.success = true;
                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }
        [HttpPost]
        public QueryOneResponseDTO<bool> isJMD([FromBody]JObject data)
        {
            // success only reports that the call completed; the service's answer for the branch
            // travels in data, so a false in data is still a successful response.
            var response = new QueryOneResponseDTO<bool>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["branch_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "branch_no");
                    return response;
                }
                var branchNo = data["branch_no"].ToObject<string>();
                
                response.data = DOAS.isJMD(branchNo);
                response.success = true;
                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }
        /// <summary>
        /// 还原明细DTO相关计算字段
        /// </summary>
        /// <param name="item"></param>
        protected override void ResumDetailDTO(ref DODetailDTO item)
        {
            // After the base recalculation, sale_total is sale_price times real_qty, with missing
            // values taken as 0. avg_rate is (sale_total minus sub_amt) divided by sale_total, and
            // is 0 when sale_total is zero, which avoids division by zero. For example, price 10
            // and quantity 3 give 30; with sub_amt 6, avg_rate is (30-6)/30 = 0.8.
            base.ResumDetailDTO(ref item);
            //销售总额
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            //av_rate
            item.avg_rate = (item.sale_total != 0 ? item.sale_total : null) == null ? 0 : (item.sale_total - (item.sub_amt ?? 0)) / item.sale_total;


        }
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            // rows, page and sheetType must be present. sheetType chooses the source list: "DY",
            // "PI" (which also needs branch_no), "WORD", or the MD list for any other value. Each
            // source fills total through its out parameter.
            GridResponseDTO<object> response = new GridResponseDTO<object>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return response;
                }
                if (data["sheetType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "sheetType");
                    return response;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var sortName = data["sort"] != null ? data["sort"].ToObject<string>() : "";
                var orderName = data["order"] != null ? data["order"].ToObject<string>() : "";
                bool asc = (orderName == "asc");
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are stripped from the search text, so "12-34" searches for "1234".
                query = query.Replace("-", "");
                var sheetType = data["sheetType"] == null ? "" : data["sheetType"].ToObject<string>();
                int total;
                if (sheetType == "DY")
                {
                    // Only the DY branch turns sortName into an expression here; the PI, WORD and
                    // MD queries receive the raw sort name string.
                    Expression<Func<DOVoucherNoDTO, object>> orderExpression = null;
                    if (!string.IsNullOrEmpty(sortName))
                    {
                        switch (sortName)
                        {
                            case "sheet_no":
                                orderExpression = e => e.sheet_no;
                                break;
                            case "order_status":
                                orderExpression = e => e.order_status;
                                break;
                            case "work_date":
                                orderExpression = e => new
                                {
                                    work_date = e.work_date
                                };
                                break;
                            case "branch_name":
                                orderExpression = e => e.branch_name;
                                break;
                            case "oper_date":
                                orderExpression = e => new
                                {
                                    oper_date = e.oper_date
                                };
                                break;

                        }
                    }
                    // Visibility inputs (trade type, branch, area login, area number) come from
                    // the current session, not from the request.
                    var getList = DOAS.QuerySheetNoListForDY(CurrentBranchTradeType, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, query, orderExpression,
                        asc, page, rows, out total);
                    if (getList != null && getList.Count > 0)
                    {
                        response.rows.AddRange(getList);
                    }
                }
                else if (sheetType == "PI")
                {
                    if (data["branch_no"] == null)
                    {
                        response.success = false;
                        response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "branch_no");
                        return response;
                    }
                    var branchNo = data["branch_no"].ToObject<string>();
                    // branch_no from the request is passed alongside the current branch, unlike
                    // the DY and WORD queries.
                    var PIList = DOAS.QuerySheetNoListForPI(CurrentBranchNo, branchNo, IsAreaLogin, CurrentAreaNo, query, sortName, asc, page, rows, out total);
                    if (PIList != null && PIList.Count > 0)
                    {
                        response.rows.AddRange(PIList);
                    }
                }
                else if (sheetType == "WORD")
                {
                    var getList = DOAS.QuerySheetNoListForWOrder(CurrentBranchNo,query, sortName,
                       asc, page, rows, out total);
                    if (getList != null && getList.Count > 0)
                    {
                        response.rows.AddRange(getList);
                    }
                }
                else
                {
                    // The fallback always asks for "MD" sheets and passes false and null for its
                    // last two arguments.
                    var MDList = DOAS.QuerySheetNoListForMD("MD", CurrentBranchNo,CurrentBranchTradeType, query, sortName, asc, page, rows, out total, false, null);
                    if (MDList != null && MDList.Count > 0)
                    {
                        response.rows.AddRange(MDList);
                    }
                }

                // When the service returns null or an empty list, rows stays empty but total still
                // takes the value the service set.
                response.total = total;
                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }

        [HttpPost]
        public override QueryListResponseDTO<DODetailDTO> ImportVoucherOrderDetails([FromBody]JObject data)
        {
            // voucherNo, sheetType and gridPattern are required. gridPattern must parse as a
            // GridPattern name or number; Enum.TryParse also accepts numeric strings that match no
            // defined member.
            QueryListResponseDTO<DODetailDTO> response = new QueryListResponseDTO<DODetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["voucherNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "voucherNo");
                    return response;
                }
                if (data["sheetType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "sheetType");
                    return response;
                }
                if (data["gridPattern"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "gridPattern");
                    return response;
                }
                var voucherNo = data["voucherNo"].ToObject<string>();
                var sheetType = data["sheetType"].ToObject<string>();
                var gridPattern = data["gridPattern"].ToObject<string>();
                Application.Core.GridPattern targetOrderPattern;
                if (
                     !Enum.TryParse<Application.Core.GridPattern>(gridPattern, out targetOrderPattern))
                {
                    response.success = false;
                    response.message = string.Format("gridPattern类型无效！");
                    return response;
                }
                // branchNo and dBranchNo default to empty strings when absent.
                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                string dBranchNo = string.Empty;
                if (data["dBranchNo"] != null)
                {
                    dBranchNo = data["dBranchNo"].ToString();
                }
                int total;
                List<DODetailDTO> lsDTO = new List<DODetailDTO>();
                // "WORD" sheets use an overload that also takes dBranchNo and the current branch.
                // Other types use the overload with the branch argument only when branchNo was
                // supplied.
                if (sheetType == "WORD")
                {
                    lsDTO = DOAS.ImportVoucherOrderDetails(voucherNo, sheetType, branchNo, dBranchNo, CurrentBranchNo);
                }
                else
                {
                    if (string.IsNullOrEmpty(branchNo))
                    {
                        lsDTO = DOAS.ImportVoucherOrderDetails(voucherNo, sheetType, null, null, out total);
                    }
                    else
                    {
                        lsDTO = DOAS.ImportVoucherOrderDetails(voucherNo, sheetType, branchNo, null, null, out total);
                    }
                }

                // Reshapes the details for the requested grid layout, passing the raw gridPattern
                // text. An empty result leaves response.data empty.
                lsDTO = CovertDetailDTOsForGridPattern(lsDTO, gridPattern, false);
                if (lsDTO.Count > 0)
                {
                    response.data.AddRange(lsDTO);
                }
                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }

        /// <summary>
        /// Ensures the export table has a column captioned "品名" at position 1, filled from
        /// t_bd_item_info by trimmed item_no. It then renames valid_price to price. The rename runs
        /// whether or not item_name already existed.
        /// </summary>
        public override System.Data.DataTable RebuildTable(System.Data.DataTable table)
        {
            if (!table.Columns.Contains("item_name"))
            {
                table.Columns.Add(new DataColumn()
                {
                    Caption = "品名",
                    ColumnName = "item_name",
                    DefaultValue = ""
                });
                //调整位置
                table.Columns["item_name"].SetOrdinal(1);
                // The repository is opened only when names must be filled, and is disposed after
                // the loop.
                using (EvmetorRepository evmetorRep = new EvmetorRepository())
                {
                    //缓存商品品名
                    Dictionary<string, string> initItemName = new Dictionary<string, string>();
                    foreach (var r in table.Rows)
                    {
                        DataRow dr = (DataRow)r;
                        var item_no = dr["item_no"].ToString().Trim();
                        // Caches names per trimmed item number, so each distinct item is queried
                        // once; 100 rows covering 3 items cost 3 lookups.
                        if (!initItemName.ContainsKey(item_no))
                        {
                            var qry = evmetorRep.t_bd_item_info.Where(m => m.item_no == item_no).Select(m => m.item_name);
                            var item_name = qry.FirstOrDefault().Trim();
                            initItemName.Add(item_no, item_name);
                            dr["item_name"] = item_name;
                        }
                        else
                        {
                            dr["item_name"] = initItemName[item_no].Trim();
                        }

                    }
                }
            }

            // Only the column name changes; values and position stay as they were.
            if (table.Columns.Contains("valid_price"))
            {
                table.Columns["valid_price"].ColumnName = "price";
            }
            return table;
        }

        /// <summary>
        /// 获取打印信息
        /// </summary>
        /// <param name="data">{"branch_no":"bno1","voucher_no":"p00000000X","order_man":""}</param>
        /// <returns></returns>
        [HttpPost]
        public object GetPrintInfo([FromBody]JObject data)
        {
            // Returns an object, which is either the service's print data or this BaseResponseDTO
            // on failure, so callers must handle both shapes. The null check on data runs outside
            // the try block.
            var response = new BaseResponseDTO();

            if (data == null)
            {
                response.success = false;
                response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                return response;
            }
            //branch_no传过来， 3001号调拨单新增时，调拨来源为总2部时，向总部采购时的打印信息中的分公司编号取成了总部，应该取成总2
            string branch_no = string.Empty;
            string voucher_no = string.Empty;
            string order_man = string.Empty;
            // All three fields are optional; absent ones are passed as empty strings, and present
            // ones are trimmed.
            if (data["branch_no"] != null)
            {
                branch_no = data["branch_no"].ToString().Trim();
            }
            if (data["voucher_no"] != null)
            {
                voucher_no = data["voucher_no"].ToString().Trim();
            }
            if (data["order_man"] != null)
            {
                order_man = data["order_man"].ToString().Trim();
            }
            try
            {
                // Only exceptions thrown while the service builds the print data are caught and
                // turned into a failed response.
                return DOAS.GetPrintInfo(branch_no, voucher_no, order_man);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
