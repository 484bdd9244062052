/*
 * Serves the admin home page: it returns an operator's menus, tips and sales figures, works out
 * which branches an operator may see, keeps the operator's desktop shortcuts in step with a chosen
 * list, and returns relative image paths for QR codes. Most reads pass straight through to
 * injected domain services, while branch scoping, shortcut syncing and the hourly chart query the
 * repository themselves. GetGrantBranch2 holds the branch-scope rule, and GetTimeSaleForChart
 * calls it with type "0" and turns the result into SQL parameters. The QR-code methods read system
 * settings, check a value-added flag through LockOper, post a key built from the lock number and a
 * stored GUID to a remote HTTP service, and keep results on disk or in CacheHelper.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public partial class OperAppService : BaseAppService
    {

        /// <summary>
        /// Source of menu rights, price rights, branch grants and the super-grant flag used across
        /// this class.
        /// </summary>
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;
        /// <summary>
        /// Supplies mail messages, pending notices and unapproved-sheet tips for the home page.
        /// </summary>
        private ITipMessageService _tipMsg;
        /// <summary>
        /// Produces the sales statistics shown on the home page.
        /// </summary>
        private IHomeSheetService _homeSheet;
        /// <summary>
        /// Records logout times and handles locked logouts.
        /// </summary>
        private ILogOutService _logOut;
        /// <summary>
        /// Used to load the operator row whose home_data_flag decides whether home statistics are
        /// shown at all.
        /// </summary>
        private IOperService _operSrv;
        private ShowOnlineWebThirdPartControlService _onlineShowWebService;


        /// <summary>
        /// 根据操作员Id取其菜单
        /// </summary>
        /// <param name="operId">操作员ID</param>
        /// <returns></returns>
        public List<OperationRights> GetMenuById(string operId,string tradeType)
        {
            // The menu list is whatever the grant service allows for this operator and trade type;
            // nothing is filtered here.
            return _operGrant.GetOperationRights(operId,tradeType);
        }

        /// <summary>
        /// 根据Id取其菜单信息
        /// </summary>
        /// <param name="menuIds"></param>
        /// <returns></returns>
        public List<OperationRights> GetMenuByMenuIds(List<string> menuIds,string operId,string tradeType) {
            // Same as GetMenuById but limited to the given menu ids.
            return _operGrant.GetOperationRights(menuIds,operId,tradeType);
        }

        /// <summary>
        /// 根据菜单ID获取菜单信息
        /// </summary>
        /// <param name="menuIds"></param>
        /// <returns></returns>
        public List<MenuDTO> GetMenus(List<string> menuIds) {
            // Missing ids are simply absent from the result, and an empty list of ids yields an
            // empty result; only four menu columns are copied into each DTO.
            var lst = this._rep.t_sys_menu.Where(m => menuIds.Contains(m.menu_id))
                .Select(m=>new MenuDTO {  menu_id = m.menu_id, menu_name  = m.menu_name, menu_code = m.menu_code, menu_type = m.menu_type }).ToList();
            return lst;
        }

        /// <summary>
        /// 获取首页消息
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="tradeType">交易类</param>
        /// <param name="branch">门店编号</param>
        /// <param name="isArea">总管理员标识true/false</param>
        /// <param name="branchArea">门店号域</param>
        /// <returns></returns>
        public MailMsgData GetMailMsg(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            return _tipMsg.GetMailMsgs(operId, tradeType, branch, isArea, branchArea);
        }

        /// <summary>
        /// 获取待处理信息
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="branch"></param>
        /// <param name="tradeType"></param>
        /// <param name="dataGrant"></param>
        /// <param name="dataItemClsv"></param>
        /// <param name="dataItemBrandv"></param>
        /// <param name="isArea"></param>
        /// <param name="branchAreav"></param>
        /// <returns></returns>
        public List<TipModData> GetNoticeTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv, string dataItemBrandv,
            bool isArea, string branchAreav)
        {
            // The data-grant, class and brand strings and the area flags are passed through
            // unchanged, so their format is set by the tip service.
            List<TipModData> lstNoticeTip = _tipMsg.GetNoticeTip(operId, branch, tradeType, dataGrant,
                dataItemClsv, dataItemBrandv, isArea, branchAreav);

            return lstNoticeTip;
            
        }

        /// <summary>
        /// 获取待处理信息
        /// </summary>
        /// <param name="operId"></param>
        /// <returns></returns>
        public List<TipModData> GetNoticeTip(string operId)
        {
            List<TipModData> lstNoticeTip = _tipMsg.GetNoticeTip(operId);

            return lstNoticeTip;
        }

        /// <summary>
        /// 获取未审批单据信息
        /// </summary>table
        /// <param name="operId"></param>
        /// <param name="branch"></param>
        /// <param name="tradeType"></param>
        /// <param name="dataGrant"></param>
        /// <param name="dataItemClsv"></param>
        /// <param name="dataItemBrandv"></param>
        /// <param name="isArea"></param>
        /// <param name="branchAreav"></param>
        /// <returns></returns>
        public List<TipModData> GetUnApproveSheetTip(string operId, string branch, string tradeType, string dataGrant,
            string dataItemClsv, string dataItemBrandv,
            bool isArea, string branchAreav)
        {
            // Pass-through to the tip service with the same scoping arguments as GetNoticeTip.
            List<TipModData> lstNoticeTip = _tipMsg.GetUnApproveSheetTip(operId, branch, tradeType,
                dataGrant, dataItemClsv, dataItemBrandv, isArea, branchAreav);

            return lstNoticeTip;
        }

      

        /// <summary>
        /// 获取未审批单据信息
        /// </summary>
        /// <param name="operId"></param>
        /// <returns></returns>
        public List<TipModData> GetUnApproveSheetTip(string operId)
        {
            var lstTip=_tipMsg.GetUnApproveSheetTip(operId);

            return lstTip;
        }

        /// <summary>
        /// 首页销售统计
        /// </summary>
        /// <param name="beginDate">开始日期（零点：2016-11-11 00:00:00）</param>
        /// <param name="endDate">结束日期（0点：2016-11-11 23:59:59）</param>
        /// <param name="branchNo">门店号</param>
        /// <returns></returns>
        public SaleStatistic GetHomeSaleSheet(DateTime beginDate, DateTime endDate,string branchNo)
        {
            // Returns the statistics exactly as the service builds them, with no price-right
            // masking; compare the operId overload below.
            var sheet = _homeSheet.SaleStatistics(beginDate, endDate, branchNo);
            return sheet;
        }
        /// <summary>
        /// 首页销售统计
        /// </summary>
        /// <param name="operId">操作员</param>
        /// <param name="dateFlag">今日，昨日，本周，上周等标识</param>
        /// <param name="branchNo">门店号</param>
        /// <returns></returns>
        public EVMETOR.ESHOP5.Domain.Admin.Contract.SaleStatistic GetHomeSaleSheet(string operId,string dateFlag,string branchNo)
        {
            // A missing operator or date flag returns an empty statistic rather than throwing.
            if (string.IsNullOrEmpty(operId)) {
                return new SaleStatistic();
               
            }
            if (string.IsNullOrEmpty(dateFlag)) {
                return new EVMETOR.ESHOP5.Domain.Admin.Contract.SaleStatistic();
            }
            // An operator whose home_data_flag is "0" gets an empty statistic, so no figures are
            // computed for them.
            t_sys_operator oper = this._operSrv.GetOperator(operId);
            if (oper.home_data_flag == "0") {
                return new SaleStatistic();
            }
           
            var sheet = _homeSheet.SaleStatistics(operId, dateFlag, branchNo);

            //销售利润香黑 和 销售额  需要进行权限判断
            OperGrantService operGrant = new OperGrantService();
            // Price rights decide which figures stay visible; the sheet is computed in full first
            // and then masked.
            List<PriceGrantType> priceGrant = operGrant.GetPriceRights(operId);
          
            //总经理，零售价查看  =0  和  进价查看 = 2 看到销售利润
            if (!(priceGrant.Contains(PriceGrantType.Sale) || priceGrant.Contains(PriceGrantType.Purchase)))
            {
                // Profit is zeroed unless the operator holds the Sale or Purchase price right; for
                // example an operator with only SaleCost sees the sales amount but a profit of 0.
                sheet.SaleSaleProfitAmt = Math.Round(0M, 2);
            }
            //总经理，零售价查看  =0  和  进价查看 = 3 看到销售额
            if (!(priceGrant.Contains(PriceGrantType.Sale) || priceGrant.Contains(PriceGrantType.SaleCost)))
            {
                // The sales amount is zeroed unless the operator holds Sale or SaleCost; an
                // operator with only Purchase therefore sees profit but a sales amount of 0.
                sheet.SaleAmt = Math.Round(0M, 2);
            }
            return sheet;
        }
        #region[门店授权]

        /// <summary>
        /// 门店授权
        /// </summary>
        /// <param name="operId">操作员号</param>
        /// <param name="isArea">是否商管</param>
        /// <param name="loginBranchNo">登录门店号</param>
        /// <returns></returns>
        public GrantBranch GetGrantBranch(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            // Branch scope for an operator comes from the grant service; GetGrantBranch2 below
            // builds a similar scope directly from the branch table.
            var granchBranch = _operGrant.GetGrantBranch(operId, loginBranchNo, isAreaOper, branchAreaNo);
            return granchBranch;
        }
         /// <summary>
        /// 门店授权 BOSS3.0门店限额查询专用 
        /// </summary>
        /// <param name="operId">操作员号</param>
        /// <param name="isArea">是否商管</param>
        /// <param name="loginBranchNo">登录门店号</param>
        /// <returns></returns>
        public GrantBranch GetGrantBranch1(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type="-1")
        {
            // The type argument defaults to "-1" and is passed unchanged to the grant service.
            var granchBranch = _operGrant.GetGrantBranch1(operId, loginBranchNo, isAreaOper, branchAreaNo,type);
            return granchBranch;
        }

        /// <summary>
        /// Builds the branch scope as one deferred LINQ query and runs it once at the end; branches
        /// with trade type "5" or "6" are never included. Operator "1001" gets IsAllBranch = true,
        /// but GrantBranchList is still filled with every remaining branch.
        /// </summary>
        public GrantBranch GetGrantBranch2(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type = "-1")
        {
            var result = new GrantBranch();
            string[] tradeTypeArr = { "5", "6" };//不包含这些交易类型
            var queryBranchList = _rep.t_bd_branch_info.Where(t => !tradeTypeArr.Contains(t.trade_type));
            if (operId == "1001")
            {
                result.IsAllBranch = true;
            }
            else
            {
                result.IsAllBranch = false;
                // The area path applies only when the operator is flagged as area and has a
                // non-empty area number; otherwise it falls through to the login-branch checks.
                if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo))
                {
                    #region 大区授权
                    if (loginBranchNo == "0000")
                    {
                        //总仓不显示
                        queryBranchList = queryBranchList.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim()));
                        // Type "0" keeps branches whose header is "0000" and whose trade type is
                        // not "1"; type "1" drops branches whose header is any trade-type-"1"
                        // branch; any other type, including the default "-1", adds no filter.
                        switch (type)
                        {
                            case "0":
                                queryBranchList = queryBranchList.Where(t => t.branch_header == "0000" && t.trade_type != "1");
                                break;
                            case "1":
                                // The trade-type-"1" branch numbers are loaded into memory first
                                // so the next filter can test header membership against that list.
                                var chainStoreBranch = _rep.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                                queryBranchList = queryBranchList.Where(t => !chainStoreBranch.Contains(t.branch_header));
                                break;
                        }
                    }
                    else
                    {
                        // An area operator logged into any branch other than "0000" sees only that
                        // branch.
                        queryBranchList = queryBranchList.Where(t => t.branch_no == loginBranchNo);
                    }


                    #endregion
                }
                else if (loginBranchNo != "0000")
                {
                    // The login branch's own trade type decides the scope: trade type "1" adds its
                    // child branches, any other type, or a branch not found, limits the scope to
                    // the login branch alone.
                    var pareBranchInfo = _rep.t_bd_branch_info.Where(e => e.branch_no == loginBranchNo).FirstOrDefault();
                    if (pareBranchInfo != null && pareBranchInfo.trade_type == "1")
                    {
                        // For example, logged into branch "0012" with trade type "1", the scope is
                        // "0012" itself plus every branch whose branch_header is "0012".
                        queryBranchList = queryBranchList.Where(t => (t.branch_header != "0000" && t.branch_header == loginBranchNo) || t.branch_no == loginBranchNo);
                    }
                    else
                    {
                        queryBranchList = queryBranchList.Where(t => t.branch_no == loginBranchNo);
                    }
                }
                else
                {
                    switch (type)
                    {
                        case "0":
                            // With type "0", an operator holding the super-grant flag keeps every
                            // branch; others are limited to branches under header "0000" that are
                            // not trade type "1".
                            if (!_operGrant.SuperGrant_flag(operId))
                            {
                                queryBranchList = queryBranchList.Where(t => t.branch_header == "0000" && t.trade_type != "1");
                            }
                            break;
                        case "1":
                            var chainStoreBranch = _rep.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                            queryBranchList = queryBranchList.Where(t => !chainStoreBranch.Contains(t.branch_header));
                            break;
                    }
                }
            }
            // All filters above are composed before this point, so the database is queried here,
            // once.
            result.GrantBranchList = queryBranchList.ToList();

            return result;
        }

        /// <summary>
        /// 是否属于加盟店
        /// 加盟店里面的员工 只能查看自己门店的资料
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public bool IsBelongJiameng(string branch_no)
        {
            //如果在加盟店管理的登录的员工 是否管理加盟店的员工 比如加盟店001管理员 是否管理加盟门店0000
            var results = (from b1 in _rep.t_bd_branch_info
                          join b2 in _rep.t_bd_branch_info
                               on b1.branch_header equals b2.branch_no
                               where b1.branch_no == branch_no
                               && b2.trade_type == "1"//加盟店 交易类型是1
                           select b1).Count();
            return results > 0;
        }
        #endregion
        #region[登录记录员工退出时间]

        /// <summary>
        /// 登录记录员工退出时间
        /// </summary>
        /// <param name="operId"></param>
        public void RecordLastOperTime(string operId)
        {
            _logOut.RecordLastTime(operId);
        }

        /// <summary>
        /// pad是否锁定员工退出
        /// </summary>
        /// <param name="operGuid"></param>
        /// <param name="serverIP"></param>
        /// <param name="branchNo"></param>
        /// <param name="operId"></param>
        /// <param name="oneKey"></param>
        public void LockLogOut(string operGuid, string serverIP, string branchNo, string operId, ref string msg,string oneKey= "")
        {
            // The message is returned through the ref parameter msg, set by the logout service.
            _logOut.LockLogOut(operGuid, serverIP, branchNo, operId, ref msg, oneKey);
        }
        #endregion
        #region[首页菜单快捷方式]
        /// <summary>
        /// 获取首页菜单快捷方式
        /// </summary>
        /// <param name="operId"></param>
        /// <returns></returns>
        public List<ShootMenuDTO> GetDeskTopList(string operId,string tradeType)
        {
            //根据操作员权限，获取可进入的菜单功能集合
            List<OperationRights> leftMenuList = _operGrant.GetOperationRights(operId, tradeType);
            // A separate repository instance is created here rather than using the shared _rep.
            EvmetorRepository rep = new EvmetorRepository();
            //获取该操作员的所有首页菜单
            var desktopList = rep.t_sys_oper_desktop.Where(t=>t.oper_id == operId).ToList();

            // Inner join on menu id: each desktop row is returned only if its menu is in the
            // rights list, and the display name comes from the rights entry.
            var deskTopMenus = (from g in leftMenuList
                        join d in desktopList on g.menuId equals d.menu_id
                        select new ShootMenuDTO { menuId=d.menu_id, menuName= g.menuName}).ToList();

            return deskTopMenus;
        }

        /// <summary>
        /// 更改用户首页菜单
        /// </summary>
        /// <param name="operId"></param>
        /// /// <param name="menuIds"></param>
        /// <returns></returns>
        public bool SetDeskTopList(string operId,List<string> menuIds)
        {
            // A fresh repository is used so the transaction below covers only these shortcut
            // changes.
            EvmetorRepository rep = new EvmetorRepository();
            var allDeskDB = rep.t_sys_oper_desktop.Where(t => t.oper_id == operId).ToList();//该用户的所有首页菜单快捷方式,数据库现有的
            List<string> allDList = allDeskDB.Select(t => t.menu_id).ToList();
            //要删除的
            List<t_sys_oper_desktop> toDeleteList = allDeskDB.Where(t => !menuIds.Contains(t.menu_id)).ToList();
            //要插入的
            List<t_sys_oper_desktop> toInsertList = new List<t_sys_oper_desktop>();
            List<string> addmenuIds = menuIds.Where(t => !allDList.Contains(t)).ToList();
            foreach (var mid in addmenuIds)
            {
                t_sys_oper_desktop dd = new t_sys_oper_desktop()
                {
                    menu_id = mid,
                    oper_id = operId
                };
                toInsertList.Add(dd);
            }
            // With nothing to add or remove, it returns true without opening a transaction.
            if (toDeleteList.Count <=0 && toInsertList.Count<=0) {
                //没有变化
                return true;
            }
            // Deletes and inserts are saved in one transaction so the shortcut list is never left
            // half-updated.
            var transaction = rep.Database.BeginTransaction();
            try {
                if (toDeleteList.Count > 0) {
                    rep.t_sys_oper_desktop.RemoveRange(toDeleteList);
                }
                if (toInsertList.Count > 0)
                {
                    rep.t_sys_oper_desktop.AddRange(toInsertList);
                }
                rep.SaveChanges();
                transaction.Commit();
                return true;
            }
            catch (Exception ex) {
                // Any failure while saving rolls back both the deletes and the inserts and is
                // reported as false instead of being thrown.
                transaction.Rollback();
                return false;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }
        #endregion

        public t_sys_customer GetRegisterCustomer() {
            // Returns the first customer row with no ordering, or null when the table is empty.
            var CustomerInfo = base.Repository.t_sys_customer.FirstOrDefault();
            return CustomerInfo;
        }

         #region[首页超市销售统计]

        /// <summary>
        /// 获取首页超市的销售统计
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="isAreaOper"></param>
        /// <param name="branchAreaNo"></param>
        /// <returns></returns>
        public ChartTimeSaleDTO GetTimeSaleForChart(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            // Counts distinct sale flows per hour for yesterday and today and places them in two
            // arrays indexed by hour plus one.
            ChartTimeSaleDTO result = new ChartTimeSaleDTO();
            // Placeholder {0} appears in both halves of the union and is filled once with the
            // branch filter; aDay -1 marks yesterday's rows and 1 marks today's.
            string sql = @"select aDay=-1, aHour = DATEPART(hh,oper_date)+1,aCount = count(distinct flow_no)
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @ytbeginDate and @ytendDate ) 
                        {0}
                        group by DATEPART(hh,oper_date)
                        union all
                        select aDay=1, aHour = DATEPART(hh,oper_date)+1,count = count(distinct flow_no) 
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @tdbeginDate and @tdendDate ) 
                        {0}
                        group by DATEPART(hh,oper_date)";
            // Day bounds are built by formatting the date and parsing it back: yesterday runs from
            // 00:00:00 to 23:59:59, and today likewise.
            var yesterdayBegin = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"));
            var yesterdayEnd = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"));
            var todayBegin = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            var todayEnd = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
            // Type "0" is the scope rule used for this chart; see GetGrantBranch2.
            GrantBranch grantBranch = this.GetGrantBranch2(operId, loginBranchNo, isAreaOper, branchAreaNo, "0");
            List<SqlParameter> branchParam = new List<SqlParameter>();
            if (!grantBranch.IsAllBranch)
            {
                // Several branches get one numbered parameter each, @branchNo0, @branchNo1 and so
                // on, so only generated names are put into the SQL text and the branch numbers
                // travel as parameter values.
                if (grantBranch.GrantBranchList.Count > 1)
                {
                    var branchNos = grantBranch.GrantBranchNoList().ToList();
                    List<string> branchParamNames = new List<string>();
                    for (int i = 0; i < branchNos.Count; i++)
                    {
                        branchParamNames.Add("@branchNo" + i);
                        branchParam.Add(new SqlParameter("@branchNo" + i, branchNos[i]));
                    }
                    // left(branch_no,4) compares only the first four characters of the sale's
                    // branch number with the granted numbers.
                    sql = string.Format(sql, " and left(branch_no,4) in (" + string.Join(",", branchParamNames) + ")");
                }
                else
                {
                    // Otherwise the filter uses a single @branchNo bound to the first entry of
                    // GrantBranchNoList.
                    sql = string.Format(sql, " and left(branch_no,4)=@branchNo");
                    branchParam.Add(new SqlParameter("@branchNo", grantBranch.GrantBranchNoList()[0]));
                }
            }
            else
            {
                // With all branches granted, the placeholder becomes a no-op condition so the SQL
                // stays valid.
                sql = string.Format(sql, " and 1=1 ");
            }

            List<SqlParameter> sqlParam = new List<SqlParameter> 
            {
                new SqlParameter("@ytbeginDate",yesterdayBegin),
                new SqlParameter("@ytendDate",yesterdayEnd),
                new SqlParameter("@tdbeginDate",todayBegin),
                new SqlParameter("@tdendDate",todayEnd)
            };
            sqlParam.AddRange(branchParam);
            // The query runs inside a read-uncommitted transaction so it reads rows without
            // waiting on locks held by other writers; the transaction is only disposed, never
            // committed.
            var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var queryResult = this.Repository.Database.SqlQuery<ChartTimeSaleRptDTO>(sql, sqlParam.ToArray());
                var listResult = queryResult.ToList();
                List<ChartTimeSaleRptDTO> lstYesterday = listResult.Where(t => t.aDay == -1).ToList();
                List<ChartTimeSaleRptDTO> lstToday = listResult.Where(t => t.aDay == 1).ToList();
                if (lstYesterday.Count > 0)
                {
                    // Index 0 is never filled because aHour is the hour plus one: a sale at 13:45
                    // has DATEPART 13, so aHour is 14 and its count lands in index 14; hours with
                    // no sales keep the array's default value.
                    for (int i = 1; i < result.YesterdaySale.Length; i++)
                    {
                        var tmpSale = lstYesterday.FirstOrDefault(t => t.aHour == i);
                        if (tmpSale != null)
                        {
                            result.YesterdaySale[i] = tmpSale.aCount;
                        }
                    }
                }
                if (lstToday.Count > 0)
                {
                    for (int i = 1; i < result.TodaySale.Length; i++)
                    {
                        var tmpSale = lstToday.FirstOrDefault(t => t.aHour == i);
                        if (tmpSale != null)
                        {
                            result.TodaySale[i] = tmpSale.aCount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
            return result;
        }


        /// <summary>
        /// 获取平板二维码地址
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <param name="branch"></param>
        /// <param name="isArea"></param>
        /// <param name="branchArea"></param>
        /// <returns></returns>
        public string GetQcodeUrl(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            // The tablet QR path depends only on operId; the other arguments are not read.
            return SetQcodeCreate(operId);
        }

        /// <summary>
        /// 生成二维码url
        /// </summary>
        /// <returns></returns>
        public string SetQcodeCreate(string operId)
        {
            // A configured image named by sys_mobile2_name, or PhoneWeb2.png when the setting is
            // empty, takes precedence over a generated QR code.
            string serUrl = "../../PhoneWeb/image/";
            string tmpFilename = GetSystemValByVarId("sys_mobile2_name");
            tmpFilename =(tmpFilename == "") ? "PhoneWeb2.png" : tmpFilename;
            string logourl = "";
            System.IO.FileInfo file = new FileInfo(HttpContext.Current.Server.MapPath(serUrl + tmpFilename));
            if (file.Exists)
            {
                logourl = "../PhoneWeb/image/" + tmpFilename;
            }
            else
            {
                // Without that file a QR image is produced through GetQrCode and its returned name
                // is appended to the image folder path.
                logourl = "../PhoneWeb/image/" + GetQrCode(operId);
            }

            return logourl;
        }

        /// <summary>
        /// 获取boss3口令二维码地址
        /// </summary>
        public string GetBoss3QcodeUrl(string operId, string tradeType, string lockNo)
        {
            #region [增值功能判断]
            // The value-added setting "vafunc_26" is read and checked before any remote call.
            var vafunc = base.SysSettingSrv.GetSystemValByVarId("vafunc_26", "", true);
            if (!string.IsNullOrEmpty(vafunc))
            {
                // A non-empty setting value returns an empty path immediately.
                return "";
            }

            string ymd = string.Empty;
            // When LockOper reports the function as open the method also returns an empty path, so
            // the remote service is reached only after this check.
            bool Opend = LockOper.ValueAddedFunV2("26", vafunc, GlobalContext.Gvar.LoginBranchNo, ref ymd);
            if (Opend) return "";
            #endregion

            //储存路径
            string UploadPath = HttpContext.Current.Server.MapPath("~");
            string boss3flodername = "BossAssist3";
            string dirPath = System.IO.Path.Combine(UploadPath, boss3flodername);

            string defaultPicFile = "boss3_xcx.jpg";
            string tmpFile = "boss3_qrcode.jpg";
            string resurl = "";


            if (!System.IO.Directory.Exists(dirPath))
            {
                System.IO.Directory.CreateDirectory(dirPath);
            }
            // The default picture path is kept as the fallback result; if that file is missing the
            // fallback is an empty string.
            if (System.IO.File.Exists(System.IO.Path.Combine(dirPath, defaultPicFile)))
            {
                resurl = "/" + boss3flodername + "/" + defaultPicFile;
            }

            // An empty lock number, or "0000000", returns the fallback without contacting the
            // service.
            if (string.IsNullOrEmpty(lockNo) || "0000000".Equals(lockNo)) { //如果参数为空返回默认图片
                return resurl;
            }

            string reqPostUrl = "http://boss.cloud-service.example/api/services/app/ShopInfoService/OfflineGetShopInfo";
            string boss3guid = base.SysSettingSrv.GetSystemValByVarId("boss3autoreg_guid", "");
            // Without the stored boss3autoreg_guid setting no request key can be built, so the
            // fallback is returned.
            if (string.IsNullOrEmpty(boss3guid))
            {
                return resurl;
            }
            // The request body is a JSON object whose dogno field is the lock number and the GUID
            // joined by an underscore.
            string json = "{\"dogno\":\"" + lockNo + "_" + boss3guid + "\"}";
            try
            {
                string jsonResult = HttpHelper.PostJson(reqPostUrl, json);
                if (string.IsNullOrEmpty(jsonResult))
                {
                    return resurl;
                }

                var result = JObject.Parse(jsonResult);
                // A missing success field counts as false; the result object must also be present
                // before its qrurl is read.
                bool success = result["success"] != null ? result["success"].ToObject<bool>() : false;

                var jResult = result["result"];
                if (success && jResult != null)
                {
                    string qrurl = jResult["qrurl"].ToObject<string>();
                    if (!string.IsNullOrEmpty(qrurl))
                    {
                        // Requests share one output file, so the download and any cleanup are done
                        // under a lock to keep two threads from writing it at once.
                        lock (_lock) //多线程问题，加锁
                        {
                            string desFileName = System.IO.Path.Combine(dirPath, tmpFile);
                            if (!ReqPicUrl(qrurl, desFileName))//请求失败
                                                               //如果文件已经存在，是否删除
                            {
                                // When the download fails, a file left from an earlier run is
                                // deleted so the check below falls back to the default picture.
                                if (System.IO.File.Exists(desFileName))
                                {
                                    System.IO.File.Delete(desFileName);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception during the request, parsing or download returns an empty path
                // rather than the fallback.
                return "";
            }

            // A downloaded image on disk wins over the default picture; this also covers a file
            // kept from an earlier successful call.
            if (System.IO.File.Exists(System.IO.Path.Combine(dirPath, tmpFile)))
            {
                return "/" + boss3flodername + "/" + tmpFile;
            }
            else
            {
                return resurl;
            }
        }
        /// <summary>
        /// Downloads an image from reqUrl, decodes it with System.Drawing and saves it as JPEG at
        /// fileUrl whatever its source format; any failure is reported as false and the response
        /// stream is closed either way.
        /// </summary>
        private bool ReqPicUrl(string reqUrl, string fileUrl)
        {
            System.IO.Stream stream = null;
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)System.Net.WebRequest.Create(reqUrl);
                stream = httpReq.GetResponse().GetResponseStream();

                Image img = Image.FromStream(stream);
                img.Save(fileUrl, System.Drawing.Imaging.ImageFormat.Jpeg);

                img.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }

        }
        /// <summary>
        /// BOSS3门店是否绑定
        /// </summary>
        /// <param name="tradeType"></param>
        /// <param name="lockno"></param>
        /// <returns></returns>
        public bool IsBoss3ShopidBind(string tradeType, string lockno)
        {
            // An empty lock number, or "00000000", counts as bound without any check.
            if (string.IsNullOrEmpty(lockno) || "00000000".Equals(lockno))
            {
                return true;
            }
            var vafunc = base.SysSettingSrv.GetSystemValByVarId("vafunc_26", "", true);
            if (!string.IsNullOrEmpty(vafunc))
            {
                string ymd = string.Empty;
                // When the value-added setting exists and LockOper reports the function as open,
                // the shop counts as bound.
                bool Opend = LockOper.ValueAddedFunV2("26", vafunc, GlobalContext.Gvar.LoginBranchNo, ref ymd);
                if (Opend) //如果增值功能关闭，当ok处理
                    return true;
            }

            // The cache key is constant, so one cached answer is reused for every lockno until it
            // expires.
            string cachekey = "boss3bind";
            //缓存中是否存在
            object saveRes = EVMETOR.Common.CacheHelper.Get(cachekey);
            if (saveRes == null)
            {
                string boss3guid = base.SysSettingSrv.GetSystemValByVarId("boss3autoreg_guid", "");
                string reqPostUrl = "http://boss.cloud-service.example/api/services/app/ShopInfoService/OfflineGetShopIsBind";
                // The service is asked about the same lock-number and GUID key that
                // GetBoss3QcodeUrl sends.
                string json = EVMETOR.ESHOP5.Common.HttpHelper.PostJson(reqPostUrl, "{\"dogno\":\"" + lockno + "_" + boss3guid + "\"}");
                if (!string.IsNullOrEmpty(json))
                {
                    var jsonObj = JObject.Parse(json);
                    // The stored and returned value is the negation of result.success from the
                    // response; it is cached with a lifetime of 30 * 60, that is 1800, in
                    // CacheHelper's units.
                    bool resbind = !jsonObj["result"]["success"].ToObject<bool>();
                    EVMETOR.Common.CacheHelper.Insert(cachekey, resbind, 30 * 60);//加入到缓存中
                    return resbind;
                }
                // An empty response returns false and is not cached, so the next call queries the
                // service again.
                return false;
            }
            else
            {
                return (bool)saveRes;
            }
        } 
        #endregion
    }
}
