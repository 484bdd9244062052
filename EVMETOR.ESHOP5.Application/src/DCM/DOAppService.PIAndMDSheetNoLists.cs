/*
 * Builds the sheet-number pick lists for the PI and MD voucher screens on DOAppService. Each query
 * method collects filter predicates in a list, picks an order-by expression from the sort column,
 * passes both with the paging arguments to Repository.Query, and hands the resulting masters to a
 * converter with the same sort and direction. The PI list reads t_pm_sheet_master, accepting
 * order_status null, "0" or "1". The MD list reads t_im_sheet_master, also accepting status "3",
 * and its branch filter depends on the login branch, area mode and DcmInOut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO,//小计DTO,单据明细DTO,单据DTO,主表
        BaseBarcodeQtyDTO,//扫码数量DTO
        t_im_sheet_master,//订单主表
        t_im_sheet_detail//订单明细表
    >
    {
        #region 自定义方法

        /// <summary>
        /// 获得可用的单据编号
        /// </summary>
        /// <param name="curBranchNo">当前操作人的机构</param>
        /// <param name="doBranchNo">配送机构</param>
        /// <param name="isArea">是否为地区</param>
        /// <param name="areaNo">地区代码</param>
        /// <param name="query">单据编号查询的字符</param>
        /// <param name="sort">排序列</param>
        /// <param name="isASC">是否升序</param>
        /// <param name="pageIndex">分页时的页号, 第一页 为 1（不分页传入NULL）</param>
        /// <param name="pageSize">分页时的页大小（不分页传入NULL）</param>
        /// <param name="total">输出符合条件记录的总数</param>
        /// <returns>单据编号列表</returns>
        public List<object> QuerySheetNoListForPI(string curBranchNo, string doBranchNo, bool isArea, string areaNo, string query, string sort, bool isASC, int? pageIndex, int? pageSize, out int total)
        {
            //创建需要返回查询结果
            List<object> resultList = new List<object>();
            // Every expression added here applies as a condition; query must be non-null because
            // it is trimmed before the emptiness check.
            var outMasterList = new List<Expression<Func<t_pm_sheet_master, bool>>>();
            // The setting only affects the branch filter below. That filter is skipped only when
            // curBranchNo is "0000", isArea is false and BranchInOutByCenter() returns true; any
            // other combination keeps only sheets whose branch_no starts with the same four
            // characters as doBranchNo, e.g. "0012" matches "001201", and doBranchNo then needs at
            // least four characters after trimming.
            IPOSetting SettingService = new POSetting();

            //收货领域交易类型全是PI的入库单
            outMasterList.Add(m => m.trans_no == "PI");

            //查询字符串
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // A substring match, so a query of "01" matches any sheet number containing "01";
                // whitespace-only input adds no filter.
                outMasterList.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            //直营门店查询 所有门店的pi单，加盟门店只能看到自己门店与直营店的
            if (curBranchNo != "0000" || isArea || !SettingService.BranchInOutByCenter())
            {
                //非直营门店时只显示 自己送自己仓库 以及门店调拨给总部的
                outMasterList.Add(m => m.branch_no.Trim().Substring(0, 4).Equals(doBranchNo.Trim().Substring(0, 4)));
            }

            //单据状态 正式单据 已审核未确认 或者 已确认 有历史数据情况
            outMasterList.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));

            //生成排序表达式
            Expression<Func<t_pm_sheet_master, object>> orderby = CreateOrderByExpressionByPIVoucher(sort);

            //查询并输出结果
            IQueryable<t_pm_sheet_master> masters = this.Repository.Query<t_pm_sheet_master, object>(outMasterList, orderby, isASC, pageIndex, pageSize, out total);
            // The paged masters are replaced by the converter's output, which also receives sort
            // and isASC; total was already set by the repository call.
            resultList = Convert2SheetNoPIDTOByOrder(masters, sort, isASC);

            return resultList;
        }

        /// <summary>
        /// 按排序表达式（用于门店采购验收单）
        /// </summary>
        /// <param name="sort">排序列</param>
        /// <returns>排序字典</returns>
        protected Expression<Func<t_im_sheet_master, object>> CreateOrderByExpressionByMDVoucher(string sort)
        {
            // Null sort is turned into "" so the switch never sees null and falls to the default.
            Expression<Func<t_im_sheet_master, object>> orderby = null;
            sort = sort ?? "";
            switch (sort)
            {
                case "sheet_no": //如果是根据Code排序
                    ParameterExpression pe_po_Code = Expression.Parameter(typeof(t_im_sheet_master), "e");
                    // Builds e => e.sheet_no through the getter declared on BaseSheetMaster;
                    // sheet_no is a string, so the body fits the object-returning lambda without a
                    // conversion.
                    orderby = Expression.Lambda<Func<t_im_sheet_master, object>>(Expression.Property(pe_po_Code, typeof(BaseSheetMaster).GetMethod("get_sheet_no")), pe_po_Code);
                    break;
                case "order_status": //如果是根据单据状态排序
                    ParameterExpression pe_orderstatus = Expression.Parameter(typeof(t_im_sheet_master), "e");
                    // Same pattern, using the order_status getter declared on BaseBusinessMaster.
                    orderby = Expression.Lambda<Func<t_im_sheet_master, object>>(Expression.Property(pe_orderstatus, typeof(BaseBusinessMaster).GetMethod("get_order_status")), pe_orderstatus);
                    break;
                case "work_date": //如果是根据生成日期排序
                    // work_date is wrapped in an anonymous object so the expression returns
                    // object.
                    orderby = e => new { e.work_date };
                    break;
                default:
                    ParameterExpression pe_a_ContractDate = Expression.Parameter(typeof(t_im_sheet_master), "e");
                    // Any unrecognised sort value, including "", orders by sheet_no, the same as
                    // the "sheet_no" case.
                    orderby = Expression.Lambda<Func<t_im_sheet_master, object>>(Expression.Property(pe_a_ContractDate, typeof(BaseSheetMaster).GetMethod("get_sheet_no")), pe_a_ContractDate);
                    break;
            }
            return orderby;
        }

        /// <summary>
        /// 获得可用的单据编号
        /// </summary>
        /// <param name="sheetType">配送单类型</param>
        /// <param name="loginBranchNo">操作人的机构</param>        
        /// <param name="tradeType">交易类型</param>
        /// <param name="query">单据编号查询的字符</param>
        /// <param name="sort">排序列</param>
        /// <param name="isASC">是否升序</param>
        /// <param name="pageIndex">分页时的页号, 第一页 为 1（不分页传入NULL）</param>
        /// <param name="pageSize">分页时的页大小（不分页传入NULL）</param>
        /// <param name="total">输出符合条件记录的总数</param>
        /// <param name="isArea">是否为地区</param>
        /// <param name="areaNo">地区代码</param>
        /// <returns>单据编号列表</returns>
        public List<object> QuerySheetNoListForMD(string sheetType, string loginBranchNo, string tradeType, string query, string sort, bool isASC, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            //创建需要返回查询结果
            List<object> resultList = new List<object>();
            // The first condition keeps only sheets of the requested trans_no whose db_no is "+".
            var outMasterList = new List<Expression<Func<t_im_sheet_master, bool>>>();
            //交易类型为--门店采购验收单 w_md_po
            outMasterList.Add(m => m.trans_no == sheetType && m.db_no == "+");

            //查询字符串
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                outMasterList.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            //操作人的机构
            if (loginBranchNo == "0000")
            {
                if (isArea)
                {
                    // For headquarters in area mode, the granted branch list is fetched once and
                    // matched against d_branch_no, the destination branch, rather than branch_no.
                    List<string> branchNoList = new OperGrantService().GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    outMasterList.Add(m => branchNoList.Contains(m.d_branch_no));

                }
                else
                {
                    //只读取分拨出库单
                    if (!DcmInOut)
                    {
                        // For headquarters outside area mode, sheets are limited to branch_no
                        // starting with "0000" only when DcmInOut is false; when it is true, no
                        // branch filter is added.
                        outMasterList.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
                    }
                }
            }
            else
            {
                // Other logins see only sheets whose branch_no starts with their own number, e.g.
                // "0012" matches "001203"; a login number that is not four characters long never
                // matches.
                outMasterList.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
            }

            //单据状态 正式单据 已审核未确认
            outMasterList.Add(m => m.approve_flag == "1");
            //单据状态 正式单据 psApprove往已审核或者已确认状态(我们系统没有审核环节)
            outMasterList.Add(m => m.order_status == null || m.order_status == "0" || m.order_status == "1" || m.order_status == "3");

            //生成排序表达式
            Expression<Func<t_im_sheet_master, object>> orderby = CreateOrderByExpressionByMDVoucher(sort);

            //查询并输出结果
            IQueryable<t_im_sheet_master> masters = this.Repository.Query<t_im_sheet_master, object>(outMasterList, orderby, isASC, pageIndex, pageSize, out total);
            // The converter receives the same sort and direction used to build the order-by
            // expression.
            resultList = Convert2SheetNoMDDTOByOrder(masters, sort, isASC);

            return resultList;
        }

        #endregion
    }
}
