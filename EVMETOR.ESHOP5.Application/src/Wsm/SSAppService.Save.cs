/*
 * Supplies the sheet-specific hooks of a generic sheet service for the "SS" sheet type. It builds
 * detail DTOs from item data and master entities for new and updated sheets, names the columns to
 * write on update, and sums the details into a footer row. After either a new or an updated save,
 * the hook first runs CombineStaToComponent and only then defers to the base hook. That step runs
 * a stored procedure against the sheet whenever any detail item is marked combine_sta "1".
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService : BaseFSBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {

        /// <summary>
        /// Builds a blank detail row for one item and barcode: every quantity and amount starts at
        /// zero, while prices, tax, classification, place, colour, size and fabric fields are
        /// copied from the item.
        /// </summary>
        protected override SSDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            // valid_price is base_price multiplied by num1 when num1 is set, so base_price 2.5
            // with num1 12 gives valid_price 30 and num1 12, while a null num1 gives valid_price
            // 2.5 and num1 1. orgi_price keeps the unscaled base_price, and cost_price comes from
            // avg_cost.
            var inDetail = new SSDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,
                large_qty = 0,
                real_qty = 0,
                valid_price =item.num1 == null? item.base_price: item.base_price * item.num1, 
                num1 = item.num1 == null ? 1 : item.num1,
                sub_amt = 0,
                tax = item.sale_tax,
                tax_amt = 0,
                send_qty = 0,
                total_qty = 0,
                sale_price = item.sale_price,
                sale_amt = 0,
                orgi_price = item.base_price,//cost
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
                fabric_name = item.fabric_name,
            };
            return inDetail;
        }

        /// <summary>
        /// Returns a new SSMasterDTO and reads no field of master.
        /// </summary>
        protected override SSMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            SSMasterDTO sdto = new SSMasterDTO();
            return sdto;
        }

        /// <summary>
        /// Sums the nullable quantity and amount columns of all details into one footer row
        /// labelled "合计" in item_no, counting null as zero. For example, real_qty values 3, null
        /// and 2 give 5. Price columns are not summed.
        /// </summary>
        public override List<SSDetailDTO> GetFooterDTO(List<SSDetailDTO> details)
        {
            var footerDetails = new List<SSDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal lqtyTt = 0;
                decimal rqtyTt = 0;
                decimal snqtyTt = 0;
                decimal tqtyTt = 0;
                decimal subTt = 0;
                decimal saleTt = 0;
                decimal taxTt = 0;
                decimal costTt = 0;
                // Each of the eight running totals is filled in one pass, so a row with every
                // field null adds nothing.
                foreach (var item in details)
                {
                    lqtyTt += item.large_qty.GetValueOrDefault(0);
                    rqtyTt += item.real_qty.GetValueOrDefault(0);
                    snqtyTt += item.send_qty.GetValueOrDefault(0);
                    tqtyTt += item.total_qty.GetValueOrDefault(0);
                    subTt += item.sub_amt.GetValueOrDefault(0);
                    saleTt += item.sale_amt.GetValueOrDefault(0);
                    taxTt += item.tax_amt.GetValueOrDefault(0);
                    costTt += item.orgi_amt.GetValueOrDefault(0);
                }
                var footerDetail = new SSDetailDTO()
                {
                    item_no = "合计",
                    large_qty = lqtyTt,
                    real_qty = rqtyTt,
                    sub_amt = subTt,
                    tax_amt = taxTt,
                    send_qty = snqtyTt,
                    total_qty = tqtyTt,
                    sale_amt = saleTt,
                    orgi_amt = costTt,
                };
                footerDetails.Add(footerDetail);
            }
            // The list is empty here only when details was null or empty. The footer then carries
            // just the label, and its totals stay null rather than zero.
            if (footerDetails.Count == 0)
            {
                var footerDetail1 = new SSDetailDTO()
                {
                    item_no = "合计",
                };
                footerDetails.Add(footerDetail1);
            }
            return footerDetails;
        }


        /// <summary>
        /// Builds the entity for a brand-new sheet and returns null for a null dto. The DTO's
        /// sale_man maps to order_man and cust_no maps to supcust_no. branch_no comes from the dto,
        /// while branch_flag comes from the caller's branchNo.
        /// </summary>
        protected override t_wm_sheet_master CreateNewMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // sheet_no is requested from the sheet-number service with prefix "SS" for branchNo.
            // Each new master is created unapproved with order status Not.
            var sm = new t_wm_sheet_master()
            {
                branch_no = dto.branch_no,
                order_man = dto.sale_man,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                valid_date = dto.valid_date,
                oper_date = DateTime.Now,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("SS", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                discount = dto.discount,
                db_no = "-",
                trans_no = "SS",
                car_id = dto.car_id,
            };
            return sm;
        }

        /// <summary>
        /// Runs the bundled-item conversion before the base post-save step. A false result skips
        /// the base step and returns false, with err left as set.
        /// </summary>
        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //合并成份商品
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Copies the modifier id, the modification date and the new time_stamp from the saved
        /// master back into the DTO, so the caller holds the values the update produced. The name
        /// comes from operName, not from the entity.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Builds an update entity keyed by the DTO's sheet_no. It stamps the modifier and the
        /// current time, and sets approve_flag back to NotApproved.
        /// </summary>
        protected override t_wm_sheet_master CreateUpdateMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            var sm = new t_wm_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                valid_date = dto.valid_date,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,
                order_man = dto.sale_man,
                discount = dto.discount,
                car_id = dto.car_id,
            };
            return sm;
        }

        /// <summary>
        /// Names the master columns meant for an update. Any field set in CreateUpdateMaster but
        /// not listed here is not part of this set.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_wm_sheet_master, object>>> exps = new List<Expression<Func<t_wm_sheet_master, object>>>();
            exps.Add(e => e.branch_no);
            exps.Add(e => e.memo);
            exps.Add(e => e.modified_date);
            exps.Add(e => e.modified_id);
            exps.Add(e => e.order_man);
            exps.Add(e => e.sheet_amt);
            exps.Add(e => e.supcust_no);
            exps.Add(e => e.valid_date);
            exps.Add(e => e.car_id);
            exps.Add(e => e.discount);
            return exps;
        }

        /// <summary>
        /// Names the detail columns meant for an update, including row_id and sheet_no.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_wm_sheet_detail, object>>> exps = new List<Expression<Func<t_wm_sheet_detail, object>>>();
            exps.Add(e => e.item_no);
            exps.Add(e => e.large_qty);
            exps.Add(e => e.memo);
            exps.Add(e => e.order_qty);
            exps.Add(e => e.orgi_price);
            exps.Add(e => e.num1);
            exps.Add(e => e.valid_price);
            exps.Add(e => e.real_qty);
            exps.Add(e => e.row_id);
            exps.Add(e => e.sale_price);
            exps.Add(e => e.send_qty);
            exps.Add(e => e.sheet_no);
            exps.Add(e => e.sub_amt);
            exps.Add(e => e.tax);
            return exps;
        }

        /// <summary>
        /// Follows the same order as AfterNewSave: it converts bundled items first, and only if
        /// that succeeds does it run the base update hook with the added, deleted and updated
        /// detail lists.
        /// </summary>
        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            //合并成份商品
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Finds the detail items whose t_bd_item_info row has combine_sta "1". When any are found,
        /// it sets err to a message naming them and executes dbo.pr_wm_combitem for this sheet.
        /// Every path that completes returns true, so a filled err is an informational message
        /// rather than a failure.
        /// </summary>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            // Selecting from details throws if details is null.
            var itemNos = details.Select(e => e.item_no).ToList();

            // itemNos.Contains is translated by the query provider into a filter on item_no, so
            // only matching rows are read.
            IQueryable<string> itemNosQ = from i in Repository.t_bd_item_info
                                          where (i.combine_sta == "1") && (itemNos.Contains(i.item_no))
                                          select i.item_no;
            List<string> itemNosList = itemNosQ.ToList();
            if (itemNosList != null && itemNosList.Count > 0)
            {
                string itemsNoStr = "";
                // Builds a comma-joined list, for example "A01,B02,", and the Trim below strips
                // the trailing comma to give "A01,B02".
                foreach (var itemNo in itemNosList)
                {
                    itemsNoStr += itemNo + ",";
                }
                if (!string.IsNullOrEmpty(itemsNoStr))
                {
                    err = String.Format("商品[{0}]是捆绑商品，将被转换成成分商品。请重新录入成份商品数量!", itemsNoStr.Trim(new char[] { ',' }));
                }

                // Both parameters are VarChar(20). The sheet number is passed trimmed, and the
                // temporary sheet number is passed as an empty string.
                SqlParameter[] pms = new SqlParameter[2]
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20),
                };
                // master.sheet_no must be non-null here, because Trim is called on it.
                pms[0].Value = master.sheet_no.Trim();
                pms[1].Value = "";
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no,@tempsheet_no", pms);
            }
            return true;
        }

    }
}
