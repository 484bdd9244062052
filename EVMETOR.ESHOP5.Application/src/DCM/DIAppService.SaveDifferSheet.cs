/*
 * Builds stock difference sheets for an inbound sheet by comparing the barcode quantities stored
 * on the outbound sheet it references through voucher_no. Outbound rows where qty exceeds qty2
 * become lines of a "-" difference sheet priced from the outbound details. Rows where qty2 exceeds
 * qty become lines of a "+" sheet priced from the inbound details. When
 * TransInProduceDifferenceForOther is set, barcodes received but never shipped are added to the
 * "+" sheet. After saving, the outbound master's md_flag is set to approved and the inbound
 * master's to "0". The new sheet numbers are appended to err before the base implementation runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO,
        DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 保存差异单
        /// </summary>
        protected override bool SaveDifferSheet(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err, FocusHelper focus = null)
        {
            // Any exception replaces err with its message and returns false. A voucher_no that
            // matches no outbound master also ends here, because outMaster.branch_no is then read
            // from null.
            try
            {
                string DOSheetNo = master.voucher_no;
                string DiSheetNo = master.sheet_no;
                // With no voucher, or a voucher that is itself an "MD" difference sheet, the
                // method returns true without building anything and without calling the base
                // implementation.
                if (!string.IsNullOrEmpty(DOSheetNo) && !DOSheetNo.StartsWith("MD"))
                {
                    t_im_sheet_master outMaster = Repository.t_im_sheet_master.Where(c => c.sheet_no == DOSheetNo).FirstOrDefault();
                    //出库单明细
                    List<t_im_sheet_detail> outDetails = GetDetailBySheetNo(DOSheetNo);

                    // The branch pair is swapped to the outbound sheet's values only while the two
                    // difference masters are created, then restored, so the caller's master keeps
                    // its own branches.
                    string branchNoOld = master.branch_no;
                    string d_branch_noOld = master.d_branch_no;
                    master.branch_no = outMaster.branch_no;
                    master.d_branch_no = outMaster.d_branch_no;
                    // Both masters are created up front, but each is saved only if it ends up with
                    // lines.
                    t_im_sheet_master masterByO = CreateNewMasterByDiffer(master, operId, branchNo, "MD", "-");  //初始化出库差异主单
                    t_im_sheet_master masterByI = CreateNewMasterByDiffer(master, operId, branchNo, "MD", "+");  //初始化入库差异主单
                    master.branch_no = branchNoOld;
                    master.d_branch_no = d_branch_noOld;

                    //商品相关数量信息
                    List<t_im_sheet_barcode_qty> itemOut = Repository.t_im_sheet_barcode_qty.Where(t => t.sheet_no == DOSheetNo).ToList<t_im_sheet_barcode_qty>();  //出库单
                    // itemIn is used only in the TransInProduceDifferenceForOther branch.
                    List<t_im_sheet_barcode_qty> itemIn = Repository.t_im_sheet_barcode_qty.Where(t => t.sheet_no == DiSheetNo).ToList<t_im_sheet_barcode_qty>();    //入库单
                    //出>入（出入库差异）
                    List<t_im_sheet_barcode_qty> differ = itemOut.Where(t => t.qty > (t.qty2 == null ? 0 : t.qty2)).Select(t => new t_im_sheet_barcode_qty()
                    {
                        client_id = t.client_id,
                        sheet_no = t.sheet_no,
                        item_no = t.item_no.Trim(),
                        item_barcode = t.item_barcode.Trim(),
                        qty = t.qty - (t.qty2 == null ? 0 : t.qty2),
                        qty2 = 0
                    }).ToList<t_im_sheet_barcode_qty>();

                    // The differ rows carry qty minus qty2, for example 10 shipped and 7 received
                    // gives 3. Rows whose qty is null fail the comparison and are excluded. The
                    // rows are grouped by trimmed item_no so that each item yields at most one
                    // detail line.
                    List<List<t_im_sheet_barcode_qty>> DiffItemsList = differ.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList<List<t_im_sheet_barcode_qty>>();

                    List<t_im_sheet_barcode_qty> differItemList = new List<t_im_sheet_barcode_qty>();
                    List<t_im_sheet_detail> differDetails = new List<t_im_sheet_detail>();
                    foreach (List<t_im_sheet_barcode_qty> items in DiffItemsList)
                    {
                        string ItemNoO = items[0].item_no.Trim();
                        // qty2 was already set to 0, so this keeps qty unchanged and only turns
                        // qty2 into null.
                        items.ForEach(t => { t.qty = (t.qty - t.qty2) ?? 0; t.qty2 = null; });
                        List<t_im_sheet_barcode_qty> qtyList = items.Where(t => t.qty > 0).ToList<t_im_sheet_barcode_qty>();
                        // The detail's own item_no is compared untrimmed with the trimmed group
                        // key. The first match is used, and a group with no matching outbound
                        // detail is dropped with its barcode rows.
                        t_im_sheet_detail d = outDetails.FirstOrDefault(c => c.item_no == ItemNoO);
                        if (d != null && qtyList.Count > 0)
                        {
                            // real_qty is briefly set to the group total so that
                            // CreateDetailByDiffer copies it, then put back so outDetails is not
                            // changed. For example, barcode differences of 3 and 2 give a line of
                            // 5.
                            decimal? real_qty = d.real_qty;
                            d.real_qty = qtyList.Sum(t => t.qty);
                            differDetails.Add(CreateDetailByDiffer(masterByO.sheet_no, d));   //出库差异明细
                            d.real_qty = real_qty;
                            differItemList.AddRange(qtyList);
                        }
                    }
                    //入>出（入出库差异）
                    List<t_im_sheet_barcode_qty> differ1 = itemOut.Where(t => t.qty < (t.qty2 == null ? 0 : t.qty2)).Select(t => new t_im_sheet_barcode_qty()
                    {
                        client_id = t.client_id,
                        sheet_no = t.sheet_no,
                        item_no = t.item_no.Trim(),
                        item_barcode = t.item_barcode.Trim(),
                        qty = t.qty2 - (t.qty == null ? 0 : t.qty),
                        qty2 = 0
                    }).ToList<t_im_sheet_barcode_qty>();

                    // Here the difference is qty2 minus qty, for example 5 shipped and 8 received
                    // gives 3. The lines come from the inbound details passed in and go to the "+"
                    // master.
                    List<List<t_im_sheet_barcode_qty>> DiffItemsList1 = differ1.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList<List<t_im_sheet_barcode_qty>>();
                    List<t_im_sheet_barcode_qty> differItemList1 = new List<t_im_sheet_barcode_qty>();
                    List<t_im_sheet_detail> differDetails1 = new List<t_im_sheet_detail>();
                    foreach (List<t_im_sheet_barcode_qty> items in DiffItemsList1)
                    {
                        string ItemNoI = items[0].item_no.Trim();   //商品编号
                        //分录明细同条码上修改数量
                        items.ForEach(t => { t.qty = (t.qty - t.qty2) ?? 0; t.qty2 = null; });
                        List<t_im_sheet_barcode_qty> qtyList = items.Where(t => t.qty > 0).ToList<t_im_sheet_barcode_qty>();    //入出库差异的条码数量（项）
                        t_im_sheet_detail d = details.FirstOrDefault(c => c.item_no == ItemNoI);    //入库单分录明细
                        if (d != null && qtyList.Count > 0)
                        {
                            decimal? real_qty = d.real_qty;
                            d.real_qty = qtyList.Sum(t => t.qty);
                            differDetails1.Add(CreateDetailByDiffer(masterByI.sheet_no, d));   //入库差异明细
                            d.real_qty = real_qty;
                            differItemList1.AddRange(qtyList);
                        }
                    }

                    //如果勾选统计对方差异，则入>出（入出库差异）增加新的差异明细
                    if (TransInProduceDifferenceForOther)
                    {
                        // Inbound barcode rows with positive qty are kept only when no outbound
                        // row with positive qty has the same trimmed item_no and barcode. Their
                        // full inbound qty counts as the difference.
                        List<t_im_sheet_barcode_qty> differItemList11 = new List<t_im_sheet_barcode_qty>();
                        List<t_im_sheet_barcode_qty> differ11 = itemIn.Where(t => t.qty > 0).Select(t => new t_im_sheet_barcode_qty()
                        {
                            client_id = t.client_id,
                            sheet_no = t.sheet_no,
                            item_no = t.item_no.Trim(),
                            item_barcode = t.item_barcode.Trim(),
                            qty = t.qty
                        }).ToList<t_im_sheet_barcode_qty>();

                        List<t_im_sheet_barcode_qty> differ12 = itemOut.Where(t => t.qty > 0).Select(t => new t_im_sheet_barcode_qty()
                        {
                            client_id = t.client_id,
                            sheet_no = t.sheet_no,
                            item_no = t.item_no.Trim(),
                            item_barcode = t.item_barcode.Trim()
                        }).ToList<t_im_sheet_barcode_qty>();
                        foreach (var t in differ11)
                        {
                            bool isDiffItem = false;
                            foreach (var t1 in differ12)
                            {
                                // The scan keeps going after a match; only whether any pair
                                // matched matters.
                                if (t.item_no.Trim() == t1.item_no.Trim() && t.item_barcode.Trim() == t1.item_barcode.Trim())
                                {
                                    isDiffItem = true;
                                }
                            }
                            if (!isDiffItem)
                            {
                                differItemList11.Add(t);
                            }
                        }
                        // These groups follow the same detail-building steps and go into the same
                        // "+" lists as differ1.
                        List<List<t_im_sheet_barcode_qty>> DiffItemsList11 = differItemList11.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList<List<t_im_sheet_barcode_qty>>();
                        foreach (List<t_im_sheet_barcode_qty> items in DiffItemsList11)
                        {
                            string ItemNoI = items[0].item_no.Trim();
                            List<t_im_sheet_barcode_qty> qtyList = items.Where(t => t.qty > 0).ToList<t_im_sheet_barcode_qty>();
                            t_im_sheet_detail d = details.FirstOrDefault(c => c.item_no == ItemNoI);
                            if (d != null && qtyList.Count > 0)
                            {
                                decimal? real_qty = d.real_qty;
                                d.real_qty = qtyList.Sum(t => t.qty);
                                differDetails1.Add(CreateDetailByDiffer(masterByI.sheet_no, d));    //入库差异明细
                                d.real_qty = real_qty;
                                differItemList1.AddRange(qtyList);
                            }
                        }
                    }

                    string newSheets = string.Empty;
                    //生成出库差异单据
                    if (differDetails.Count() > 0 && differItemList.Count() > 0)
                    {
                        masterByO.memo = "入库单" + master.sheet_no + "差异回调生成";
                        // A failed save returns false right away, so the "+" sheet and both flag
                        // updates are skipped.
                        if (SaveNewByDiffer(masterByO, differDetails, differItemList, operId, branchNo, ref err))
                        {
                            newSheets += masterByO.sheet_no;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    //生成入库差异单据
                    if (differDetails1.Count() > 0 && differItemList1.Count() > 0)
                    {
                        // The memo records the inbound sheet number that triggered the supplement.
                        masterByI.memo = "入库单" + master.sheet_no + "差异补调生成";
                        if (SaveNewByDiffer(masterByI, differDetails1, differItemList1, operId, branchNo, ref err))
                        {
                            newSheets += masterByI.sheet_no;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    //出库单更新差异审核标识
                    if (differDetails.Count() > 0 || differDetails1.Count() > 0)
                    {
                        // The flag updates run when either difference sheet got lines. The
                        // outbound master is written and saved before the inbound one.
                        outMaster.md_flag = ApproveFlag.Approved;
                        var outPropList = GetMasterApproveFiledProperties();
                        Repository.UpdateProperties<t_im_sheet_master>(outMaster, outPropList);
                        Repository.Save();

                        //未审核标识
                        var im = Repository.t_im_sheet_master.Where(c => c.sheet_no == DiSheetNo).FirstOrDefault();
                        // The inbound master is reloaded from the repository instead of using the
                        // master parameter, and only the approve-field properties are written.
                        im.md_flag = "0";
                        var imPropList = GetMasterApproveFiledProperties();
                        Repository.UpdateProperties<t_im_sheet_master>(im, imPropList);
                        Repository.Save();

                        //返回生成的度单号（去掉最后一个“，”）
                        string sheets = "";
                        // The trailing comma is trimmed later, so an outbound-only result such as
                        // "A," is reported as "A".
                        if (differDetails.Count() > 0)
                        {
                            sheets = masterByO.sheet_no + ",";
                        }
                        if (differDetails1.Count() > 0)
                        {
                            sheets += masterByI.sheet_no;
                        }
                        // The sheet numbers are appended to err even on success, so the caller
                        // reads them from err.
                        err += "生成的差异单单号为：<br/>" + sheets.TrimEnd(',');
                    }
                }
                else
                {
                    return true;
                }

                // The base implementation runs only on the voucher path, after all of the above
                // has been saved.
                return base.SaveDifferSheet(master, details, operId, branchNo, ref err, focus);
            }
            catch (Exception ex)
            {
                // Any message already in err is replaced, not appended to.
                err = ex.Message;
                return false;
            }
        }
    }
}
