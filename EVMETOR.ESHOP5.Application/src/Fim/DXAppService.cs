/*
 * Handles the DX supplier settlement sheet, a t_fm_recpay_ly_master row with t_fm_recpay_ly_detail
 * lines, by overriding the create, save, approve and return hooks of the generic sheet base class.
 * Candidate detail lines come from supplier sale flows in GetDXDTOBySelectedSupcustNo. When the LY
 * setting's bill summary mode is on, those lines are merged per branch and item. On new and update
 * saves, sheet_amt on the master is recomputed from the detail sale amounts. Approval builds a
 * master carrying only key fields plus the approve flag, confirmer and work date. The same
 * summary-mode switch also trims the print grid columns built in LoadPrintGridColumns.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class DXAppService : BaseSheetAppService<DXMasterDTO, DXDetailDTO, DXOrderDTO, t_fm_recpay_ly_master, t_fm_recpay_ly_detail>
    {
        /// <summary>
        /// Supplies the "DX" sheet number for each new master in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Read for BillSummaryMode, which decides both whether sale lines are merged and whether
        /// grid columns are trimmed.
        /// </summary>
        private ILYSetting _lySetSrv;

        public DXAppService()
            : base(new DXValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _lySetSrv = new LYSetting();
        }

        protected override DXMasterDTO GetMasterDTO(t_fm_recpay_ly_master master)
        {
            // Returns a new, empty DTO; no field of the given entity is copied into it.
            return new DXMasterDTO();
        }

        /// <summary>
        /// 选中供应商后带出其在所选分店、日期内尚未结算的代销（B）与扣率代销（F）销售流水；汇总模式下按分店、商品合计
        /// </summary>
        public List<DXDetailDTO> GetDXDTOBySelectedSupcustNo(string supNo, DateTime? start, DateTime? end, string branchNo,
            string branchHeader, ref string msg)
        {
            // msg is always cleared here and never set to an error text in this method.
            msg = string.Empty;
            List<DXDetailDTO> lines = SupplierSaleLine.Lines<DXDetailDTO>(Repository, supNo, start, end, branchNo, branchHeader, "B", "F");
            // In summary mode the raw lines are merged per branch and item; otherwise each sale
            // flow stays its own line.
            return _lySetSrv.BillSummaryMode() ? getSummaryDetailGroups(lines) : lines;
        }


        /// <summary>  
        /// 对List按指定的字段列表进行分组,返回分组后的列表  
        /// </summary>  
        /// <param name="lst">List</param>  
        /// <returns></returns>  
        private List<DXDetailDTO> getSummaryDetailGroups(List<DXDetailDTO> lst)
        {
            // Groups on branch_name and item_no, so two branches sharing a name fall into one
            // group. Quantities and amounts are summed with nulls skipped. Id, sheet, name, sub
            // number and branch number come from the first line of each group. Fields not listed
            // here, such as sup_ly_amount, tax_amount and oper_date, stay at their defaults.
            // Example: branch A, item X, with qty 2 and 3 and amounts 10 and 15 gives one line
            // with qty 5 and amount 25.
            List<DXDetailDTO> retlist = lst.GroupBy(a => new
            {
                a.branch_name,
                a.item_no
            })
            .Select(p => new DXDetailDTO
            {
                flow_id = p.Select(c => c.flow_id).FirstOrDefault(),
                row_id = p.Select(c => c.row_id).FirstOrDefault(),
                sheet_no = p.Select(c => c.sheet_no).FirstOrDefault(),
                item_no = p.Key.item_no,
                item_name = p.Select(c => c.item_name).FirstOrDefault(),
                item_subno = p.Select(c => c.item_subno).FirstOrDefault(),

                sale_qty = p.Sum(c => c.sale_qty),
                sale_amount = p.Sum(c => c.sale_amount),
                branch_no = p.Select(c => c.branch_no).FirstOrDefault(),
                branch_name = p.Key.branch_name
            })
            .OrderBy(p => p.flow_id)
            .ToList<DXDetailDTO>();
            return retlist;
        }

        protected override List<Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterApproveProperties()
        {
            // These three columns match what CreateApproveMaster sets beyond the key fields.
            return new List<Expression<Func<t_fm_recpay_ly_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        public override List<DXDetailDTO> GetFooterDTO(List<DXDetailDTO> details)
        {
            var footDTOs = new List<DXDetailDTO>();
            // Null counts as 0 in every sum. For example, sale_qty values 2, null and 3 give 5.
            if (details != null && details.Count > 0)
            {
                decimal qty = 0;
                decimal amt = 0;
                decimal ly_amt = 0;
                decimal tax_amt = 0;
                foreach (var detail in details)
                {
                    qty += detail.sale_qty ?? 0;
                    amt += detail.sale_amount ?? 0;
                    ly_amt += detail.sup_ly_amount ?? 0;
                    tax_amt += detail.tax_amount ?? 0;
                }
                DXDetailDTO footDTO = new DXDetailDTO();
                footDTO.item_no = "合计";
                footDTO.sale_qty = qty;
                footDTO.sale_amount = amt;
                footDTO.sup_ly_amount = ly_amt;
                // Only the tax total is rounded, to four decimal places. The other totals keep
                // full precision.
                footDTO.tax_amount = Math.Round(tax_amt, 4);
                footDTOs.Add(footDTO);
            }
            // This branch is reached only when details is null or empty. It keeps the result at
            // exactly one row, labelled but with no amounts.
            if (footDTOs.Count == 0)
            {
                DXDetailDTO footDTO = new DXDetailDTO();
                footDTO.item_no = "合计";
                footDTOs.Add(footDTO);
            }
            return footDTOs;
        }

        protected override void BeforeNewSave(t_fm_recpay_ly_master master, List<t_fm_recpay_ly_detail> details, string operId, string branchNo)
        {
            // The base step runs first. The total below then overwrites any sheet_amt copied from
            // the DTO in CreateNewMaster.
            base.BeforeNewSave(master: master, details: details, operId: operId, branchNo: branchNo);
            var sumAmount = new decimal?(0);
            // details must not be null, since foreach on null throws. An empty list gives a
            // sheet_amt of 0. A null sale_amount adds 0.
            foreach (var detail in details)
            {
                sumAmount = sumAmount + (detail.sale_amount ?? 0);
            }
            master.sheet_amt = sumAmount;
        }

        protected override t_fm_recpay_ly_master CreateNewMaster(DXMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception.
            if (dto == null)
            {
                return null;
            }

            // oper_id comes from the logged-in operator, but create_operid comes from the DTO.
            // branch_flag and other2 both hold the login branch, while branch_no is the branch
            // chosen on the sheet. The sub-amount breakdowns start at 0, and a null sub_amt
            // becomes 0.
            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master()
            {
                memo = dto.memo,
                sup_no = dto.sup_no,
                approve_flag = ApproveFlag.NotApproved,
                oper_date = DateTime.Now,
                oper_id = operId,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("DX", branchNo),
                trans_no = "DX",
                branch_flag = branchNo,
                other2 = branchNo,
                num1 = dto.num1,
                num2 = dto.num2,
                notax_amt = dto.notax_amt,
                tax_amt = dto.tax_amt,
                withtax_amt = dto.withtax_amt,
                get_amt = dto.get_amt,
                get_amt_sub1 = 0,
                get_amt_sub2 = 0,
                get_amt_sub3 = 0,
                sub_amt = dto.sub_amt ?? 0,
                sheet_amt = dto.sheet_amt,
                branch_no = dto.branch_no,
                start_date = dto.start_date,
                end_date = dto.end_date,
                sum_amount = dto.sum_amount,
                create_date = DateTime.Now,
                create_operid = dto.oper_id
            };

            return master;
        }

        protected override void DealNewReturnMasterDTO(DXMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the generated sheet number and the recomputed sheet_amt back, so the caller
            // sees the stored values.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.sup_no;
        }

        protected override void DealUpdateReturnMasterDTO(DXMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Same as the new-sheet case, except sup_no is not copied back.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override t_fm_recpay_ly_master CreateUpdateMaster(DXMasterDTO dto, string operId, string branchNo)
        {
            // There is no null check, unlike the create and approve builders. An edited sheet
            // always drops back to NotApproved. oper_id and oper_date are taken from the DTO, not
            // from operId.
            var master = new t_fm_recpay_ly_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = branchNo,
                memo = dto.memo,
                sup_no = dto.sup_no,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,

                approve_flag = ApproveFlag.NotApproved,
                get_amt = dto.get_amt,

                sheet_amt = dto.sheet_amt,
                notax_amt = dto.notax_amt,
                sub_amt = dto.sub_amt,
                branch_no = dto.branch_no
            };
            return master;
        }

        protected override t_fm_recpay_ly_detail CreateDetail(string sheetNo, DXDetailDTO dto)
        {
            // Every line is tied to the sheet number passed in, not to dto.sheet_no. num1 and num2
            // are always reset to 0.
            var detail = new t_fm_recpay_ly_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                oper_date = dto.oper_date,
                item_no = dto.item_no,
                branch_no = dto.branch_no,
                sale_qty = dto.sale_qty,
                sale_amount = dto.sale_amount,
                ac_amount = dto.ac_amount,
                sup_ly_rate = dto.sup_ly_rate,
                sup_ly_amount = dto.sup_ly_amount,
                tax = dto.tax,

                num1 = 0,
                num2 = 0
            };
            return detail;
        }

        protected override List<Expression<Func<t_fm_recpay_ly_detail, object>>> GetDetailUpdateProperties()
        {
            // Only other1 is listed for updates to existing detail rows.
            return new List<Expression<Func<t_fm_recpay_ly_detail, object>>>
            {
                e => e.other1
        };
        }

        protected override void BeforeUpdateSave(t_fm_recpay_ly_master master, List<t_fm_recpay_ly_detail> details,
            List<t_fm_recpay_ly_detail> addedDetails, List<t_fm_recpay_ly_detail> deletedDetails, List<t_fm_recpay_ly_detail> updatedDetails,
            string operId, string branchNo)
        {
            base.BeforeUpdateSave(master: master, details: details, addedDetails: addedDetails, deletedDetails: deletedDetails, updatedDetails: updatedDetails, operId: operId, branchNo: branchNo);
            var sumAmount = new decimal?(0);
            // Sums the full details list, not the added, deleted or updated subsets. So sheet_amt
            // reflects every line the sheet now holds.
            foreach (var detail in details)
            {
                sumAmount = sumAmount + (detail.sale_amount ?? 0);
            }
            master.sheet_amt = sumAmount;
        }

        protected override t_fm_recpay_ly_master CreateApproveMaster(DXMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // Carries the key fields and time_stamp from the DTO and stamps the approver and the
            // current time.
            var master = new t_fm_recpay_ly_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = dto.branch_flag,
                sup_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                branch_no = dto.branch_no,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
            return master;
        }

        protected override void DealApproveReturnMasterDTO(DXMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            // Fills the confirmer's id and name from the caller and marks the DTO approved,
            // without re-reading the stored row.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        public IList<PrintGridColumnDTO> LoadPrintGridColumns(string page_id, decimal temp_no, string menuId, string newIndex, string oldIndex, string operId)
        {
            // The indexer on DefaultColumns is used directly, so page_id must have an entry there.
            // Saved template columns are then matched to defaults by field. Saved fields with no
            // default column are ignored.
            var defaultCols = PrintDefaultTemplates.DefaultColumns[page_id];
            var loadedCols = base.LoadPrintGridColumns(temp_no, page_id);
            DealItemAdditionalProps(page_id, temp_no, defaultCols);
            foreach (var col in loadedCols)
            {
                var loadedCol = defaultCols.FirstOrDefault(e => e.field == col.field);
                {
                    if (loadedCol != null)
                    {
                        loadedCol.temp_no = col.temp_no;
                        loadedCol.hidden = col.hidden;
                        loadedCol.title = col.title;
                        loadedCol.width = col.width;
                        loadedCol.orderIndex = col.orderIndex;
                    }
                }
            }

            if (!string.IsNullOrEmpty(menuId))
            {
                // Older per-menu view settings override title, hidden and width.
                var oldCols = LoadOldSettingCols(menuId, operId, PrintTemplateType.View);
                foreach (var col in oldCols)
                {
                    var print_col = defaultCols.FirstOrDefault(e => e.field == col.field);
                    if (print_col != null)
                    {
                        print_col.title = col.title;
                        print_col.hidden = col.hidden;
                        print_col.width = col.width;
                        // Uses the default orderIndex before it is overwritten on the next lines.
                        // For example, field item_no at default index 1 with saved index 3 appends
                        // "item_no:1-" to newIndex and "item_no:3-" to oldIndex.
                        newIndex += col.field + ":" + print_col.orderIndex + "-";
                        oldIndex += col.field + ":" + col.orderIndex + "-";
                        // Saved indexes above 0 are shifted down by one (3 becomes 2). Zero or
                        // negative values are kept.
                        print_col.orderIndex = col.orderIndex > 0 ? col.orderIndex - 1 : col.orderIndex;
                    }
                }
                // Columns are re-sorted only when old menu settings were applied. Otherwise the
                // template order stands.
                defaultCols = defaultCols.OrderBy(e => e.orderIndex).ToList();
            }
            if (_lySetSrv.BillSummaryMode())
            {
                DealGridColumnSpec("DXGrid", "DX", defaultCols);
            }
            return defaultCols;
        }

        private void DealGridColumnSpec(string gridFlag, string sheetType, List<PrintGridColumnDTO> cols)
        {
            // Builds field-only setting rows so the spec can decide which fields survive.
            var columns = new List<t_sys_grid_column_setting>();
            foreach (var col in cols)
            {
                columns.Add(new t_sys_grid_column_setting() { field = col.field });
            }

            var spec = GridColumnSpecFactory.CreateGridColumnSpec(gridFlag, sheetType);
            // With no spec for this grid and sheet type, cols is left unchanged.
            if (spec == null)
            {
                return;
            }
            spec.Spec(columns);

            var fields = columns.Select(i => i.field).ToList();
            // Any column whose field the spec dropped is removed. For example, with a, b and c
            // where the spec keeps a and c, b is removed. The removals are collected first so cols
            // is not changed while it is being queried.
            var readyRemoveCols = cols.Where(i => !fields.Contains(i.field)).ToList();

            foreach (var col in readyRemoveCols)
            {
                cols.Remove(col);
            }
        }
    }
}
