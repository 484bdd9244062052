/*
 * Serves phone-side list, detail and branch queries for master sheets whose trans_no is "RI",
 * turning a JSON request body into filter and sort expressions for the sheet application service.
 * MQueryOrders runs CreateWhereExpression, then CreateOrderByExpression, then passes both to
 * _sheetAS.GetOrders. QueryDetails reads one sheet's detail rows, optionally for a single branch.
 * For "MP" callers it also adds per-barcode quantities. MoQueryBranches validates the body and
 * forwards it with the login branch context to RIAppService. Each endpoint reports failure through
 * success and message on its response object instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.WebApi.Phone.Wsm
{
    /// <summary>
    /// Binds the generic base controller to the RI DTOs and to the t_wm_sheet_master and
    /// t_wm_sheet_detail entities; login values such as CurrentOperId and CurrentBranchNo are used
    /// here but not defined here.
    /// </summary>
    public class MRIController : BaseBusinessController<RIMasterDTO,RIDetailDTO,RIOrderDTO,RIItemDTO,BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Created once per controller instance and used to read the "hq_wholesale" and
        /// "adm_customer_type" system values, each with its own default.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// The RIAppService handed to the base is what RISRV later casts BaseAS back to.
        /// </summary>
        public MRIController():base(new RIAppService())
        {
        }
        /// <summary>
        /// Typed access to the RI-specific service methods; it relies on BaseAS holding the
        /// RIAppService passed by the constructor.
        /// </summary>
        private RIAppService RISRV
        {
            get { return (RIAppService)BaseAS; }
        }
      
        /// <summary>
        /// Forwards straight to the service; QueryDetails calls it with isVoucher "0".
        /// </summary>
        public override List<System.Object> GetDetailOfBarodesQty(List<RIDetailDTO> detDTOs, String isVoucher = "0")
        {
            return RISRV.GetDetailOfBarodesQty(detDTOs, isVoucher) ;
        }

        /// <summary>
        /// Returns null when "sort" is missing, empty or not one of the six known columns. Sort
        /// order is then left to GetOrders.
        /// </summary>
        protected override Expression<Func<RIOrderDTO, object>> CreateOrderByExpression(JObject data
            , out bool asc)
        {
            Expression<Func<RIOrderDTO, object>> expression = null;
            string sortColName = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string ascStr = data["order"] != null ? data["order"].ToObject<string>() : "";

            // Exact, case-sensitive match: a missing "order" or "ASC" both give descending.
            asc = ascStr == "asc" ? true : false;

            #region 生成orderBy表达式
            if (!string.IsNullOrEmpty(sortColName))
            {
                switch (sortColName)
                {
                    case "sheet_no":
                        expression = e => e.sheet_no;
                        break;
                    case "approved":
                        // Value-type columns are wrapped in an anonymous object so the lambda fits
                        // Func<RIOrderDTO, object>; string columns are returned as is.
                        expression = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        expression = e => e.branch_name;
                        break;
                    case "sup_name":
                        expression = e => e.sup_name;
                        break;
                    case "oper_date":
                        expression = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        expression = e => new { sheet_amt = e.sheet_amt };
                        break;
                    default:
                        break;
                }
            }
            #endregion

            return expression;
        }
        
        /// <summary>
        /// 生成where表达式
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Read before any filter is built; only the value "1" enables the two wholesale
            // branches of the scoping logic further down.
            string hqWholesale= sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");
            //仓储仅显示-退仓订单
            EvmetorRepository _evmetorRepository = new EvmetorRepository();
            // Predicates from the base are kept and the RI-specific ones are appended after them.
            List<Expression<Func<t_wm_sheet_master, bool>>> predicates = base.CreateWhereExpression(data);
   
            // Every query from this controller is limited to RI sheets, whatever else the request
            // asks for.
            predicates.Add(m => m.trans_no == "RI");
            #region 动态生成where表达式
            //批准状态
            if (data["approved"] != null)
            {
                // Upper-casing makes "true" and "True" equal; "ALL" adds no filter, and any other
                // value, "false" or not, selects sheets whose approve_flag is not "1".
                string approveStr = data["approved"].ToObject<string>().ToUpper();
                if (approveStr != "ALL")
                {
                    if (approveStr == "TRUE")
                    {
                        predicates.Add(m => m.approve_flag == "1");
                    }
                    else
                    {
                        predicates.Add(m => m.approve_flag != "1");
                    }
                }
            }
            #region 搜索指定单号
            if (data["searchVal"] != null)
            {
                // The search text is held in one captured object, so each lambda below reads the
                // same value.
                var blw = new
                {
                    sheet_no = data["searchVal"].ToObject<string>(),
                };
                if (!string.IsNullOrEmpty(blw.sheet_no))
                {
                    // Also treats the search text as a name: entries with supcust_flag "C" whose
                    // sup_name contains it contribute their supcust_no. ToList runs this query
                    // now, so the predicate gets an in-memory list. For "ABC", a sheet matches on
                    // sheet_no, on supcust_no, or via such a name.
                    var lstSupNo = _evmetorRepository.t_bd_supcust_info.Where(a => a.sup_name.Contains(blw.sheet_no)&&a.supcust_flag=="C").Select(a => a.supcust_no).ToList();
                    predicates.Add(
                    m => m.sheet_no.Contains(blw.sheet_no)|| m.supcust_no.Contains(blw.sheet_no)||lstSupNo.Contains(m.supcust_no));
                }
            }
            #endregion
            #region 判断如果不是HQ的管理员，则根据登录用户的门店，判断...
            // Operator "1001" skips all branch scoping and sees every RI sheet that passes the
            // filters above.
            if (CurrentOperId != "1001")//不等于HQ的管理员
            {
                #region 计算对应范围
                List<string> lstParent;//父机构List,可以有查看操作的门店
                List<string> lstChild;//子机构List，可以有查看操作的门店
                // Self-join on the first four characters: every branch whose four-character prefix
                // is the number of a trade_type "1" branch. If "0100" has trade type "1", both
                // "0100" and "010001" are included.
                var brgs = from a in _evmetorRepository.t_bd_branch_info
                           join b in _evmetorRepository.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                           where a.trade_type == "1"
                           select b.branch_no;
                if (CurrentBranchTradeType == "1")
                {
                    // A trade type "1" login narrows the set to branch numbers starting with its
                    // own number.
                    brgs = brgs.Where(a => a.StartsWith(CurrentBranchNo));
                }
                lstParent = new List<string>();
                // Any() and ToList() each run the query; with no rows the list stays empty rather
                // than null.
                if (brgs.Any())
                {
                    lstParent = brgs.ToList();
                }

                lstChild = new List<string>();
                // Branches other than trade_type "5" whose header is in lstParent. The join then
                // widens each one to every branch sharing its four-character prefix.
                var temp_brs = _evmetorRepository.t_bd_branch_info.Where(a => a.trade_type != "5"
                    && lstParent.Contains(a.branch_header)).Select(a => a.branch_no);
                temp_brs = temp_brs.Join(_evmetorRepository.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);

                if (temp_brs.Any())
                {
                    lstChild = temp_brs.ToList();
                }

    #endregion
                #region 根据计算出来的对应关联关系赋值
                // Exactly one of the four scoping rules below applies, checked in this order.
                if (IsAreaLogin)
                {
                    #region 区域登录
                    IOperGrantService ogComp = new OperGrantService();
                    // Area logins see only sheets whose branch prefix is in their granted list,
                    // and never sheets of the parent or child branches.
                    GrantBranch gb = ogComp.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    List<string> grantBraList = gb.GrantBranchNoList();
                    predicates.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    predicates.Add(e => !lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no));
                    #endregion
                }
                else if (CurrentBranchNo == "0000" && hqWholesale == "1")
                {
                    string adm_customer_type = sysSetSrv.GetSystemValByVarId("adm_customer_type", "3");//1:全量2:指定大类3:指定供应商
                    predicates.Add(e => !lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no));
                }
                else if (CurrentBranchTradeType == "1" && hqWholesale == "1")
                {
                    // A trade type "1" branch with wholesale on sees only sheets of the parent and
                    // child branches.
                    predicates.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
                }
                else
                {
                    // Any other login sees sheets whose branch_flag starts with its number. It
                    // also sees approved sheets addressed to it by branch_no whose sheet_no
                    // characters 2 to 5 differ from its number, e.g. "0200" in "RI0200…" for login
                    // "0100".
                    predicates.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo || (m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag == "1"));
                }
            #endregion
            }
           
            #endregion
            #endregion
            return predicates;
        }
        /// <summary>
        /// 读取退仓订单列表
        /// </summary>
        /// <param name="data">查询的条件等实参数</param>
        [HttpPost]
        public QueryListResponseDTO<RIOrderDTO> MQueryOrders([FromBodyAttribute] JObject data)
        {
            // A null body and any exception both come back as success false with a message.
            QueryListResponseDTO<RIOrderDTO> resultSet = new QueryListResponseDTO<RIOrderDTO>();

            try
            {
                #region 参数验证
                if (data == null)
                {
                    resultSet.success = false;
                    resultSet.message = string.Format(Message.ArgNull, "data");
                    return resultSet;
                }
                #endregion

                int totalCount;
                List<Expression<Func<t_wm_sheet_master, bool>>> predicates = CreateWhereExpression(data);

                bool asc;
                Expression<Func<RIOrderDTO, object>> orderBy = CreateOrderByExpression(data, out asc);

                // The two null arguments request no paging, so every matching order is returned in
                // one list.
                List<RIOrderDTO> orderList = _sheetAS.GetOrders(predicates, null, null, orderBy, asc, out totalCount);


                resultSet.data.AddRange(orderList);

                return resultSet;
            }
            catch (Exception ex)
            {
                resultSet.success = false;
                resultSet.message = ex.Message;

                return resultSet;
            }
        }

        /// <summary>
        /// 查询调拨单详情列表
        /// </summary>
        /// <param name="data">查询的条件等实参数</param>
        [HttpPost]
        public override GridResponseDTO<RIDetailDTO> QueryDetails([FromBodyAttribute]JObject data)
        {
            // Missing sheetNo, rows or page keys fail even when loadAll is set, because these
            // checks run first.
            GridResponseDTO<RIDetailDTO> resultSet = new GridResponseDTO<RIDetailDTO>();

            try
            {
                #region 参数验证
                if (data == null)
                {
                    resultSet.success = false;
                    resultSet.message = string.Format(Message.ArgNull, "data");
                    return resultSet;
                }
                if (data["sheetNo"] == null)
                {
                    resultSet.success = false;
                    resultSet.message = string.Format(Message.ArgNull, "sheetNo");
                    return resultSet;
                }
                if (data["rows"] == null)
                {
                    resultSet.success = false;
                    resultSet.message = string.Format(Message.ArgNull, "rows");
                    return resultSet;
                }
                if (data["page"] == null)
                {
                    resultSet.success = false;
                    resultSet.message = string.Format(Message.ArgNull, "page");
                    return resultSet;
                }

                #endregion
                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                string sheetNo = data["sheetNo"].ToObject<string>();
                // Reading as int? lets a JSON null pass the presence check and reach the service
                // as null.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                // loadAll drops paging so the service returns every row of the sheet.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                #region 排序
                string sortColName = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string ascStr = data["order"] != null ? data["order"].ToObject<string>() : null;

                // Unlike CreateOrderByExpression, ascending is the default here; only an explicit
                // "desc" with a sort column gives descending.
                bool asc = true;
                if (!string.IsNullOrEmpty(sortColName))
                {
                    asc = ascStr == "desc" ? false : true;
                }
                #endregion

                int totalCount = 0;

                List<RIDetailDTO> detailsDTOs = new List<RIDetailDTO>();
                // Without branchNo the generic sheet service reads the details. With one, the RI
                // service reads them for that branch.
                if (string.IsNullOrEmpty(branchNo))
                {
                    detailsDTOs = _sheetAS.GetDetails(sheetNo, page, rows, sortColName, asc, out totalCount);
                }
                else
                {
                    detailsDTOs = RISRV.GetDetails(sheetNo, branchNo, page, rows, sortColName, asc, out totalCount);
                }
                if (loadAll)
                {
                    // With paging off, the total is the number of rows actually returned.
                    totalCount = detailsDTOs.Count;
                }
                if (detailsDTOs.Count > 0)
                {
                    resultSet.rows.AddRange(detailsDTOs);
                    // Only "MP" callers, after trimming, get barcode quantities; an empty or null
                    // result leaves otherInfo unset.
                    if (data["systype"] != null && data["systype"].ToString().Trim() == "MP")
                    {
                        List<dynamic> barcodeQtyList = this.GetDetailOfBarodesQty(detailsDTOs, "0");

                        if (barcodeQtyList != null && barcodeQtyList.Count > 0)
                        {
                            resultSet.otherInfo = barcodeQtyList;
                        }
                    }
                }

                resultSet.total = totalCount;

                // The footer is built from the returned rows only, so with paging it covers the
                // current page.
                List<RIDetailDTO> footerInfo = _sheetAS.GetFooterDTO(detailsDTOs);
                resultSet.footer.AddRange(footerInfo);


                return resultSet;
            }

            catch (Exception ex)
            {
                resultSet.success = false;
                resultSet.message = ex.Message;
                return resultSet;
            }
        }


        [HttpPost]
        public QueryListResponseDTO<BranchDTO> MoQueryBranches([FromBodyAttribute]JObject data)
        {
            QueryListResponseDTO<BranchDTO> resultSet = new QueryListResponseDTO<BranchDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    resultSet.success = false;
                    resultSet.message = string.Format(Message.ArgNull, "data");
                    return resultSet;
                }
                // Both tradeType and filterTradeType must be present before any query runs.
                if (data["tradeType"] == null)
                {
                    resultSet.success = false;
                    resultSet.message = string.Format(Message.ArgNull, "tradeType");
                    return resultSet;
                }
                // 过滤quyuzuzhi
                if (data["filterTradeType"] == null)
                {
                    resultSet.success = false;
                    resultSet.message = string.Format(Message.ArgNull, "filterTradeType");
                    return resultSet;
                }
                #endregion
                int totalCount;

                Dictionary<string, object> paramDic = CreateQueryParamDic(data);
                // Dictionary.Add throws on a key the request already supplied; the catch turns
                // that into a failed response.
                paramDic.Add("loginBranchNo", CurrentBranchNo);
                paramDic.Add("loginTradeType", CurrentBranchTradeType);
                paramDic.Add("branchHeader",GlobalContext.Gvar.BranchHeader);
                string clsNo = null;
                if (data["clsNo"] != null) clsNo = data["clsNo"].ToObject<string>();
                string tradeType = null;
                if (data["tradeType"] != null) tradeType = data["tradeType"].ToObject<string>();
                string filterTradeType = null;
                if (data["filterTradeType"] != null) filterTradeType = data["filterTradeType"].ToObject<string>();
                string query = null;
                if (data["query"] != null) query = data["query"].ToObject<string>();
                string chainStoreType = null;
                if (data["chainStoreType"] != null) chainStoreType = data["chainStoreType"].ToObject<string>();

                List<BranchDTO> dtos = new List<BranchDTO>();
                // Area login values and the parameter dictionary decide the result; the null
                // arguments request no paging.
                dtos=RISRV.MoQueryBranches(IsAreaLogin,CurrentAreaNo,paramDic,null,null,out totalCount);

                if (dtos != null && dtos.Count() > 0)
                {
                    if (dtos.Any())
                    {
                        // Results are sorted by id ascending before being returned, whatever order
                        // the service produced.
                        dtos = dtos.OrderBy(t => t.id).ToList();
                        resultSet.data.AddRange(dtos);
                    }
                }
                return resultSet;
            }
            catch (Exception ex)
            {
                resultSet.success = false;
                resultSet.message = ex.Message;
                return resultSet;
            }

        }

    }
}
