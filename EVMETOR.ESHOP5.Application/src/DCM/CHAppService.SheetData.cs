/*
 * Maps between the item, DTO and entity forms of a sheet for this partial service. Item lookups,
 * either a queryable set or a single item, become blank detail rows: prices and descriptive fields
 * are copied and all quantities and amounts start at zero. GetFooterDTO folds the detail rows into
 * one total row. CreateNewMaster and CreateUpdateMaster build master entities for the insert and
 * update paths. DealNewReturnMasterDTO copies the sheet number, timestamp, amount and print count
 * from a master entity back onto the master DTO, and CreateDetail maps one detail DTO to its
 * entity row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService : BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// The projection runs through Select on the IQueryable and is materialised by ToList, so
        /// each source item yields one detail row. Unlike the single-item overload, it leaves
        /// stock_type, product_area, place_no and place_name unset.
        /// </summary>
        protected override List<CHDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items) {
            return items.Select(item => new CHDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,

                valid_days = item.valid_days,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,

                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,

                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
            }).ToList();
        }

        /// <summary>
        /// Single-item counterpart of the queryable overload. It also carries the stock type,
        /// product area and place fields; spec and tax come from the purchase_ fields, and
        /// cost_price comes from avg_cost.
        /// </summary>
        protected override CHDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item) {
            return new CHDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,

                valid_days = item.valid_days,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,

                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                product_area = item.product_area,

                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name
            };
        }

        /// <summary>
        /// Always returns a list of exactly one row. Null quantities or amounts count as zero, so
        /// rows with real_qty 3 and null give a footer real_qty of 3.
        /// </summary>
        public override List<CHDetailDTO> GetFooterDTO(List<CHDetailDTO> details)
        {
            List<CHDetailDTO> items = new List<CHDetailDTO>();
            // A null or empty input skips the summing, leaving the list empty for the fallback
            // below.
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal sub_amt = 0;
                decimal sale_total = 0;
                decimal tax_amt = 0;

                foreach (var item in details)
                {
                    large_qty += item.large_qty.GetValueOrDefault();
                    real_qty += item.real_qty.GetValueOrDefault();
                    sub_amt += item.sub_amt.GetValueOrDefault();
                    sale_total += item.sale_total.GetValueOrDefault();
                    tax_amt += item.tax_amt.GetValueOrDefault();
                }

                CHDetailDTO footer = new CHDetailDTO()
                {
                    item_no = "合计",
                    large_qty = large_qty,
                    real_qty = real_qty,
                    sub_amt = sub_amt,
                    sale_total = sale_total,
                    tax_amt = tax_amt
                };
                items.Add(footer);
            }

            // The list is empty here only when details was null or empty. The row then carries
            // just the label, and its totals are left unset rather than zero.
            if (items.Count == 0)
            {
                CHDetailDTO footer = new CHDetailDTO()
                {
                    item_no = "合计",
                };
                items.Add(footer);
            }

            return items;
        }

        /// <summary>
        /// A null dto yields null instead of an entity. A new master always starts not approved,
        /// with order status Not and db_no and trans_no fixed. oper_date is stamped with the local
        /// server time.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_im_sheet_master master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.order_man = dto.order_man;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.oper_date = DateTime.Now;
            // The operator comes from the operId argument, as in CreateUpdateMaster.
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // Only the create path asks the sheet-number service for a number, keyed by "CH" and
            // the operator's branch; the update path reuses dto.sheet_no.
            master.sheet_no = _sheetNoSrv.GetSheetNo("CH", branchNo);
            // branch_flag records the branchNo argument, which is kept separately from the dto's
            // own branch_no.
            master.branch_flag = branchNo;
            master.approve_flag = Domain.Core.ApproveFlag.NotApproved;
            master.order_status = Domain.Core.OrderStatus.Not;
            master.db_no = "A";
            master.trans_no = "CH";

            return master;
        }

        /// <summary>
        /// The DTO takes its operator id and name from the arguments, not from the master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CHMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// dto must not be null, since this method, unlike CreateNewMaster, has no null check.
        /// Saving through this path resets approve_flag and order_status to their initial values.
        /// It sets neither oper_date nor branch_flag.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = Domain.Core.ApproveFlag.NotApproved;
            master.order_status = Domain.Core.OrderStatus.Not;
            master.oper_id = operId;
            master.db_no = "A";
            master.trans_no = "CH";
            return master;
        }

        /// <summary>
        /// The sheet number comes from the sheetNo argument, not from the DTO. The DTO's price is
        /// stored as valid_price, and cost_price, sale_total and tax_amt are not copied onto the
        /// entity.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, CHDetailDTO dto)
        {
            t_im_sheet_detail detail = new t_im_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            detail.valid_price = dto.price;
            return detail;
        }
    }
}
