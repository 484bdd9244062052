namespace EVMETOR.ESHOP5.Application.Wsm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Core.DataAccess;
    using EVMETOR.ESHOP5.Application.Core.Specification;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Domain.Core.Command.Handler;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Repository;
    using EVMETOR.ESHOP5.Domain.Common.Specification;
    using EVMETOR.ESHOP5.Domain.Common.DataAccess;
    using EVMETOR.ESHOP5.Domain.Common.Implement;
    using EVMETOR.ESHOP5.Domain.Wsm.Service;
    using EVMETOR.ESHOP5.Domain.Common.Service;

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
        /// 重写处理更新后返回的表头DTO
        /// </summary>
        /// <param name="mstDTO">表头DTO</param>
        /// <param name="master">表头实体数据</param>
        /// <param name="operId">操作员号</param>
        /// <param name="operName">操作名称</param>
        /// <param name="branchNo">网点号</param>
        /// <param name="branchName">网点名称</param>
        protected override void DealUpdateReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // modify_name comes from the operName argument because the entity holds only the
            // operator id. time_stamp is copied back so the client holds the entity's value after
            // the save.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        /// <summary>
        /// 创建更新表头实体数据
        /// </summary>
        /// <param name="dto">前端传递的表头DTO</param>
        /// <param name="operId">操作员号</param>
        /// <param name="branchNo">网点号</param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateUpdateMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            // The DTO's cust_no maps to supcust_no and sale_man maps to order_man. Every edit
            // resets approve_flag to NotApproved on the entity built here.
            return new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                order_man = dto.sale_man,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                car_id=dto.car_id
            };
        }

        /// <summary>
        /// 获取更新的表头属性
        /// </summary>
        /// <returns>属性集合</returns>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Only the properties listed here are written on update, so a field set in
            // CreateUpdateMaster but left out of this list keeps its stored value. sheet_no and
            // time_stamp are set on the entity but are not listed, so they are never overwritten
            // by an edit.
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
            // row_id and sheet_no are listed, so both are rewritten from the incoming detail on
            // every update.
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
                return false;
            }
            // The merge into header and footer runs before the base post-save step. If the merge
            // fails, the method returns false at once, the base step is skipped and err holds the
            // reason.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        #endregion


        #region 作废相关

        /// <summary>
        /// 作废时更新实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateStopMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null entity rather than an exception here.
            if (dto == null) return null;
            // The void entity carries only the key, time_stamp, the modifier fields and the Stop
            // status, which is all the stop property list needs.
            return new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop
            };
        }

        /// <summary>
        /// 获取作废时更新的属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            // A void writes only the status and modifier fields, so header data and lines are left
            // as they were.
            List<Expression<Func<t_wm_sheet_master, object>>> updates = new List<Expression<Func<t_wm_sheet_master, object>>>
            {
                e => e.order_status,
                e => e.modified_date,
                e => e.modified_id
            };

            return updates;
        }



        /// <summary>
        /// 作废后处理表头DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealStopReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // modify_id is taken from operId, not from the entity as it is on update.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        #endregion

        public override void UpdatePriceInfoForReferenceInfo(EVMETOR.ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {

            // A missing key gives an empty branch or customer number. Convert.ToString also turns
            // a null value into an empty string.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // The "supplyNo" entry holds the customer number for a sales order.
            var cust_no = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            List<PriceDTO> r =  GetValidPrice(branchNo, cust_no, new List<string>() { obj.item_no });
            //销售单状态既用到了成本进价也用到了销售价所以同时查询
            List<PriceDTO> tmpPriceList = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

            // Only the first returned price is used. When a lookup returns nothing, the field it
            // would set keeps whatever value obj already had.
            if (r.Any())
            {
                obj.price = r.First().price;
            }
            if(tmpPriceList.Any())
            {
                obj.sale_price = tmpPriceList.First().price;
            }
        }
    }
}
