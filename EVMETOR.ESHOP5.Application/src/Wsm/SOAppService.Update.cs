/*
 * Sales order overrides of base-class hooks for editing and stopping sheets, built on
 * t_wm_sheet_master and t_wm_sheet_detail. Two lists name the master and detail columns in the
 * update set, and a third names the master columns written on stop. After an update save,
 * CombineStaToComponent runs before the base post-update step and can cancel it. A separate method
 * fills the purchase price and sale price of one reference item from two lookups.
 */
namespace EVMETOR.ESHOP5.Application.Wsm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Implement;

    /// <summary>
    /// 销售订单应用服务类型
    /// </summary>
    public partial class SOAppService : BaseFSBusinessAppService<SOMasterDTO,
                                                 SODetailDTO,
                                                 SOOrderDTO,
                                                 SOItemDTO,
                                                 BaseBarcodeQtyDTO,
                                                 t_wm_sheet_master,
                                                 t_wm_sheet_detail>
    {     

        #region 更新相关

        /// <summary>
        /// 获取更新的表头属性
        /// </summary>
        /// <returns>属性集合</returns>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // These thirteen master columns form the update set. order_status is not among them;
            // it appears only in the stop list, so the edit and stop sets stay apart.
            List<Expression<Func<t_wm_sheet_master, object>>> updates = new List<Expression<Func<t_wm_sheet_master, object>>>
            {
                e => e.branch_no,
                e => e.memo,
                e => e.modified_date,
                e => e.modified_id,
                e => e.order_man,
                e => e.sheet_amt,
                e => e.supcust_no,
                e => e.pay_date,
                e => e.car_id,
                e => e.pay_way,
                e => e.other1,
                e => e.voucher_no,
                e => e.discount
            };

            return updates;
        }

        /// <summary>
        /// 获取更新的明细属性
        /// </summary>
        /// <returns>属性集合</returns>
        protected override List<Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // The detail set covers quantities, prices, amounts, tax, memos and dates, and also
            // sheet_no and row_id. A new detail column needs an entry here to join this set.
            List<Expression<Func<t_wm_sheet_detail, object>>> updates = new List<Expression<Func<t_wm_sheet_detail, object>>>
            {
                e => e.item_no,
                e => e.large_qty,
                e => e.memo,
                e => e.order_qty,
                e => e.orgi_price,
                e => e.num1,
                e => e.valid_price,
                e => e.real_qty,
                e => e.row_id,
                e => e.sale_price,
                e => e.send_qty,
                e => e.sheet_no,
                e => e.sub_amt,
                e => e.tax,
                e => e.memo1,
                e => e.memo2,
                e => e.produce_date,
                e => e.valid_date
            };

            return updates;
        }
        #endregion

        #region 更新结束操作
        /// <summary>
        /// 更新后处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            //合并单据到表头表尾
            if(!this.CombineStaToComponent(master, details, ref err))
            {
                // Returning false here skips the base post-update step entirely. err keeps
                // whatever message CombineStaToComponent put into it.
                return false;
            }
            // The base step runs only after the combine succeeds, and its result becomes this
            // method's result.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        #endregion


        #region 作废相关

        /// <summary>
        /// 获取作废时更新的属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            // Stopping writes just the status and the modification stamp. Amounts and every other
            // master column are left out of this set.
            List<Expression<Func<t_wm_sheet_master, object>>> updates = new List<Expression<Func<t_wm_sheet_master, object>>>
            {
                e => e.order_status,
                e => e.modified_date,
                e => e.modified_id
            };

            return updates;
        }



        #endregion

        public override void UpdatePriceInfoForReferenceInfo(EVMETOR.ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {

            // A missing key yields an empty string rather than an exception. The customer number
            // is read from the "supplyNo" key.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var cust_no = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            // Both lookups get a one-item list built from obj.item_no. GetValidPrice uses the
            // branch and customer from queryParams, while getItemPriceBase uses the login branch
            // and the argument "2".
            List<PriceDTO> r =  GetValidPrice(branchNo, cust_no, new List<string>() { obj.item_no });
            //销售单状态既用到了成本进价也用到了销售价所以同时查询
            List<PriceDTO> tmpPriceList = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

            // If GetValidPrice returns nothing, obj.price keeps its previous value. If it returns
            // several rows, only the first row's price is used.
            if (r.Any())
            {
                obj.price = r.First().price;
            }
            // The same first-row-or-unchanged rule applies to sale_price, independently of the
            // outcome for price.
            if(tmpPriceList.Any())
            {
                obj.sale_price = tmpPriceList.First().price;
            }
        }
    }
}
