/*
 * Reconciles a receiving sheet with the sending sheet named in its voucher_no, and also reads one
 * database setting. The quantities on the two sheets are compared item by item. Where more was
 * sent than received, the leftover goes on one new correction sheet. Where more was received than
 * sent, the surplus goes on another. Each correction sheet is saved through SaveNewByDiffer, both
 * source sheets get new md_flag values, and then base.SaveDifferSheet runs. The Select lambdas
 * change and return the same detail objects, so several lists share instances and each rebinding
 * overwrites the last one.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调入单；
    /// 暂存数据状态：未审核；
    /// </summary>
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Returns true without doing anything when voucher_no is empty or starts with "MD".
        /// Otherwise it may create up to two correction sheets, and it returns false as soon as
        /// either save fails. Any exception is caught, err is replaced with the exception message,
        /// and false is returned, so text already appended to err is lost.
        /// </summary>
        protected virtual bool SaveDifferSheet_bak(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err, FocusHelper focus = null)
        {
            try
            {
                // voucher_no holds the number of the sending sheet, which is looked up below, and
                // sheet_no is this receiving sheet's own number.
                var DOSheetNo = master.voucher_no;
                var DiSheetNo = master.sheet_no;
                if (string.IsNullOrEmpty(DOSheetNo))//调入源头，只生成调出订正
                {
                    return true;
                }
                else if (!string.IsNullOrEmpty(DOSheetNo) && DOSheetNo.StartsWith("MD"))//调入单有源头（调出订正单）；
                {
                    return true;
                }
                else
                {
                    //没有维护差异订正单
                    //调出订正
                    t_im_sheet_master master_O = Repository.t_im_sheet_master.Where(c => c.sheet_no == DOSheetNo).FirstOrDefault();//调出单
                    List<t_im_sheet_detail> Details_O = GetDetailBySheetNo(DOSheetNo);//调出单据实际上的源头明细
                    // The branch fields are swapped to the source sheet's values so that both new
                    // masters are built with the source's branches. They are restored right after
                    // the correction masters are built, before anything else reads master.
                    var temp_branchNo = master.branch_no;
                    var temp_d_branch_no = master.d_branch_no;
                    master.branch_no = master_O.branch_no;//源单的业务发生机构
                    master.d_branch_no = master_O.d_branch_no;//源单的门店
                    //调出订正
                    t_im_sheet_master master_O_B = CreateNewMasterByDiffer(master, operId, branchNo, "MD", "-");
                    // This lambda changes the Details_O objects themselves, so Details_O_B holds
                    // the same instances. The later Details_I projection rebinds them again to
                    // master_I.sheet_no.
                    List<t_im_sheet_detail> Details_O_B = Details_O.Select(c =>
                    {
                        c.t_im_sheet_detail_id = Guid.NewGuid().ToString("N").ToUpper();
                        c.sheet_no = c.t_im_sheet_master_id = master_O_B.sheet_no;
                        c.branch_no = master_O_B.branch_no;
                        // Every generated row gets line number 1; nothing here numbers the lines
                        // in sequence.
                        c.sheet_line_no = 1;
                        return c;
                    }).ToList();
                    //获取调出
                    List<ItemQtyPair<string, decimal?>> pv_O_B = Details_O_B.Select(c => { return new ItemQtyPair<string, decimal?>(c.item_no.Trim(), c.real_qty); }).ToList();
                    //调入差异
                    t_im_sheet_master master_I = CreateNewMasterByDiffer(master, operId, branchNo, "MD", "+");
                    List<t_im_sheet_detail> Details_I = Details_O.Select(c =>
                    {
                        c.t_im_sheet_detail_id = Guid.NewGuid().ToString("N").ToUpper();
                        c.sheet_no = c.t_im_sheet_master_id = master_I.sheet_no;
                        c.branch_no = master_I.branch_no;
                        c.sheet_line_no = 1;
                        return c;
                    }).ToList();
                    //调入实际
                    List<t_im_sheet_detail> Details_I_S = details.Select(c =>
                    {
                        c.t_im_sheet_detail_id = Guid.NewGuid().ToString("N").ToUpper();
                        c.sheet_no = c.t_im_sheet_master_id = DiSheetNo;
                        c.branch_no = branchNo;
                        c.sheet_line_no = 1;

                        return c;
                    }).ToList();
                    //调入单实际明细
                    List<ItemQtyPair<string, decimal?>> pv_I_S = Details_I_S.Select(c => { return new ItemQtyPair<string, decimal?>(c.item_no.Trim(), c.real_qty); }).ToList();

                    //处理商品时，1决定标记，2根据实际额生成调入单；3由商品生成一定订正单

                    //决定标记
                    master.branch_no = temp_branchNo;
                    master.d_branch_no = temp_d_branch_no;
                    // Keeps the sent pairs that Except does not find among the received pairs,
                    // using ItemQtyPair's equality.
                    List<ItemQtyPair<string, decimal?>> pvListExcept = pv_O_B.Except(pv_I_S).ToList();
                    List<t_im_sheet_detail> det_O_V = new List<t_im_sheet_detail>();//调出多的商品
                    var exceptItemNo = pvListExcept.Select(o => o.item_no.Trim()).ToList<string>();
                    det_O_V = Details_O.Where(c => exceptItemNo.Contains(c.t_im_sheet_master_id)).ToList();

                    #region 根据实际调入额生成调入单       
                    #region  调入实际额大于生调入单额，补入调入单商品
                    List<t_im_sheet_detail> I_D_Add = new List<t_im_sheet_detail>();
                    // When the same item was received, only the leftover goes onto the out
                    // correction: sent 10 and received 7 puts 3 on doItem. A receipt equal to or
                    // larger than the shipment adds nothing. A null real_qty on either side makes
                    // the lifted comparison false, so that row is skipped.
                    foreach (var doItem in det_O_V)
                    {
                        var diItem = Details_I_S.Where(c => c.item_no == doItem.item_no).FirstOrDefault();
                        if (diItem != null)
                        {
                            if (doItem.real_qty > diItem.real_qty)
                            {
                                // This overwrites the quantity on the shared Details_O instance
                                // itself.
                                doItem.real_qty = doItem.real_qty - diItem.real_qty;
                                I_D_Add.Add(doItem);
                            }
                        }
                        else
                        {
                            I_D_Add.Add(doItem);
                        }
                    }
                    #endregion

                    #region 调入实际额小于调入单额，生成调入单
                    // Does the same as above in the opposite direction: received pairs that Except
                    // does not find among the sent pairs.
                    List<ItemQtyPair<string, decimal?>> pvListExcept_I_D = pv_I_S.Except(pv_O_B).ToList();
                    List<t_im_sheet_detail> I_D_DE = new List<t_im_sheet_detail>();
                    exceptItemNo = pvListExcept_I_D.Select(o => o.item_no.Trim()).ToList<string>();
                    I_D_DE = Details_I_S.Where(c => exceptItemNo.Contains(c.t_im_sheet_master_id)).ToList();
                    //调入实际额大于生调入单额，补入调入单商品
                    List<t_im_sheet_detail> N_I_D_DEC = new List<t_im_sheet_detail>();
                    // Received 12 and sent 10 puts 2 on the in correction. An item with no sent
                    // row is added at its full received quantity.
                    foreach (var diItem in I_D_DE)
                    {
                        var doItem = Details_I.Where(c => c.item_no == diItem.item_no).FirstOrDefault();
                        if (doItem != null)
                        {
                            if (diItem.real_qty > doItem.real_qty)
                            {
                                diItem.real_qty = diItem.real_qty - doItem.real_qty;
                                N_I_D_DEC.Add(diItem);
                            }
                        }
                        else
                        {
                            N_I_D_DEC.Add(diItem);
                        }
                    }
                    #endregion
                    #endregion
                    #region 生成调出订正
                    // The shortfall rows are rebound to the out correction master before saving,
                    // and a failed save stops the method with false.
                    if (I_D_Add.Count() > 0)
                    {
                        List<t_im_sheet_detail> Details_OB = new List<t_im_sheet_detail>();
                        Details_OB = I_D_Add.Select(c =>
                        {
                            c.t_im_sheet_detail_id = Guid.NewGuid().ToString("N").ToUpper();
                            c.sheet_no = c.t_im_sheet_master_id = master_O_B.sheet_no;
                            c.branch_no = master_O_B.branch_no;
                            c.sheet_line_no = 1;
                            return c;
                        }).ToList();

                        master_O_B.memo = string.Concat("入库单", master.sheet_no, "调入差异生成");
                        // SaveNewByDiffer is expected to fill err when it returns false.
                        if (true != SaveNewByDiffer(master_O_B, Details_OB, operId, branchNo, ref err)) return false;
                    }

                    //调入订正
                    if (N_I_D_DEC.Count() > 0)
                    {
                        List<t_im_sheet_detail> Details_IB = new List<t_im_sheet_detail>();
                        Details_IB = N_I_D_DEC.Select(c =>
                        {
                            c.t_im_sheet_detail_id = Guid.NewGuid().ToString("N").ToUpper();
                            c.sheet_no = c.t_im_sheet_master_id = master_I.sheet_no;
                            c.branch_no = master_I.branch_no;
                            c.sheet_line_no = 1;

                            return c;
                        }).ToList();
                        master_I.memo = string.Concat("入库单", master.sheet_no, "调入差异生成");
                        if (true != SaveNewByDiffer(master_I, Details_IB, operId, branchNo, ref err)) return false;
                    }
                    #endregion
                    #region 生成订正单后，调出订正、调入订正审核，原始单设置可以订正
                    // The follow-up steps run only when at least one correction sheet was built.
                    if (I_D_Add.Count() > 0 || N_I_D_DEC.Count() > 0)
                    {
                        //调出单审核
                        master_O.md_flag = ApproveFlag.Approved;
                        var masterFilter = GetMasterApproveFiledProperties();
                        // Only the properties listed by GetMasterApproveFiledProperties are
                        // written, and each update is saved on its own.
                        Repository.UpdateProperties(master_O, masterFilter);
                        Repository.Save();
                        // The receiving sheet is loaded again by its number, and its md_flag is
                        // set to "0" rather than taken from the master passed in.
                        t_im_sheet_master master_I_Q = Repository.t_im_sheet_master.Where(c => c.sheet_no == DiSheetNo).FirstOrDefault();
                        master_I_Q.md_flag = "0";
                        var masterFilter_I_Q = GetMasterApproveFiledProperties();
                        Repository.UpdateProperties(master_I_Q, masterFilter_I_Q);
                        Repository.Save();
                        string DifferSheet = "";
                        // The result string lists the out correction first, then the in
                        // correction. With both it reads "A,B", and with only the out correction
                        // TrimEnd removes the trailing comma, giving "A".
                        if (I_D_Add.Count() > 0)
                        {
                            DifferSheet = master_O_B.sheet_no + ",";
                        }
                        if (N_I_D_DEC.Count() > 0)
                        {
                            DifferSheet += master_I.sheet_no;
                        }
                        // The "<br/>" is a literal HTML line break inside the message.
                        err = err + "生成的差异单单号为：<br/>" + DifferSheet.TrimEnd(',');
                    }
                    #endregion
                    // Runs the base difference save with the restored master and the caller's
                    // details, which have now been rebound to this sheet.
                    return base.SaveDifferSheet(master, details, operId, branchNo, ref err, focus);
                }
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the "oldMadeSheetMD" setting is exactly "1". A missing setting
        /// (default null) or any other value returns false. Nothing in this class calls it.
        /// </summary>
        public bool OldMadeSheetMD()
        {
            return ConfigManager.GetDBConfig<string>("oldMadeSheetMD", null) == "1" ? true : false;

        }

    }
}
