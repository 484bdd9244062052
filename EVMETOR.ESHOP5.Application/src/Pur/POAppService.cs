/*
 * Supplies the purchase-order specific steps of a generic purchase workflow: each override builds
 * a fresh t_pm_sheet_master or t_pm_sheet_detail from a DTO with only the fields its operation
 * (create, edit, approve, stop) sets. The approve and stop pairs work together: the Create method
 * stamps the operator and the current time onto the entity, and the matching Deal method copies
 * those values back into the DTO. It also resolves stock for reference lookups and names barcode
 * export files.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        private static bool _isItemExactMatch = false;

        /// <summary>
        /// 创建一个采购单数据库实体
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(POMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null entity instead of an exception, so callers must handle
            // null.
            if (dto == null)
            {
                return null;
            }

            t_pm_sheet_master newMaster = new t_pm_sheet_master();
            newMaster.branch_no = dto.branch_no;  //门店编码
            newMaster.order_man = dto.order_man;  //下单人
            newMaster.memo = dto.memo;    //备注
            newMaster.supcust_no = dto.sup_no;   //供应商编码
            newMaster.valid_date = dto.valid_date;  //有效日期
            newMaster.oper_date = DateTime.Now;   //创建时间
            newMaster.oper_id = operId;      //创建人
            newMaster.time_stamp = dto.time_stamp;//时间戳

            // The sheet number comes from the sheet-number service with the "PO" prefix and the
            // login branch passed in, not dto.branch_no; branch_flag also takes the login branch.
            newMaster.sheet_no = _sheetNoSrv.GetSheetNo("PO", branchNo);  //单据编号
            newMaster.branch_flag = branchNo;     //单据标志
            // A new order always starts unapproved and not stopped, whatever the DTO holds.
            newMaster.approve_flag = ApproveFlag.NotApproved;  //审核状态
            newMaster.order_status = OrderStatus.Not;        //终止状态
            newMaster.db_no = "+";      //进销存标识
            newMaster.trans_no = "PO";  //单据类型
            newMaster.audit_status="0";
            newMaster.voucher_no = dto.voucher_no;  //请购单号
            return newMaster;
        }

        /// <summary>
        /// Unlike create, there is no null check here, so a null DTO throws NullReferenceException.
        /// Only modified_id and modified_date are stamped; oper_id, oper_date and sheet_no
        /// generation are left to the original record.
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(POMasterDTO dto, string operId, string branchNo)
        {

            t_pm_sheet_master editMaster = new t_pm_sheet_master();
            editMaster.sheet_no = dto.sheet_no;  //单据编号
            editMaster.branch_no = dto.branch_no;  //门店编码
            editMaster.memo = dto.memo;   //备注
            editMaster.supcust_no = dto.sup_no;   //供应商编码
            editMaster.valid_date = dto.valid_date;  //有效日期
            editMaster.order_man = dto.order_man;    //下单人
            editMaster.time_stamp = dto.time_stamp;   //时间戳
            editMaster.modified_id = operId;     //创建(修改)人
            editMaster.modified_date = DateTime.Now;  //创建(修改)时间

            // Any edit resets the approval state to not approved.
            editMaster.approve_flag = ApproveFlag.NotApproved;  //审核状态
            editMaster.trans_no = "PO";    //单据类型
            editMaster.voucher_no = dto.voucher_no;  //请购单号
            return editMaster;
        }

        protected override t_pm_sheet_detail CreateDetail(string sheetNo, PODetailDTO dto)
        {
            // Detail rows are always built with order_qty and come_num at 0, ignoring any values
            // on the DTO, and the DTO's price lands in valid_price.
            t_pm_sheet_detail tempItem = new t_pm_sheet_detail();
            tempItem.flow_id = dto.flow_id;  //自增列标识
            tempItem.row_id = dto.row_id;    //与子单据的明细行相关联的序号
            tempItem.item_no = dto.item_no;  //商品编码
            tempItem.memo = dto.memo;        //备注
            tempItem.real_qty = dto.real_qty;  //标准数量
            tempItem.sale_price = dto.sale_price;  //零售价
            tempItem.sheet_no = sheetNo;     //单据编号
            tempItem.sub_amt = dto.sub_amt;  //标准金额
            tempItem.tax = dto.tax;          //商品税码
            tempItem.valid_price = dto.price;  //价格
            tempItem.order_qty = 0;          //订单数量
            tempItem.come_num = 0;           //进货数量
            tempItem.package_ratio = dto.package_ratio;  //换算比例
            return tempItem;


        }

        /// <summary>
        /// The approval entity carries identity, supplier and timestamp plus the reviewer, review
        /// time and Approved flag; memo is not copied.
        /// </summary>
        protected override t_pm_sheet_master CreateApproveMaster(POMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_pm_sheet_master newMaster = new t_pm_sheet_master();
            newMaster.sheet_no = dto.sheet_no;
            newMaster.branch_no = dto.branch_no;
            newMaster.supcust_no = dto.sup_no;   //供应商编码
            newMaster.valid_date = dto.valid_date;  //有效日期
            newMaster.order_man = dto.order_man;    //下单人
            newMaster.time_stamp = dto.time_stamp;  //时间戳
            newMaster.confirm_man = operId;  //复核人
            newMaster.work_date = DateTime.Now;  //复核日期
            newMaster.approve_flag = ApproveFlag.Approved;    //审核状态
            newMaster.trans_no = "PO";      //单据类型
            return newMaster;
        }

        protected override void DealApproveReturnMasterDTO(POMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is read back from the entity so the DTO shows the exact time
            // CreateApproveMaster stamped, while confirm_man and its display name come from the
            // current operator.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// A null DTO returns null. Stopping sets order_status to Stop and records the modifier,
        /// but leaves approve_flag untouched.
        /// </summary>
        protected override t_pm_sheet_master CreateStopMaster(POMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_pm_sheet_master newMaster = new t_pm_sheet_master();
            newMaster.sheet_no = dto.sheet_no;  //单据编号
            newMaster.branch_no = dto.branch_no;  //门店编码
            newMaster.supcust_no = dto.sup_no;  //供应商编码
            newMaster.valid_date = dto.valid_date;   //有效日期
            newMaster.order_man = dto.order_man;     //下单人
            newMaster.time_stamp = dto.time_stamp;   //时间戳
            newMaster.modified_id = operId;     //创建(修改)人
            newMaster.modified_date = DateTime.Now;   //创建(修改)时间

            newMaster.order_status = OrderStatus.Stop;  //终止状态
            newMaster.memo = dto.memo;   //备注

            return newMaster;
        }

        protected override void DealStopReturnMasterDTO(POMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            // modify_date mirrors master.modified_date, the time CreateStopMaster set, so DTO and
            // entity agree.
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }



        #region 参照信息

        /// <summary>
        /// loginBranchNo is not used here; the stock figure comes from the branch given in
        /// queryParams.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            // A missing "branchNo" key falls back to an empty string rather than throwing, and
            // that empty value is passed on to the stock lookup.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        #endregion

        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            // The base class builds the name from the sheet number, and the Chinese label for
            // "purchase order" is put in front of it.
            string fileName = base.GenerateItemBarcodeExportFileName(sheetNo);
            fileName = "采购订单" + fileName;
            return fileName;
        }
    }
}
