/*
 * Application service for POS stock-in sheets. It fills in detail lines from the item master,
 * marks an existing sheet master as approved, and loads either one sheet with its details or a
 * list of masters for the POS or mobile side. Lookups go by key through Repository, and list data
 * comes from the static DIQueryDAL, which also returns a total record count. Both query methods
 * then overwrite the caller's criteria to page 1 with a page size equal to that count, and store
 * the result as JSON in CriteriaCtx.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Services;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 缴库单
    /// </summary>
    public class DIAppServiceForPos : DIAppService
    {
        private DIValidatorForPos _sheetVal = new DIValidatorForPos();

        #region 审核POS缴库单

        /// <summary>
        /// 完善明细商品信息
        /// </summary>
        /// <param name="item">明细数据</param>
        public void CompleteItemInfo(DIDetailDTO item)
        {
            string item_no = item.item_no;
            // If no item matches item_no, the detail DTO is left unchanged.
            t_bd_item_info item_info = Repository.t_bd_item_info.Find(item_no);
            if (item_info != null)
            {
                item.tax = item_info.purchase_tax;
                item.item_size = item_info.item_size;
                // A null real_qty counts as 0, and a purchase_spec of 0 or null counts as 1, so
                // the divisor is never zero. For example, real_qty 24 with purchase_spec 12 gives
                // 2, while with purchase_spec 0 it gives 24.
                item.large_qty = (item.real_qty ?? 0) / ((item_info.purchase_spec == 0 ? 1 : item_info.purchase_spec) ?? 1);
                item.product_area = item.product_area;
            }
        }

        /// <summary>
        /// 生产POS缴库单主实体
        /// </summary>
        /// <param name="master">单据信息</param>
        public t_im_sheet_master CreateApproveMasterForPos(DIMasterDTO master)
        {
            string sheet_no = string.Empty;
            // A null master leaves sheet_no empty, so the lookup runs with an empty key.
            if (master != null)
            {
                sheet_no = master.sheet_no;
            }
            // The found entity is changed in place and returned, not saved here. Null is returned
            // when no sheet matches.
            t_im_sheet_master item = Repository.t_im_sheet_master.Find(sheet_no);
            if (item != null)
            {
                item.confirm_man = master.confirm_man;
                item.work_date = DateTime.Now;
                // Approval stamps the confirmer from the DTO, sets the work date to the current
                // time and clears the voucher number.
                item.approve_flag = ApproveFlag.Approved;
                item.voucher_no = string.Empty;
            }

            return item;
        }
        #endregion

        #region 内部方法
        private static bool IsRealQtyZero(t_im_sheet_detail item)
        {
            // True only when the detail's real quantity compares equal to zero.
            return item.real_qty == 0;
        }
        #endregion

        #region 分页查询

        /// <summary>
        /// 查询请购计划单明细信息
        /// </summary>
        /// <param name="criteria">Json查询条件</param>
        public DIMasterAndDetaileDTO QueryMasterAndDetailDataForMobile(DIQueryForPosCriteria criteria)
        {
            // Only Sheet_no is used for the master lookup. The whole criteria object goes to the
            // detail query below. Null is returned when no sheet matches.
            t_im_sheet_master item = Repository.t_im_sheet_master.Find(criteria.Sheet_no);
            DIMasterAndDetaileDTO info = null;
            if (item != null)
            {

                info = new DIMasterAndDetaileDTO();

                info.sheet_no = item.sheet_no;
                info.initialized = item.initialized;
                info.work_date = item.work_date;
                info.stock_area = item.stock_area;
                info.supplier_code = item.supplier_code;
                info.tax_rate = item.tax_rate;
                info.tax_amount = item.tax_amount;
                info.no_tax_amount = item.no_tax_amount;
                // This overwrites the tax_amount set two lines above, so the returned value is
                // total minus no-tax amount. For example, 117 − 100 gives 17.
                info.tax_amount = item.total_amount - item.no_tax_amount;
                info.Details = new List<DIDetailDTO>();
                Domain.DCM.DIDetailViewInfo RecoverPlanDetail;
                int RecordCount = 0;
                // The DAL returns the detail rows and reports the total count through RecordCount.
                RecoverPlanDetail = Domain.DCM.Implement.DIQueryDAL.QueryPosDetailDataForMobile(criteria, out RecordCount);
                t_im_sheet_detail detial;
                for (int i = 0; i < RecoverPlanDetail.Details.Count; i++)
                {
                    detial = RecoverPlanDetail.Details[i];
                    // Each detail entity is copied field by field into a new DTO, so the returned
                    // list does not share entity objects.
                    info.Details.Add(new DIDetailDTO()
                    {
                        id = detial.id,
                        sheet_no = detial.sheet_no,
                        area_name = detial.area_name,
                        area_no = detial.area_no,
                        bar_code = detial.bar_code,
                        cost_price = detial.cost_price,
                        item_name = detial.item_name,
                        item_no = detial.item_no,
                        item_size = detial.item_size,
                        item_spec = detial.item_spec,
                        large_qty = detial.large_qty,
                        large_unit = detial.large_unit,
                        large_uom = detial.large_uom,
                        no_tax_amount = detial.no_tax_amount,
                        no_tax_cost_price = detial.no_tax_cost_price,
                        no_tax_purchase_price = detial.no_tax_purchase_price,
                        price = detial.price,
                        rack_name = detial.rack_name,
                        rack_no = detial.rack_no,
                        rack_position_name = detial.rack_position_name,
                        rack_position_no = detial.rack_position_no,
                        real_qty = detial.real_qty,
                        recv_qty = detial.recv_qty,
                        small_qty = detial.small_qty,
                        small_unit = detial.small_unit,
                        small_uom = detial.small_uom,
                        tax = detial.tax,
                        tax_amount = detial.tax_amount,

                        used_limit_date = detial.used_limit_date
                    });

                }
                // The caller's criteria object is changed. For example, with 37 records the stored
                // context says page 1, size 37, which is every record in one page.
                criteria.PageIndex = 1;
                criteria.PageSize = RecordCount;
                info.CriteriaCtx = criteria.ToJson();
            }

            return info;
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="criteria">Json查询条件</param>
        public DIMasterDTOList QueryMasterDataLiteForPos(DIQueryCriteria criteria)
        {
            DIMasterDTOList info = null;
            try
            {
                ProcMessage pm = new ProcMessage();
                List<t_im_sheet_master> list;
                // The setting is keyed by the login location, and its text_value is read as the
                // tax rate.
                var tax_rate = Repository.t_bd_setting.Find(DomainContext.Instance.LoginLocal);
                int RecordCount = 0;
                list = EVMETOR.ESHOP5.Domain.DCM.Implement.DIQueryDAL.QueryMasterDataLiteForPos(criteria, out RecordCount);
                info = new DIMasterDTOList();
                info.Masters = new List<DIMasterDTO>();
                // With a null or empty list, Masters stays empty, but CriteriaCtx is still set.
                if (list != null && list.Count > 0)
                {
                    DIMasterDTO iQueryInfo = null;
                    for (int i = 0; i < list.Count; i++)
                    {
                        iQueryInfo = new DIMasterDTO();
                        iQueryInfo.sheet_no = list[i].sheet_no;
                        iQueryInfo.initialized = list[i].initialized;
                        iQueryInfo.work_date = list[i].work_date;
                        iQueryInfo.stock_area = list[i].stock_area;
                        iQueryInfo.supplier_code = list[i].supplier_code;
                        iQueryInfo.tax_amount = list[i].tax_amount;
                        iQueryInfo.no_tax_amount = list[i].no_tax_amount;
                        info.Masters.Add(iQueryInfo);
                        if (tax_rate == null || string.IsNullOrEmpty(tax_rate.text_value))
                        {
                            // 1.17 is used whenever the setting is missing or its text is empty.
                            iQueryInfo.tax_rate = 1.17M;
                        }
                        else
                        {
                            // Text that does not parse as a decimal throws here, and the catch
                            // below returns the masters added so far with success set to false.
                            iQueryInfo.tax_rate = decimal.Parse(tax_rate.text_value);
                        }
                    }
                }
                criteria.PageIndex = 1;
                criteria.PageSize = RecordCount;
                info.CriteriaCtx = criteria.ToJson();
            }
            catch (Exception exp)
            {
                // info is still null if the failure came before it was created, such as in the
                // settings lookup or the DAL query.
                if (info == null)
                {
                    info = new DIMasterDTOList();
                }
                // Errors are reported in the returned DTO, not thrown to the caller.
                info.success = false;
                info.mess = exp.Message;
            }
            return info;
        }
        #endregion

    }
}
