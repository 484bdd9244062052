using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Common.Services;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService : BaseBusinessAppService<MMMasterDTO, MMDetailDTO, MMOrderDTO, MMItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Always returns exactly one labelled totals row. Null or empty input gives a row with
        /// only CardId set. Null values count as 0, so lines of 2, null and 3 give 5.
        /// </summary>
        public override List<MMDetailDTO> GetFooterDTO(List<MMDetailDTO> details)
        {
            List<MMDetailDTO> acct_footers = new List<MMDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal _large_qty = 0;
                decimal _real_main = 0;
                decimal _ssend_qty = 0;
                decimal _total_qty = 0;
                decimal _stock_main = 0;
                decimal _sub_amt = 0;
                decimal _sale_amt = 0;
                decimal _tax_amt = 0;
                decimal _orgi_amt = 0;
                decimal _send_amt = 0;
                decimal _untaxed_income = 0;
                decimal _cost_price = 0;
                decimal _cost_amt = 0;
                foreach (MMDetailDTO dto in details)
                {
                    _large_qty += (decimal)dto.large_qty.GetValueOrDefault();
                    _real_main += (decimal)dto.real_qty.GetValueOrDefault();
                    _ssend_qty += (decimal)dto.send_qty.GetValueOrDefault();
                    _total_qty += (decimal)dto.total_qty.GetValueOrDefault();
                    _stock_main += (decimal)dto.stock_qty.GetValueOrDefault();
                    _sub_amt += (decimal)dto.sub_amt.GetValueOrDefault();
                    _sale_amt += (decimal)dto.sale_amt.GetValueOrDefault();
                    _tax_amt += (decimal)dto.tax_amt.GetValueOrDefault();
                    _orgi_amt += (decimal)dto.orgi_amt.GetValueOrDefault();
                    _send_amt += (decimal)dto.send_amt.GetValueOrDefault();
                    _untaxed_income += (decimal)dto.untaxed_income.GetValueOrDefault();
                    _cost_price += (decimal)dto.cost_price.GetValueOrDefault();
                    _cost_amt += (decimal)dto.cost_amt.GetValueOrDefault();
                }
                var acct = new MMDetailDTO
                {
                    CardId = "合计",
                    large_qty = _large_qty,
                    real_qty = _real_main,
                    send_qty = _ssend_qty,
                    total_qty = _total_qty,
                    stock_qty = _stock_main,
                    sub_amt = _sub_amt,
                    sale_amt = _sale_amt,
                    tax_amt = _tax_amt,
                    orgi_amt = _orgi_amt,
                    send_amt = _send_amt,
                    untaxed_income = _untaxed_income,
                    cost_price = _cost_price,
                    cost_amt = _cost_amt
                };
                acct_footers.Add(acct);
            }

            if (acct_footers.Count == 0)
            {
                var acct = new MMDetailDTO { CardId = "合计" };
                acct_footers.Add(acct);
            }

            return acct_footers;
        }

        /// <summary>
        /// The sheet number comes from the sheet-number service with prefix "MM" for the caller's
        /// branchNo. branch_flag stores that branch, while branch_no comes from the DTO. The
        /// delivery area id is stored in the other column.
        /// </summary>
        protected override t_wm_sheet_master CreateNewMaster(MMMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            var master = new t_wm_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                other = dto.deliveryAreaId,
                memo = dto.memo,
                pay_date = dto.pay_date,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                sheet_no = this._sheetNoSrv.GetSheetNo("MM", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "MM",
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                valid_date = dto.valid_date,
            };


            return master;
        }

        /// <summary>
        /// Copies the values produced by the save back to the DTO returned to the caller.
        /// </summary>
        protected override void DealNewReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// CombineStaToComponent runs first; if it fails, the base AfterNewSave is skipped and the
        /// caller returns null before Commit.
        /// </summary>
        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        public override MMMasterDTO SaveSheet(MMMasterDTO mstDTO, List<MMDetailDTO> detDTOs, List<MMDetailDTO> addedDetDTOs, List<MMDetailDTO> deletedDetDTOs, List<MMDetailDTO> updatedDetDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");

            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");

            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");

            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");

            try
            {
                // An empty sheet_no marks a new sheet; any other value updates that sheet.
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    var master = CreateNewMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();


                    using (var transaction = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeNewSave(master, details, operId, branchNo);

                            if (!_mmValidator.ValidateBeforeNewSave(master, details, ref err, focus))
                            {
                                return null;
                            }

                            if (!SaveNew(master, details, operId, branchNo, ref err))
                            {
                                return null;
                            }

                            // Must come after SaveNew: CreateExtensionDetail takes flow_id from
                            // the saved details by row_id, so the extension rows link to the saved
                            // lines.
                            List<t_wm_sheet_detail_extension> detailExtensions = CreateExtensionDetail(detDTOs, details);
                            var b1 = _mmValidator.ValidateMMSave(master, detailExtensions, ref err, focus);
                            bool b2 = _mmValidator.ValidateMilkPlanDate(master, detailExtensions, ref err, focus);
                            // Both validators run before the check, so each can write its own
                            // message to err. A true result from either means failure; returning
                            // inside the using disposes the transaction without Commit, which
                            // rolls back SaveNew.
                            if (b1 || b2)
                            {
                                return null;
                            }
                            Repository.Add(detailExtensions);

                            Repository.Save();

                            if (!AfterNewSave(master, details, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            // Rollback then rethrow; the outer catches turn the exception into err
                            // and a null return.
                            transaction.Rollback();
                            throw;
                        }
                    }

                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else
                {
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);

                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    var addedDetails = addedDetDTOs != null ? addedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList() : null;
                    var deletedDetails = deletedDetDTOs != null ? deletedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList() : null;
                    var updatedDetails = updatedDetDTOs != null ? updatedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList() : null;
                    // Deleted extension rows are keyed only by flow_id; the other fields stay
                    // empty because the rows are only removed.
                    var deErTemp = deletedDetDTOs != null ? deletedDetDTOs.Select(d => new t_wm_sheet_detail_extension { flow_id = d.flow_id }).ToList() : null;

                    // On update the pre-save check runs before the transaction opens; on a new
                    // sheet it runs inside it, after BeforeNewSave.
                    if (!_mmValidator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus))
                    {
                        return null;
                    }

                    using (var transaction = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

                            if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            // Called before the all-lines call so the added DTOs get their flow_id
                            // first. Only these extension rows are inserted; the all-lines list
                            // below is used only for validation.
                            List<t_wm_sheet_detail_extension> deTemp = CreateExtensionDetail(addedDetDTOs, addedDetails);
                            List<t_wm_sheet_detail_extension> detailExtensions = CreateExtensionDetail(detDTOs, details);

                            var b1 = _mmValidator.ValidateMMSave(master, detailExtensions, ref err, focus);
                            bool b2 = _mmValidator.ValidateMilkPlanDate(master, detailExtensions, ref err, focus);
                            if (b1 || b2)
                            {
                                return null;
                            }

                            Repository.Add(deTemp);
                            if (deErTemp != null && deErTemp.Count > 0)
                            {
                                Repository.Remove(deErTemp);
                            }
                            Repository.Save();

                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }

                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }

                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }
        public List<t_wm_sheet_detail_extension> CreateExtensionDetail(List<MMDetailDTO> detDtos, List<t_wm_sheet_detail> details)
        {
            // A null list gives an empty result, so Repository.Add gets an empty list rather than
            // null.
            if (detDtos == null || details == null)
                return new List<t_wm_sheet_detail_extension>();
            // Side effect: each DTO whose row_id matches a detail gets that detail's flow_id. With
            // duplicate row_ids the first match wins. A DTO with no match keeps its current
            // flow_id.
            detDtos.ForEach(u =>
            {
                var temp = details.FirstOrDefault(n => n.row_id == u.row_id);
                if (temp != null)
                    u.flow_id = temp.flow_id;
            });

            var acts = detDtos.Select(u => new t_wm_sheet_detail_extension
            {
                flow_id = u.flow_id,
                vip_card_id = u.CardId,
                vip_name = u.VipName,
                vip_address = u.VipAddress,
                delivery_time_name = u.DeliveryTimeName,
                delivery_time = u.DeliveryTime,
                area_id = u.AreaId,
                area_name = u.AreaName,
                plan_id = u.plan_id
            }).ToList();
            return acts;
        }

        /// <summary>
        /// Returns the modifier fields and the time_stamp of this save; modify_name comes from the
        /// parameter because the master holds only the id.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        /// <summary>
        /// Builds a detached master holding only the editable fields; modified_id is the calling
        /// operator, not a DTO value.
        /// </summary>
        protected override t_wm_sheet_master CreateUpdateMaster(MMMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                valid_date = dto.valid_date,
                pay_date = dto.pay_date,
                time_stamp = dto.time_stamp,

                modified_id = operId,
                modified_date = DateTime.Now,

                approve_flag = ApproveFlag.NotApproved,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                order_man = dto.order_man,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                other = dto.deliveryAreaId,
            };

            return master;

        }
        /// <summary>
        /// Lists the master columns handed to the base class for an update. The other entry carries
        /// the delivery area id set in CreateUpdateMaster.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var pros = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>>();
            pros.Add(e => e.branch_no);
            pros.Add(e => e.memo);
            pros.Add(e => e.modified_date);
            pros.Add(e => e.modified_id);
            pros.Add(e => e.order_man);
            pros.Add(e => e.sheet_amt);
            pros.Add(e => e.supcust_no);
            pros.Add(e => e.pay_date);
            pros.Add(e => e.valid_date);
            pros.Add(e => e.other);
            pros.Add(e => e.pay_way);
            pros.Add(e => e.other1);
            pros.Add(e => e.voucher_no);
            pros.Add(e => e.discount);
            return pros;
        }

    }
}
