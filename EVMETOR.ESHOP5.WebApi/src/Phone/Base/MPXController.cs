/*
 * Serves the phone app's list queries for PX price-flow sheets, reusing the generic sheet
 * controller with a PX application service. MQueryOrders turns the posted JSON into a filter list
 * from CreateWhereExpression and a sort key from CreateOrderByExpression, then passes both to the
 * base sheet service. CreateWhereExpression starts from the base filters and adds filters for
 * sheet type, approval state and sheet-number search. It then adds branch-visibility rules chosen
 * by operator, area login, current branch and the px_look_jm setting. QueryBranchList is separate
 * and only looks up the branches of one sheet.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Phone.Base;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.WebApi.Phone.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using System.Web.Http.Results;

namespace EVMETOR.ESHOP5.WebApi.Phone.Base
{
    public class MPXController : BaseSheetController<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {

        /// <summary>
        /// The service passed here is what BaseAS holds, so the PXAS cast below succeeds.
        /// </summary>
        public MPXController() : base(new PXAppService()) { }
        private PXAppService PXAS
        {
            get
            {
                return (PXAppService)BaseAS;
            }
        }

        /// <summary>
        /// 排序的Lambda表达式, 以代码方式,显示在界面上
        /// </summary>
        protected override Expression<Func<PXOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<PXOrderDTO, object>> lambda = null;
            string sortColumn = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string sortDir = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Any value other than exactly lowercase "asc", including a missing "order", gives
            // descending.
            asc = (sortDir == "asc");

            // An unrecognised or empty sort column leaves the lambda null, which is returned as
            // is.
            switch (sortColumn)
            {
                case "sheet_no": lambda = e => e.sheet_no; break;
                case "branch_name": lambda = e => e.branch_name; break;
                case "oper_date": lambda = e => new { e.oper_date }; break;
            }
            return lambda;
        }

        protected override List<Expression<Func<t_pc_price_flow_master, bool>>> CreateWhereExpression(JObject data)
        {
            var lambdaList = base.CreateWhereExpression(data);

            // Every query is limited to PX sheets, whatever else the request asks.
            lambdaList.Add(m => m.trans_no == "PX");

            // 审核条件
            if (data["approved"] != null)
            {
                // ToUpper makes "all", "true" and "True" match. Any value other than ALL or TRUE
                // selects unapproved sheets.
                string approved = data["approved"].ToObject <string>().ToUpper();
                if (approved != "ALL")
                {
                    if (approved == "TRUE")
                    {
                        lambdaList.Add(m => m.approve_flag == "1");
                    }
                    else
                    {
                        lambdaList.Add(m => m.approve_flag != "1");
                    }
                }
            }
            #region 新增按单号搜索
            if (data["searchVal"] != null)
            {
                var sheet_no = data["searchVal"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheet_no))
                    lambdaList.Add(m => m.sheet_no.Contains(sheet_no));
            }
            #endregion
            #region
            // The setting defaults to "0" when absent, so the franchise branches below apply only
            // when it is explicitly "1".
            var repositry = new EvmetorRepository();
            ISysSettingService setService = new SysSettingService();
            string strQueryJM = setService.GetSystemValByVarId("px_look_jm", "0");//允许查询加盟店调拨单
            // Operator "1001" gets no branch restriction at all.
            if (this.CurrentOperId != "1001")
            {
                List<string> lstBranch = new List<string>();

                // Starts from all trade_type "1" branches. When the login branch is itself of that
                // type, it narrows to just that branch, then adds the branches that name it as
                // branch_header.
                var cBranch = repositry.t_bd_branch_info.Where(a => a.trade_type == "1");
                //查询经营门店
                if (this.CurrentBranchTradeType == "1")//登录门店门店类型（0-经营店；1-消费店）
                    cBranch = cBranch.Where(a => a.branch_no == this.CurrentBranchNo);

                if (cBranch.Any())
                {
                    lstBranch = cBranch.ToList().ConvertAll(a => a.branch_no);
                    //查询门店的下级门店
                    var pBranch = repositry.t_bd_branch_info.Where(a => lstBranch.Contains(a.branch_header));
                    if (pBranch.Any())
                    {
                        lstBranch.AddRange(pBranch.ToList().ConvertAll(s => s.branch_no).ToArray());
                    }
                }
                
                 
                IOperGrantService grantService;
               
                //管控门店别
                if (IsAreaLogin)
                {//区域，从区域中心查询投放门店
                    grantService = new OperGrantService();
                    var data1 = grantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    List<string> grantBraList = data1.GrantBranchNoList();

                    List<string> brlist = repositry.t_bd_branch_info.Where(a => a.trade_type == "1").ToList().ConvertAll(a => a.branch_no);
                    if (strQueryJM == "1") //区域查询投放门店中加盟店的单据
                    {
                        // With the setting on, only granted branches that are trade_type "1"
                        // count, matched against branch_flag.
                        grantBraList = grantBraList.Where(p => brlist.Contains(p)).ToList();
                        lambdaList.Add(e => grantBraList.Contains(e.branch_flag));
                    } else
                    {
                        // Keeps a sheet only when every code in branch_list is a granted
                        // non-trade_type-"1" branch. The expected count comes from the string
                        // length: "0001" (length 4) gives 1, "0001,0002" (length 9) gives 9/5+1 =
                        // 2, and a length of 14 gives 3.
                        lambdaList.Add(m =>
                      grantBraList.Where(x => !brlist.Contains(x)).Where(p => m.branch_list.Contains(p)).Count()
                      == (m.branch_list.Length / 4 == 1 ? 1 : m.branch_list.Length / 5 + 1)  //投放门店都在本区域非加盟门店内的单据
                      );
                        // Also drops sheets whose branch_no or whole branch_list equals one of the
                        // lstBranch codes.
                        lambdaList.Add(e => !lstBranch.Contains(e.branch_no) && !lstBranch.Contains(e.branch_list));

                    }

                } else if (this.CurrentBranchNo == "0000" && strQueryJM == "1")
                {
                    //总部查询加盟店的 调拨单     
                    var brlist = repositry.t_bd_branch_info.Where(a => a.trade_type == "1").ToList().ConvertAll(a => a.branch_no);
                    // A head-office login with the setting on sees only sheets whose branch_flag
                    // is a trade_type "1" branch.
                    lambdaList.Add(e => brlist.Contains(e.branch_flag));

                }
                else if (this.CurrentBranchNo != "0000")
                {
                    // A trade_type "1" branch sees sheets for itself or its sub-branches, and any
                    // sheet its operator created.
                    if (CurrentBranchTradeType == "1")
                        lambdaList.Add(e => lstBranch.Contains(e.branch_no) || lstBranch.Contains(e.branch_list) || e.oper_id == this.CurrentOperId);
                    else
                        lambdaList.Add(m => m.branch_flag.Substring(0, 4) == this.CurrentBranchNo
                        || (m.sheet_no.Substring(2, 4) != this.CurrentBranchNo && m.branch_no.Substring(0, 4) == this.CurrentBranchNo && m.approve_flag == "1"));
                }


            }
            #endregion
            return lambdaList;
        }



        /// <summary>
        /// 查询调拨单记录
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<PXOrderDTO> MQueryOrders([FromBody] JObject data)
        {
            QueryListResponseDTO<PXOrderDTO> repdata = new QueryListResponseDTO<PXOrderDTO>();
            try
            {
                // A null body is answered with a failure response instead of reaching the filter
                // builders, which index into data.
                if (data == null)
                {
                    repdata.success = false;
                    repdata.message = string.Format(Message.ArgNull, "data");
                    return repdata;
                }
                //使用独立的Where表达式
                var lambdaList = CreateWhereExpression(data);
                bool asc;
                var fun = CreateOrderByExpression(data, out asc);
                //请勿设置Pagination, 以免出错
                var list = _sheetAS.GetOrders(lambdaList, null, null, fun, asc, out int total);
                repdata.data.AddRange(list);
                return repdata;
            }
            catch (Exception ex)
            {
                repdata.success = false;
                repdata.message = ex.Message;
                return repdata;
            }
        }

        /// <summary>
        /// 查询单据的门店列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<MPXMasterDTO> QueryBranchList([FromBody] JObject data)
        {
            QueryListResponseDTO<MPXMasterDTO> repdata = new QueryListResponseDTO<MPXMasterDTO>();
            try
            {
                 MPXAppservice appservice = new Application.Phone.Base.MPXAppservice();
                 // When "sheetNo" is absent, an empty string is passed on to the service.
                 string sheetNo="";
                if(data["sheetNo"] != null)
                  {
                    sheetNo = data["sheetNo"].ToString();
                  }
                List<MPXMasterDTO> list = appservice.QueryBranchList(sheetNo);
                repdata.data.AddRange(list);
                return repdata;
            }
            catch (Exception ex)
            {
                repdata.success = false;
                repdata.message = ex.Message;
                return repdata;
            }
        }

    }
}
