/*
 * Serves one settlement sheet type through hooks that the base sheet service calls for create,
 * edit and approve. Each hook turns a master DTO into a fresh master entity, and the hooks run
 * before saving recompute sheet_amt from the detail sale amounts. Separately, it lists a
 * supplier's unsettled sale lines for a branch and date range, and the BillSummaryMode setting
 * decides whether those lines are grouped by branch and item. It also builds a single footer
 * totals row, and assembles print columns from a default template, a chosen template and per-user
 * settings. In summary mode it then drops print columns that the grid column spec does not keep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 鑽銷貨結算單-應用服務
    /// </summary>
    public class LYAppService : BaseSheetAppService<LYMasterDTO, LYDetailDTO, LYOrderDTO, 
                                              t_fm_recpay_ly_master, t_fm_recpay_ly_detail>
    {
        /// <summary>
        /// Used only by CreateNewMaster, which asks it for a new sheet number with prefix "LY" for
        /// the caller's branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Its BillSummaryMode result controls two things: whether supplier sale lines are grouped,
        /// and whether print columns are trimmed by the grid spec.
        /// </summary>
        private ILYSetting _lySetSrv;

        /// <summary>
        /// 構造
        /// </summary>
        public LYAppService()
            : base(new LYValidator())
        {
            // Both collaborators are built here as concrete types, so every service instance holds
            // its own pair and swapping them means changing this constructor.
            this._sheetNoSrv = new SheetNoService();
            this._lySetSrv = new LYSetting();
        }

        /// <summary>
        /// 轉換主檔實體為DTO
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override LYMasterDTO GetMasterDTO(t_fm_recpay_ly_master master)
        {
            LYMasterDTO mstDTO = new LYMasterDTO();
            return mstDTO;
        }

        /// <summary>
        /// 選中供應商後帶出其在所選分店、日期內尚未結算的聯營（C）銷售流水；匯總模式下按分店、商品合計
        /// </summary>
        public List<LYDetailDTO> GetLYDTOBySelectedSupcustNo(string supNo, DateTime? start, DateTime? end, string branchNo,
            string branchHeader, ref string msg)
        {
            // msg is reset here and nothing later in this method sets it, so callers always get an
            // empty message back.
            msg = string.Empty;
            // Passes the supplier, the nullable date bounds, both branch filters and the fixed
            // type code "C" straight through, using the base class Repository.
            List<LYDetailDTO> lines = SupplierSaleLine.Lines<LYDetailDTO>(Repository, supNo, start, end, branchNo, branchHeader, "C");
            // With summary mode off, the raw lines go back unchanged in the order that
            // SupplierSaleLine returned them.
            return _lySetSrv.BillSummaryMode() ? getSummaryDetailGroups(lines) : lines;
        }

        #region 私有方法

        /// <summary>
        /// 獲取按品號分組的明細
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        private List<LYDetailDTO> getSummaryDetailGroups(List<LYDetailDTO> lst)
        {
            // The group key is branch_name plus item_no, not branch_no, so two branches that share
            // a name land in one group. Example: lines for item A at one branch with sale_qty 2, 3
            // and 5 collapse into one row with sale_qty 10.
            var list = lst.GroupBy(a => new
            {
                a.branch_name,
                a.item_no
            }).Select(p =>
                    {
                        // Id, sheet, name, subno and branch_no come from the first line of each
                        // group, because FirstOrDefault on a non-empty group returns its first
                        // element in source order.
                        LYDetailDTO master = new LYDetailDTO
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
                            branch_name = p.Key.branch_name,
                        };
                        // Fields not set in the initializer, such as sup_ly_amount, tax_amount and
                        // ac_amount, stay at their defaults in grouped rows. Sum over nullable
                        // decimals skips nulls and gives 0 when every value is null.
                        return master;
                    })
            .OrderBy(p => p.flow_id).ToList();

            // Grouped rows are sorted by the flow_id taken from the first line of each group.
            return list;
        }

        #endregion

        #region 抽象方法實作

        /// <summary>
        /// 要在明細表【審核】時需更新主檔的欄位
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterApproveProperties()
        {
            // These three columns are exactly the ones CreateApproveMaster fills (approve_flag,
            // confirm_man, work_date), so the approval update writes only those fields.
            List<Expression<Func<t_fm_recpay_ly_master, object>>> proerties = new List<Expression<Func<t_fm_recpay_ly_master, object>>>
                {
                    e => e.approve_flag,
                    e => e.confirm_man,
                    e => e.work_date 
                };

            return proerties;
        }

        /// <summary>
        /// 轉換footer【合計】
        /// </summary>
        /// <param name="details"></param>
        /// <returns>表身合計</returns>
        public override List<LYDetailDTO> GetFooterDTO(List<LYDetailDTO> details)
        {
            //若無需合計行，請直接返回空集合，不預授權時也需如此
            //若需要合計行，請返回格式如下，注意金額使用的decimal，要顯示千分符的格式化因只能在前端指定，需要在前端相同屬性指定格式化，不用顯示的可以不指定
            List<LYDetailDTO> footer = new List<LYDetailDTO>();

            // A null or empty list skips the summing and falls through to the label-only row
            // below.
            if (details != null && details.Count > 0)
            {
                decimal nSaleQty = 0;
                decimal nSaleAmount = 0;
                decimal nAmount = 0;
                decimal nTaxAmount = 0;

                foreach (LYDetailDTO dto in details)
                {
                    // GetValueOrDefault counts a null quantity or amount as 0. Example: sale_qty
                    // values 4, null and 6 give 10.
                    nSaleQty += dto.sale_qty.GetValueOrDefault();
                    nSaleAmount += dto.sale_amount.GetValueOrDefault();
                    // This accumulator totals sup_ly_amount, not the sale amount, and it fills the
                    // footer's sup_ly_amount column.
                    nAmount += dto.sup_ly_amount.GetValueOrDefault();
                    nTaxAmount += dto.tax_amount.GetValueOrDefault();

                }

                // The label goes in item_no so that it appears in the item column of the footer.
                var footerDto = new LYDetailDTO()
                {
                    item_no = "合计",
                    sale_qty = nSaleQty,
                    sale_amount = nSaleAmount,
                    sup_ly_amount = nAmount,
                    tax_amount = nTaxAmount
                };

                footer.Add(footerDto);
            }

            // This is true only when details was null or empty. The footer then holds just the
            // label with null totals, so the returned list always has exactly one row.
            if (footer.Count == 0)
            {
                var footerDto = new LYDetailDTO()
                {
                    item_no = "合计"
                };
                footer.Add(footerDto);
            }

            return footer;
        }

        /// <summary>
        /// 新增表頭前
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId">操作員</param>
        /// <param name="branchNo">门店编码</param>
        protected override void BeforeNewSave(t_fm_recpay_ly_master master, List<t_fm_recpay_ly_detail> details,
                                              string operId, string branchNo)
        {
            // The base hook runs first, and sheet_amt is replaced afterwards. Any earlier value,
            // including the DTO value copied in CreateNewMaster, does not survive.
            base.BeforeNewSave(master, details, operId, branchNo);

            //新增時，以明細銷售金額合計填入sheet_amt
            decimal? sum_amt = 0;

            // Null sale_amount counts as 0. Example: details with 100, null and 50 give sheet_amt
            // 150, and an empty list gives 0.
            foreach (var t_fm_recpay_ly_detail in details)
            {
                sum_amt = sum_amt + t_fm_recpay_ly_detail.sale_amount.GetValueOrDefault();
            }

            master.sheet_amt = sum_amt;
        }

        /// <summary>
        /// 根據參數創建單據主表實例
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId">操作員</param>
        /// <param name="branchNo">门店编码</param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_master CreateNewMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master and no sheet number is requested.
            if (dto == null)
            {
                return null;
            }

            var master = new t_fm_recpay_ly_master();

            //主表字段
            master.memo = dto.memo;
            // Only memo and sup_no come from the DTO up to here; the status and operator fields
            // below come from the server side.
            master.sup_no = dto.sup_no;

            //系统生成
            master.approve_flag = ApproveFlag.NotApproved;
            // oper_date and create_date are read from the clock separately, so they can differ by
            // a few ticks.
            master.oper_date = DateTime.Now;
            master.oper_id = operId;

            //客户端传入
            master.com_flag = "0";
            // The client's time_stamp is carried into the new entity unchanged.
            master.time_stamp = dto.time_stamp;

            //服务器单号，由服务端生成
            master.sheet_no = _sheetNoSrv.GetSheetNo("LY", branchNo);

            //区别报表用 标识: 客户端传入的数据，由服务端直接赋值到对应的字段
            master.trans_no = "LY";
            //客户端传入的数据，由服务端直接赋值到对应的字段
            master.branch_flag = branchNo;
            // branch_flag and other2 both take the caller's branchNo, while branch_no below comes
            // from the DTO, so these two branch values can differ.
            master.other2 = branchNo;
            master.com_flag = "0";
            master.num1 = dto.num1;
            master.num2 = dto.num2;

            master.notax_amt = dto.notax_amt;
            master.tax_amt = dto.tax_amt;
            master.withtax_amt = dto.withtax_amt;
            master.get_amt = dto.get_amt;

            // The three get_amt_sub fields always start at 0 on a new sheet, whatever the DTO
            // holds.
            master.get_amt_sub1 = 0;
            master.get_amt_sub2 = 0;
            master.get_amt_sub3 = 0;
            // A missing sub_amt is stored as 0, whereas on edit CreateUpdateMaster copies it as
            // is, null included.
            master.sub_amt = dto.sub_amt.HasValue ? dto.sub_amt.Value : 0;
            // Temporary value: BeforeNewSave replaces it with the sum of detail sale amounts.
            master.sheet_amt = dto.sheet_amt;

            master.branch_no = dto.branch_no;
            master.start_date = dto.start_date;
            master.end_date = dto.end_date;
            master.sum_amount = dto.sum_amount;
            // create_operid and create_date are set only on creation; CreateUpdateMaster does not
            // set them.
            master.create_date = DateTime.Now;
            master.create_operid = operId;

            return master;
        }

        /// <summary>
        /// 新增單據時處理DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId">操作員</param>
        /// <param name="operName">操作員</param>
        /// <param name="branchNo">门店编码</param>
        /// <param name="branchName">门店名称</param>
        protected override void DealNewReturnMasterDTO(LYMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId,
                                 string operName, string branchNo, string branchName)
        {
            // Copies the server-made sheet number, the recomputed sheet_amt and the time_stamp
            // back, so the client's DTO matches what was saved.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.sup_no;
        }

        /// <summary>
        /// 修改單據時處理DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId">操作員</param>
        /// <param name="operName">操作員</param>
        /// <param name="branchNo">门店编码</param>
        protected override void DealUpdateReturnMasterDTO(LYMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Same as the create path except that sup_no is not copied back.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 編輯時創建主檔實例
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId">操作員</param>
        /// <param name="branchNo">门店编码</param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_master CreateUpdateMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            //更改主檔
            //主檔的可編輯狀態來源于客戶端傳入
            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master();
            //被修改的單號
            master.sheet_no = dto.sheet_no;
            // On edit, branch_flag comes from the caller's branchNo, while approval takes it from
            // dto.branch_flag.
            master.branch_flag = branchNo;
            //可被修改的參數
            master.sup_no = dto.sup_no;

            //系统生成 
            master.oper_date = dto.oper_date;
            // oper_date keeps the client's value, while oper_id becomes the current operator.
            master.oper_id = operId;
            //客戶端傳入的數據 
            master.time_stamp = dto.time_stamp;
            // Any edit puts the sheet back to not approved.
            master.approve_flag = ApproveFlag.NotApproved;

            master.get_amt = dto.get_amt;
            // Temporary value: BeforeUpdateSave recomputes it from the details.
            master.sheet_amt = dto.sheet_amt;
            master.notax_amt = dto.notax_amt;
            master.sub_amt = dto.sub_amt;
            master.branch_no = dto.branch_no;
            master.withtax_amt = dto.withtax_amt;
            master.start_date = dto.start_date;
            master.end_date = dto.end_date;
            master.memo = dto.memo;
            return master;
        }

        /// <summary>
        /// 編輯時創建明細實例
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_detail CreateDetail(string sheetNo, LYDetailDTO dto)
        {
            // sheet_no comes from the sheetNo argument, not from the DTO, so every created detail
            // is tied to the sheet being saved.
            t_fm_recpay_ly_detail detail = new t_fm_recpay_ly_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,

                //客戶端傳入數據，由服務端生成
                oper_date = dto.oper_date,

                //新增編輯共用數據，客戶端傳入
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

            // num1 and num2 are forced to 0; other1, the only field listed in
            // GetDetailUpdateProperties, is not set here.
            return detail;
        }

        /// <summary>
        /// 編輯時創建明細更新屬性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_ly_detail, object>>> GetDetailUpdateProperties()
        {
            //返回受用戶影響的屬性，提取出來的目的是為方便客戶端給出提示或日志
            List<Expression<Func<t_fm_recpay_ly_detail, object>>> proerties = new List<Expression<Func<t_fm_recpay_ly_detail, object>>>
                                                                            {
                                                                                e => e.other1 
                                                                            };

            return proerties;
        }

        /// <summary>
        /// 編輯前，可用于處理不可編輯的內容和設置主檔邊明細檔的特定字段
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId">操作員</param>
        /// <param name="branchNo">门店编码</param>
        protected override void BeforeUpdateSave(t_fm_recpay_ly_master master, List<t_fm_recpay_ly_detail> details,
                                                 List<t_fm_recpay_ly_detail> addedDetails, List<t_fm_recpay_ly_detail> deletedDetails, List<t_fm_recpay_ly_detail> updatedDetails,
                                                 string operId, string branchNo)
        {
            // The total is taken over the full details list, not just the added or updated rows.
            // Example: kept rows with 80 and 20 plus a new row with 30 give sheet_amt 130.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            //更改主檔amount
            decimal? sum_amt = 0;

            foreach (var t_fm_recpay_ly_detail in details)
            {
                sum_amt = sum_amt + t_fm_recpay_ly_detail.sale_amount.GetValueOrDefault();
            }

            // This overwrites the sheet_amt that CreateUpdateMaster copied from the DTO.
            master.sheet_amt = sum_amt;
        }

        /// <summary>
        /// 審核時根據參數創建單據主表實例
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId">操作員</param>
        /// <param name="branchNo">门店编码</param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_master CreateApproveMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master, as in CreateNewMaster.
            if (dto == null)
            {
                return null;
            }

            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master();
            // sheet_no, branch_flag, sup_no and time_stamp identify the sheet and carry the
            // client's time stamp into the approval.
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.sup_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;

            // confirm_man, work_date and approve_flag are the fields named in
            // GetMasterApproveProperties.
            master.confirm_man = operId;
            master.branch_no = dto.branch_no;
            // The approval time is taken from the server clock, not from the DTO.
            master.work_date = DateTime.Now;
            master.end_date = dto.end_date;
            master.start_date = dto.start_date;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        /// <summary>
        /// 審核單據時處理DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId">操作員</param>
        /// <param name="operName">操作員</param>
        /// <param name="branchNo">门店编码</param>
        /// <param name="branchName">门店名称</param>
        protected override void DealApproveReturnMasterDTO(LYMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId,
                                 string operName, string branchNo, string branchName)
        {
            // Sends the approval details back to the client and sets isApproved, which
            // CreateApproveMaster's entity does not carry.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 加载打印列表
        /// </summary>
        /// <param name="page_id"></param>
        /// <param name="temp_no"></param>
        /// <param name="menuId"></param>
        /// <param name="newIndex"></param>
        /// <param name="oldIndex"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public IList<PrintGridColumnDTO> LoadPrintGridColumns(string page_id, decimal temp_no, string menuId, string newIndex, string oldIndex, string operId)
        {
            //default template
            List<PrintGridColumnDTO> gridCols = PrintDefaultTemplates.DefaultColumns[page_id];
            //select template
            List<PrintGridColumnDTO> selTemplateCols = LoadPrintGridColumns(temp_no, page_id);

            //處理打印附加設置欄位
            DealItemAdditionalProps(page_id, temp_no, gridCols);

            // Template columns are matched to default columns by field name. A template field with
            // no default column is ignored, so the template can change columns but not add them.
            foreach (var c in selTemplateCols)
            {
                var col = gridCols.FirstOrDefault(e => e.field == c.field);
                if (col != null)
                {
                    col.temp_no = c.temp_no;
                    col.hidden = c.hidden;
                    col.title = c.title;
                    col.width = c.width;
                    col.orderIndex = c.orderIndex;
                }
            }

            //若傳入菜單參數則按使用者的自定義重設欄位顯示
            if (!string.IsNullOrEmpty(menuId))
            {
                // Runs only when a menu id is given; user settings then override title, hidden and
                // width again for matching fields.
                List<PrintGridColumnDTO> userSettings = LoadOldSettingCols(menuId, operId, 1);
                
                //用戶有進行自定義設置
                foreach (var col in userSettings)
                {
                    PrintGridColumnDTO gridCol = gridCols.FirstOrDefault(e => e.field == col.field);
                    
                    if (gridCol != null)
                    {
                        gridCol.title = col.title;
                        gridCol.hidden = col.hidden;
                        gridCol.width = col.width;

                        newIndex += col.field + ":" + gridCol.orderIndex + "-";
                        oldIndex += col.field + ":" + col.orderIndex + "-";

                        // Positive orderIndex values from user settings are shifted down by one,
                        // and 0 or negatives are kept. Example: 3 becomes 2, 0 stays 0.
                        gridCol.orderIndex = col.orderIndex > 0 ? col.orderIndex - 1 : col.orderIndex;
                    }
                }
                // The sort happens only in this branch, so without a menu id the columns keep the
                // default template's list order. OrderBy is stable, so equal indexes keep their
                // relative order.
                gridCols = gridCols.OrderBy(e => e.orderIndex).ToList();
            }

            // Column trimming by spec applies only in summary mode.
            if(_lySetSrv.BillSummaryMode())
            {
                // Trims gridCols in place, so the list returned below may have fewer columns.
                DealGridColumnSpec("LYGrid", "LY", gridCols);
            }

            return gridCols;
        }

        /// <summary>
        /// 處理打印欄位規格
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <param name="cols"></param>
        private void DealGridColumnSpec(string gridFlag, string sheetType, List<PrintGridColumnDTO> cols)
        {
            // Builds setting rows that carry only field names, so the spec works on names alone.
            var predefCols = new List<t_sys_grid_column_setting>();
            foreach (PrintGridColumnDTO col in cols)
            {
                predefCols.Add(new t_sys_grid_column_setting()
                {
                    field=col.field
                });
            }
            
            // With no spec for this grid flag and sheet type, every column is kept.
            var spec = GridColumnSpecFactory.CreateGridColumnSpec(gridFlag, sheetType);
            if (spec == null)
                return;
            spec.Spec(predefCols);
            // After Spec has worked on predefCols, its remaining field names are the columns to
            // keep.
            var predefFields = predefCols.Select(i => i.field).ToList();        
            // ToList finishes the query before any removal; removing from cols while the Where
            // query still enumerated it would throw InvalidOperationException.
            var removeCols = cols.Where(i=> !predefFields.Contains(i.field)).ToList();
            foreach (var col in removeCols)
            {
                cols.Remove(col);
            }

        }

        #endregion
    }
}
