/*
 * Customizes a generic sheet-processing base service for one kind of sheet, stored in the shared
 * sheet master and detail tables. It does this mostly by overriding base hooks, so the base class
 * drives the order of calls. The three item-lookup hooks (entry, selection and scan) share one
 * filter. Approval builds a master that already carries approved status and the approving
 * operator. Line amounts are recomputed as price times real quantity. Edits copy only a fixed set
 * of detail fields onto the stored row.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService:
        BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO,CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO,
            t_im_sheet_master, t_im_sheet_detail>
    {
        #region 构造函数

        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Hands a CHValidator to the base class and creates one sheet-number service for each
        /// instance of this service.
        /// </summary>
        public CHAppService()
            : base(new CHValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        #endregion

        #region 重写父类方法

        /// <summary>
        /// Item entry, item selection and scanning all return the same filter list from
        /// CreateBaseWhereExpr, so a change there affects all three lookups.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Returns an empty DTO; no field of the master entity is copied into it.
        /// </summary>
        protected override CHMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new CHMasterDTO();
        }

        /// <summary>
        /// Copies the saved master's time_stamp onto the DTO being returned, and sets modify_name
        /// from the operator name. The operId and branch arguments are not used.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(CHMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        #region 审核

        /// <summary>
        /// Returns null for a null DTO. Otherwise it copies the identifying and party fields from
        /// the DTO. It then stamps confirm_man with operId, work_date with the current local time,
        /// and approve_flag as Approved.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var m = new t_im_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
            return m;
        }

        /// <summary>
        /// Returns true, so this hook never blocks approval and leaves err unchanged. sheet_no must
        /// be non-null and at least two characters long, or Substring throws before that return.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            var param = new SqlParameter[]
            {
                new SqlParameter("@sheet_id", SqlDbType.VarChar, 2),
                new SqlParameter("@sheet_no", SqlDbType.VarChar, 20)
            };
            param[0].Value = master.sheet_no.Substring(0,2);
            param[1].Value = master.sheet_no;
            return true;
        }

        #endregion 

        /// <summary>
        /// Null price or quantity counts as 0. For example, price 2.5 with real_qty 4 gives sub_amt
        /// 10, and price 2.5 with a null quantity gives 0. The other flag and amount arguments are
        /// ignored.
        /// </summary>
        protected override void FreshDeatil(CHDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);//计算金额
        }

        protected override void FreshItem(CHItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
                d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);//计算金额
        }

        /// <summary>
        /// A missing branchNo or dBranchNo key becomes an empty string before the stock lookups.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,
            Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, dBranchNo);
            // When the other-store view is requested, this drops every stock entry whose branch_no
            // starts with dBranchNo. With dBranchNo "01", both "01" and "0102" are removed.
            if (!string.IsNullOrWhiteSpace(dBranchNo) && obj.isOtherStore)
                obj.StoreStock = obj.StoreStock.Where(p => !p.branch_no.StartsWith(dBranchNo)).ToList();
        }

        #endregion 重写父类方法


        #region 数据集方法
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            // Overwrites each row's real_qty with the converted qty column, so any earlier
            // real_qty value is lost.
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                DataRow dr = bdTable.Rows[i];
                decimal opt_qty = SIConverter.TryDec(dr["real_qty"], 1);
                decimal qty = SIConverter.TryDec(dr["qty"], 0);
                dr["real_qty"] = qty;
            }
        }
        #endregion

        #region 编辑单据

        /// <summary>
        /// Only item_no, valid_price, real_qty and memo count as a change. A row that differs only
        /// in sub_amt is reported as unchanged.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            if (originModel.valid_price != model.valid_price)
            {
                return true;
            }
            if (originModel.real_qty != model.real_qty)
            {
                return true;
            }
            if (originModel.memo != model.memo)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mutates and returns the stored row itself rather than a copy. It also carries sub_amt
        /// across, even though sub_amt is not part of the change check.
        /// </summary>
        protected override t_im_sheet_detail CreateUpdateDetail(
            t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;//有效进价存valid_price
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;
            return originModel;
        }
        #endregion

        #region 辅助类

        /// <summary>
        /// Two details are equal when their flow_id values match. No other field is compared.
        /// </summary>
        public class CHDetailsDTOComparer : IEqualityComparer<CHDetailDTO>
        {

            public bool Equals(CHDetailDTO x, CHDetailDTO y)
            {
                return x.flow_id == y.flow_id;
            }


            public int GetHashCode(CHDetailDTO obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        /// <summary>
        /// Flat holder pairing the source and destination branch codes and names with the sheet
        /// number, order status and order operator.
        /// </summary>
        public class CHVoucherNoDTO
        {
            public string sheet_no { get; set; }

            public string order_status { get; set; }

            public string branch_no { get; set; }

            public string branch_name { get; set; }

            public string d_branch_no { get; set; }

            public string d_branch_name { get; set; }

            public string order_man { get; set; }

            public string order_manName { get; set; }
        }
        #endregion
    }
}
