/*
 * Builds the query filters, sort key and sheet settings for a sheet controller over charge master
 * records. The filter builder takes the base filter list and adds conditions for approval state,
 * the branches the login may see, the customer codes a system setting allows, a single customer
 * and a minimum amount. The sort builder maps a request field name to a key on the order DTO. The
 * settings builder adds five sheet options from _sheetAS to the base settings. The setting service
 * is created in the constructor and is only read by the filter builder.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Wsm;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户退款单入库
    /// </summary>
    public class RCController : BaseSheetController<RCMasterDTO, RCDetailDTO, RCOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        /// <summary>
        /// Set once in the constructor and exposed read-only through SysSettingSrv, which the
        /// filter builder uses to look up the customer coding mode.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// 系统参数
        /// </summary>
        protected EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService SysSettingSrv
        {
            get { return _sysSetSrv; }
        }

        /// <summary>
        /// The base controller gets a new RCAppService, and each controller instance creates its
        /// own setting service.
        /// </summary>
        public RCController()
            : base(new RCAppService())
        {
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// Every condition is added to the list from the base builder, and a key missing from data
        /// adds no condition.
        /// </summary>
        protected override List<Expression<Func<t_fm_charge_master, bool>>> CreateWhereExpression(JObject data)
        {
            var lstWhere = base.CreateWhereExpression(data);

            #region 是否审核通过
            bool approved = false;
            // The approval filter applies only when "approved" parses as a bool. "true" keeps flag
            // "1", "false" keeps every other flag, and a value such as "yes" adds nothing.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                {
                    lstWhere.Add(a => a.approve_flag == "1");
                }
                else
                {
                    lstWhere.Add(a => a.approve_flag != "1");
                }
            }
            #endregion

            #region 设置查询

            #region 加盟店权限（授权单位及加盟店授权）不需再包含店号条件
            // Operator "1001" skips both the branch filter and the customer-code filter.
            if (CurrentOperId != "1001")
            {
                var child = new List<string>();

                var shopCtx = new EvmetorRepository();
                //资源组登录，组织机构是统一市场，数据可查询用资源组号数据
                if (GlobalContext.Gvar.IsBranchLeague)
                {
                    // Branches with trade_type "5" are left out. If there are none, child stays
                    // empty, so only rows of the current branch match.
                    var lstChild = shopCtx.t_bd_branch_info.Where(a => a.trade_type != "5" && a.branch_header == CurrentBranchNo).Select(a => a.branch_no);
                    if (lstChild.Any())
                    {
                        child = lstChild.ToList();
                    }
                    // The lambda captures child, so the query uses the list as it stands once this
                    // block has run.
                    lstWhere.Add(e => child.Contains(e.branch_no) || e.branch_no == CurrentBranchNo);
                }
                //区域登录
                else if (IsAreaLogin && !string.IsNullOrEmpty(CurrentAreaNo.Trim()))
                {
                    // Child branches are matched by area number instead of header. If no branch is
                    // in the area, child stays empty and no row can match the filter.
                    var lstChild = shopCtx.t_bd_branch_info.Where(a => a.trade_type != "5" && a.branch_clsno == CurrentAreaNo.Trim()).Select(a => a.branch_no);
                    if (lstChild.Any())
                    {
                        child = lstChild.ToList();
                    }
                    lstWhere.Add(e => child.Contains(e.branch_no));
                }
                //后台登录
                else if (CurrentBranchNo == "0000")
                {
                    // This case also leaves out trade_type "1" when collecting the branches under
                    // the current branch.
                    var lstChild = shopCtx.t_bd_branch_info.Where(a => a.trade_type != "5" && a.trade_type != "1" && a.branch_header == CurrentBranchNo).Select(a => a.branch_no);
                    if (lstChild.Any())
                    {
                        child = lstChild.ToList();
                    }
                    lstWhere.Add(e => child.Contains(e.branch_no) || e.branch_no == CurrentBranchNo);
                }
                //其他情况
                else
                {
                    // Any other login sees only rows whose branch_no equals its own branch.
                    lstWhere.Add(e => e.branch_no == CurrentBranchNo);
                }

                // Value "1" adds no customer filter. Only "2" and "3" restrict supcust_no, and any
                // other value falls through the switch with no filter.
                var supunitCode = SysSettingSrv.GetSystemValByVarId("adm_customer_type", "3");
                //各经销商独立编码
                if (supunitCode != "1")
                {
                    //授权供应商
                    List<string> supcust_no_list = new List<string>();
                    ICustomerService customerSrv = new CustomerService();
                    switch (supunitCode)
                    {
                        //分公司独立编码
                        case "2":
                            // Passing false or true is the only difference between the two cases.
                            // Either way the rows are limited to the returned supplier list.
                            supcust_no_list = customerSrv.GetSupcustInfo(CurrentBranchNo, false);
                            lstWhere.Add(e => supcust_no_list.Contains(e.supcust_no));
                            break;
                        //租户独立编码（暂定）
                        case "3":
                            supcust_no_list = customerSrv.GetSupcustInfo(CurrentBranchNo, true);
                            lstWhere.Add(e => supcust_no_list.Contains(e.supcust_no));
                            break;
                    }
                }
            }
            #endregion

            #endregion

            #region 客户
            if (data["customerNo"] != null)
            {
                var customerNo = data["customerNo"].ToObject<string>();
                // A present but empty customerNo adds no filter.
                if (!string.IsNullOrEmpty(customerNo))
                {
                    lstWhere.Add(m => m.supcust_no == customerNo);
                }
            }
            #endregion

            #region 运单金额查询
            if (data["sheetAmt"] != null)
            {
                var sheetAmtStr = data["sheetAmt"].ToObject<string>();
                var sheetAmtm = new decimal(0);
                // Only a positive parsed amount filters, and the match is strict. With "100", a
                // sheet of 100.01 is kept and 100 is not. "0", negative values and unparsable text
                // add nothing.
                if (decimal.TryParse(sheetAmtStr, out sheetAmtm) && sheetAmtm > new decimal(0))
                {
                    lstWhere.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
                }
            }
            #endregion
            
            return lstWhere;
        }

        /// <summary>
        /// asc is true only when order is exactly "asc", so a missing or other value sorts
        /// descending. An empty or unknown sort returns null.
        /// </summary>
        protected override Expression<Func<RCOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<RCOrderDTO, object>> orderBy = null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";

            asc = (order == "asc");

            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "approved":
                        // approved, oper_date and sheet_amt are wrapped in a one-member anonymous
                        // object, while sheet_no and sup_name are returned as they are.
                        orderBy = e => new { e.approved };
                        break;
                    case "sup_name":
                        orderBy = e => e.sup_name;
                        break;
                    case "oper_date":
                        orderBy = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderBy = e => new { e.sheet_amt };
                        break;
                }
            }
            return orderBy;
        }

        #region 单据设置

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // Base settings are added first. JObject.Add throws on a duplicate name, so the base
            // must not already add any of the five names below.
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
        }

        #endregion
    }
}
