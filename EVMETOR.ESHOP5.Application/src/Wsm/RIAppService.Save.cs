/*
 * Supplies the sheet-specific parts of a generic save pipeline in the base class: a blank detail
 * DTO built from item data, a master DTO, the master and detail columns an update writes, and
 * hooks run after new and update saves. Both hooks first call CombineStaToComponent on the master
 * and its details. Only if that succeeds do they hand over to the base hook, so a failure there
 * stops the base step and returns false.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 退货通知单
    /// </summary>
    public partial class RIAppService : BaseFSBusinessAppService<RIMasterDTO,
          RIDetailDTO, RIOrderDTO, RIItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Builds a new detail row from item data with every quantity and amount set to zero,
        /// copying prices, tax, codes, place, colour, size and fabric values. Tax comes from
        /// sale_tax, spec from purchase_spec and cost_price from avg_cost.
        /// </summary>
        protected override RIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            return new RIDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,

                item_size = item.item_size,
                large_qty = 0,
                real_qty = 0,
                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
                num1 = item.num1 == null ? 1 : item.num1,
                sub_amt = 0,
                tax = item.sale_tax,
                tax_amt = 0,
                send_qty = 0,
                total_qty = 0,
                sale_price = item.sale_price,
                sale_amt = 0,
                orgi_price = item.base_price,
                orgi_amt = 0,
                spec = item.purchase_spec,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                item_clsno = item.item_clsno,
                item_brand = item.item_brand,
                cost_price = item.avg_cost,
                main_supcust = item.main_supcust,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                vip_price = item.vip_price,
                item_barcode = itemBarcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name
            };
        }

        // 返回门店单据的主记录DTO对象
        protected override RIMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            RIMasterDTO mstDTO = new RIMasterDTO();
            return mstDTO;
        }

        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {

            // CombineStaToComponent runs before the base hook and gets the same err by reference.
            // On false the base AfterNewSave is not called, and false goes back to the caller.
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Each lambda selects one master column for the update list. A master column not added
            // here is not among the fields this list names for an update save.
            List<Expression<Func<t_wm_sheet_master, object>>> masterProperties = new List<Expression<Func<t_wm_sheet_master, object>>>();
            masterProperties.Add(e => e.branch_no);
            masterProperties.Add(e => e.memo);
            masterProperties.Add(e => e.modified_date);
            masterProperties.Add(e => e.modified_id);
            masterProperties.Add(e => e.order_man);
            masterProperties.Add(e => e.sheet_amt);
            masterProperties.Add(e => e.supcust_no);
            masterProperties.Add(e => e.pay_date);
            masterProperties.Add(e => e.car_id);
            masterProperties.Add(e => e.pay_way);
            masterProperties.Add(e => e.other1);
            // voucher_no is the last of the twelve master columns listed.
            masterProperties.Add(e => e.voucher_no);

            return masterProperties;
        }

        protected override List<Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Detail columns for the update list. They include row_id and sheet_no along with
            // quantities, prices, tax, memos, dates and item_barcode.
            List<Expression<Func<t_wm_sheet_detail, object>>> detailProperties = new List<Expression<Func<t_wm_sheet_detail, object>>>();

            detailProperties.Add(e => e.item_no);
            detailProperties.Add(e => e.large_qty);
            detailProperties.Add(e => e.memo);
            detailProperties.Add(e => e.order_qty);
            detailProperties.Add(e => e.orgi_price);
            detailProperties.Add(e => e.num1);
            detailProperties.Add(e => e.valid_price);
            detailProperties.Add(e => e.real_qty);
            detailProperties.Add(e => e.row_id);
            detailProperties.Add(e => e.sale_price);
            detailProperties.Add(e => e.send_qty);
            detailProperties.Add(e => e.sheet_no);
            detailProperties.Add(e => e.sub_amt);
            detailProperties.Add(e => e.tax);
            detailProperties.Add(e => e.memo1);
            detailProperties.Add(e => e.memo2);
            detailProperties.Add(e => e.produce_date);
            detailProperties.Add(e => e.valid_date);
            // item_barcode is listed, so a changed barcode on a detail row is among the updated
            // fields.
            detailProperties.Add(e => e.item_barcode);
            return detailProperties;
        }

        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // As in the new-save hook, CombineStaToComponent gets the full details list, not just
            // the added, deleted or updated rows. If it returns false, the base AfterUpdateSave is
            // skipped.
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            // The added, deleted and updated lists are passed to the base hook unchanged.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
    }
}
