/*
 * Saves an edited stock-count sheet in three saved steps: detail rows, then barcode quantity rows,
 * then selected master columns. Detail rows are reconciled against the stored rows by flow_id:
 * stored rows missing from the submitted list are removed, rows with flow_id 0 are added, and
 * changed rows are updated. Barcode rows are matched by item_barcode when CRRepeatItemAllowed is
 * false, or fully replaced by one summed row per barcode when it is true. Two comparison helpers
 * decide whether an existing row needs an update.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Web;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.Entity;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master,t_im_check_detail>
    {
        /// <summary>
        /// 保存修改盤點單
        /// </summary>
        /// <param name="master">盤點單Master</param>
        /// <param name="details">盤點單Detail</param>
        protected virtual bool SaveUpdate(t_im_check_master master, List<t_im_check_detail> details, List<t_im_check_detail> addedDetails, List<t_im_check_detail> deletedDetails, List<t_im_check_detail> updatedDetails,
            List<t_im_sheet_barcode_qty> barcodeDetail, string operId, string branchNo, ref string err)
        {
            // The stored details of this sheet, queried by sheet_no and ordered on flow_id, are
            // the baseline that the submitted list is compared against.
            var originSheetDetails = Repository.Query<t_im_check_detail, decimal>(e => e.sheet_no == master.sheet_no, e => e.flow_id, true).ToList();
            foreach (var item in originSheetDetails)
            {
                // A stored row whose flow_id does not appear in the submitted list is treated as
                // deleted.
                if (details.FirstOrDefault(t => t.flow_id == item.flow_id) == null)
                {
                    Repository.Remove(item);
                }
            }
            foreach (var item in details)
            {
                // A flow_id of 0 marks a row that has not been stored yet, so it is added without
                // comparison.
                if (item.flow_id == 0)
                {
                    Repository.Add(item);
                    continue;
                }
                var originSheetDetail = originSheetDetails.FirstOrDefault(t => t.flow_id == item.flow_id);
                // Only rows whose item_no, sale_price, real_qty or memo differ are written, using
                // a row built by CreateUpdateDetail from the stored and submitted versions.
                if (CheckSheetDetailChange(originSheetDetail, item))
                {
                    Repository.Update(CreateUpdateDetail(originSheetDetail, item));
                }
            }
            // Saves the detail changes as their own step before any barcode row is processed.
            Repository.Save();

            var originBarcodeDetail = Repository.t_im_sheet_barcode_qty.Where(e => e.sheet_no == master.sheet_no).ToList();
            // In this mode each barcode has at most one stored row, so stored and submitted rows
            // are paired by item_barcode.
            if (!CRRepeatItemAllowed)
            {
                foreach (var item in originBarcodeDetail)
                {
                    if (barcodeDetail.FirstOrDefault(t => t.item_barcode == item.item_barcode) == null)
                    {
                        Repository.Remove(item);
                    }
                }
                foreach (var item in barcodeDetail)
                {
                    var originBarcode = originBarcodeDetail.FirstOrDefault(t => t.item_barcode == item.item_barcode);
                    if (originBarcode == null)
                    {
                        Repository.Add(item);
                        continue;
                    }
                    else if (CheckSheetBarcodeChange(originBarcode, item))
                    {
                        // The submitted values are copied onto the stored row, so the stored
                        // entity itself is the one updated.
                        originBarcode.item_no = item.item_no;
                        originBarcode.item_barcode = item.item_barcode;
                        originBarcode.qty = item.qty;
                        Repository.Update(originBarcode);
                    }
                }
            }
            else
            {
                // Example: submitted rows for one barcode with qty 2, null and 3 form one group,
                // and the first row is kept with qty 5, since a null qty counts as 0.
                var grpBarcodeDetails = barcodeDetail.GroupBy(t => t.item_barcode).Select(e => e.ToList()).ToList();

                // Every stored barcode row is removed, whether or not it changed, and the grouped
                // rows replace them.
                foreach (var item in originBarcodeDetail)
                {
                    Repository.Remove(item);
                }
                foreach (var barcodeDetailGrp in grpBarcodeDetails)
                {
                    // The first row of each group supplies item_no and the other fields; only qty
                    // is recomputed.
                    var item = barcodeDetailGrp[0];
                    item.qty = barcodeDetailGrp.Sum(t => t.qty ?? 0);
                    Repository.Add(item);
                }
            }
            Repository.Save();

            // Only the master properties listed by GetMasterUpdateProperties are written.
            var masterUpdateProps = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, masterUpdateProps);
            Repository.Save();

            // Returns true once the three steps have run; err is not assigned here.
            return true;
        }
     
       


        /// <summary>
        /// 檢查、對應明細差異
        /// </summary>
        protected bool CheckSheetDetailChange(t_im_check_detail originModel, t_im_check_detail model)
        {
            // Returns true at the first differing field; fields other than item_no, sale_price,
            // real_qty and memo are not compared, so a change in them alone triggers no update.
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            if (originModel.sale_price != model.sale_price)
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
        /// Uses the same early-exit comparison for barcode rows, over item_no, item_barcode and
        /// qty.
        /// </summary>
        private bool CheckSheetBarcodeChange(t_im_sheet_barcode_qty originModel, t_im_sheet_barcode_qty model)
        {
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            if (originModel.item_barcode != model.item_barcode)
            {
                return true;
            }
            if (originModel.qty != model.qty)
            {
                return true;
            }
            return false;
        }
    }
}
