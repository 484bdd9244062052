/*
 * Maps MD sheet DTOs to t_im_sheet_master and t_im_sheet_detail rows and back, by overriding the
 * create, update and approve hooks of BaseFSBusinessAppService. New MD masters get a sheet number
 * for the operator's branch and are written as outgoing sheets (trans_no "MD", db_no "-"). After a
 * new or updated save, any bundled items on the sheet are expanded by a stored procedure. Before
 * approval, rows with zero received quantity are removed and the sheet is saved again. After
 * approval, masters whose branch starts with "0000" can also produce an incoming DI sheet when
 * DcmFastIn is on. The DI helpers build that sheet's master, copied details and sale prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;

using DataTable = System.Data.DataTable;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO,
         t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Created in the constructor and used when settings are needed.
        /// </summary>
        private IMDSetting _mdSetSrv;
        /// <summary>
        /// Issues sheet numbers: "MD" numbers for new sheets and "DI" numbers for the quick
        /// incoming sheet.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Passes an MDValidator to the base class; the Validator property reads it back through
        /// SheetValidator.
        /// </summary>
        public MDAppService()
            : base(new MDValidator())
        {
            _mdSetSrv = new MDSetting();
            _sheetNoSrv = new SheetNoService();
        }

       

        /// <summary>
        /// The result is the base file name with a fixed prefix in front of it.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string sheetName = base.GenerateItemDetailsExportFileName(sheetNo);
            sheetName = "调拨差异-" + sheetName;
            return sheetName;
        }
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string sheetName = base.GenerateItemDetailsExportFileName(sheetNo);
            sheetName = "调拨差异-" + sheetName;
            return sheetName;
        }
        /// <summary>
        /// Adds the same fixed prefix as the other export names, here in front of the base barcode
        /// file name.
        /// </summary>
        public override string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            string sheetName = base.GenerateItemBarcodeExportFileName(sheetNo);
            sheetName = "调拨差异-" + sheetName;
            return sheetName;
        }
        /// <summary>
        /// The cast assumes the validator given to the base class implements IMDValidator; if it
        /// does not, this getter throws InvalidCastException.
        /// </summary>
        protected virtual IMDValidator Validator
        {
            get { return ((IMDValidator)base.SheetValidator); }
        }

        #region new
        /// <summary>
        /// Returns null for a null DTO. The sheet number comes from the operator's branchNo, not
        /// from dto.branch_no, and branch_flag also records that operator branch. Example: a
        /// voucher "MD0001" sets md_flag to "1"; an empty voucher leaves it unset.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(MDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_im_sheet_master master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            if (!string.IsNullOrEmpty(dto.voucher_no) && dto.voucher_no.StartsWith("MD"))
            {
                master.md_flag = "1";
            }
            master.sheet_no = _sheetNoSrv.GetSheetNo("MD", branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "-";
            master.trans_no = "MD";
            return master;
        }


        /// <summary>
        /// Unlike CreateNewMaster, this does not check for a null DTO, does not issue a new number
        /// and does not set oper_id, oper_date or md_flag. Any change resets the sheet to not
        /// approved with order status Not.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(MDMasterDTO dto, string operId, string branchNo)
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
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }
        /// <summary>
        /// Copies the generated sheet number, operator, amount and print count from the saved
        /// master back into the DTO returned to the caller.
        /// </summary>
        protected override void DealNewReturnMasterDTO(MDMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// Only the modifier's name and the master's time_stamp are sent back after an update.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(MDMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// The DTO's price is stored as valid_price, while sale_price is copied as given; sheetNo
        /// overrides any sheet number carried by the DTO.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, MDDetailDTO dto)
        {
            t_im_sheet_detail d = new t_im_sheet_detail();
            d.flow_id = dto.flow_id;
            d.row_id = dto.row_id;
            d.item_no = dto.item_no;
            d.large_qty = dto.large_qty;
            d.sale_price = dto.sale_price;
            d.memo = dto.memo;
            d.real_qty = dto.real_qty;
            d.sheet_no = sheetNo;
            d.produce_date = dto.produce_date;
            d.sub_amt = dto.sub_amt;
            d.tax = dto.tax;
            d.valid_date = dto.valid_date;
            d.valid_price = dto.price;

            return d;
        }

        /// <summary>
        /// The bundle conversion runs first. The base hook is called only when it reports success.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master,
            List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }

            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Same order as after a new save. The change lists are passed through to the base hook
        /// without being used here.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master,
            List<t_im_sheet_detail> details,
            List<t_im_sheet_detail> addedDetails,
            List<t_im_sheet_detail> deletedDetails,
            List<t_im_sheet_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Looks up which detail items have combine_sta "1" in t_bd_item_info. If there are any,
        /// the message is set to list them, and dbo.pr_dm_combitem is run for the trimmed sheet
        /// number with an empty temp sheet number. Both paths return true.
        /// </summary>
        private bool CombineStaToComponent(t_im_sheet_master master,
            List<t_im_sheet_detail> details, ref string msg)
        {

            List<string> itemNos = details.Select(e => e.item_no).ToList();

            IQueryable<string> query = (from i in Repository.t_bd_item_info
                                        where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                                        select i.item_no);


            List<string> noCombineitemList = query.ToList();

            if (noCombineitemList != null && noCombineitemList.Count > 0)
            {
                // Example: items "A01" and "B07" join to "A01,B07" inside the message.
                string combineitems = string.Join(",", noCombineitemList.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", combineitems);
                SqlParameter[] parameter ={ 
                                          new SqlParameter("@sheet_no", SqlDbType.VarChar,20),
		                                  new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)};
                parameter[0].Value = master.sheet_no.Trim();
                parameter[1].Value = string.Empty;
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parameter);
                return true;
            }
            return true;
        }
        #endregion
        #region approve



        /// <summary>
        /// Builds the approval snapshot. The operator becomes confirm_man and work_date is the
        /// current time. Returns null for a null DTO.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(MDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            // An MD voucher also marks order_status OK. Otherwise order_status stays Not.
            if (!string.IsNullOrEmpty(dto.voucher_no) && dto.voucher_no.StartsWith("MD"))
            {
                master.md_flag = "1";
                master.order_status = OrderStatus.OK;
            }
            else
            {
                master.order_status = OrderStatus.Not;
            }
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }
        /// <summary>
        /// Marks the DTO as approved and copies the confirmer and work date so the caller does not
        /// need to reload them.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(MDMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Only these master columns are listed for the approval update.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> list = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>();
            list.Add(e => e.approve_flag);
            list.Add(e => e.confirm_man);
            list.Add(e => e.work_date);
            list.Add(e => e.order_status);
            list.Add(e => e.md_flag);

            return list;
        }


        /// <summary>
        /// Rows with real_qty exactly 0 are dropped, but rows with a null quantity are kept.
        /// Example: quantities 5, 0 and null leave two rows. If rows were dropped, the pruned sheet
        /// is validated and saved with the removed rows before the base check runs. An exception
        /// becomes the error text and a false result.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master,
             List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //审核去除实收数量为0的商品
                var noQtyList = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                if (noQtyList != null && noQtyList.Count > 0)
                {
                    foreach (t_im_sheet_detail item in noQtyList)
                    {
                        details.Remove(item);
                    }
                    // If every row had zero quantity, there is nothing left to approve, so
                    // approval stops with an error.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    if (!base.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, noQtyList, ref err, null))
                    {
                        return false;
                    }
                    if (!SaveUpdate(master, details, null, noQtyList, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// The quick DI runs only when DcmFastIn is set and the trimmed branch_no has at least four
        /// characters starting with "0000". Example: "000012" qualifies, while "0100" and "000" do
        /// not. The return value comes from the base hook.
        /// </summary>
        protected override bool AfterApprove(t_im_sheet_master master,
             List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (DcmFastIn &&
                !string.IsNullOrEmpty(master.branch_no.Trim()) &&
                master.branch_no.Trim().Length >= 4 &&
                master.branch_no.Substring(0, 4) == "0000")
            {
                DealQuickDI(master, details, operId, branchNo, ref err);
            }
            
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        #endregion

        #region approve DI

        /// <summary>
        /// Builds an unapproved incoming DI master whose voucher_no points back to the MD sheet.
        /// The DI number is issued for the destination branch. Example: branch_no "000012" and
        /// d_branch_no "0101" give branch_no and branch_flag "0000" and d_branch_no "010101".
        /// </summary>
        private t_im_sheet_master CreateQuickDIMaster(t_im_sheet_master master, string operId)
        {
            t_im_sheet_master diMaster = new t_im_sheet_master();
            diMaster.voucher_no = master.sheet_no;
            diMaster.trans_no = "DI";
            diMaster.db_no = "+";
            diMaster.sheet_no = _sheetNoSrv.GetSheetNo("DI", master.d_branch_no);
            diMaster.approve_flag = ApproveFlag.NotApproved;
            diMaster.oper_id = operId;
            diMaster.oper_date = master.oper_date;
            diMaster.order_man = operId;
            // Substring(0, 4) needs branch_no to have at least four characters, which AfterApprove
            // checks before the quick DI path.
            diMaster.branch_flag = master.branch_no.Substring(0, 4);
            diMaster.sheet_amt = master.sheet_amt;
            diMaster.branch_no = diMaster.branch_flag;
            diMaster.d_branch_no = master.d_branch_no + "01";
            diMaster.memo = "总部快速生成单据";

            return diMaster;
        }

        /// <summary>
        /// Reads the stored detail rows whose sheet_no equals master.voucher_no. For a master from
        /// CreateQuickDIMaster, that is the MD sheet number. Each row is copied field by field
        /// under master.sheet_no, keeping its row_id and flow_id.
        /// </summary>
        private List<t_im_sheet_detail> CreateQuickDIDetail(t_im_sheet_master master, List<t_im_sheet_detail> details)
        {
            List<t_im_sheet_detail> diDetail = new List<t_im_sheet_detail>();
            List<t_im_sheet_detail> items = Repository.t_im_sheet_detail.Where(p => p.sheet_no == master.voucher_no).ToList();
            items.ForEach(d =>
            {
                t_im_sheet_detail detail = new t_im_sheet_detail();
                detail.item_name = d.item_name;
                detail.large_qty = d.large_qty;
                detail.memo = d.memo;
                detail.produce_date = d.produce_date;
                detail.row_id = d.row_id;
                detail.valid_date = d.valid_date;
                detail.tax = d.tax;
                detail.valid_price = d.valid_price;
                detail.memo = d.memo;
                detail.item_no = d.item_no;
                detail.real_qty = d.real_qty;
                detail.sale_price = d.sale_price;
                detail.sheet_no = master.sheet_no;
                detail.sub_amt = d.sub_amt;
                detail.flow_id = d.flow_id;

                diDetail.Add(detail);
            });
            return diDetail;
        }

        /// <summary>
        /// Looks up one price per distinct item for d_branch_no using price type "2". If any prices
        /// are returned, each row's sale_price is overwritten. At that point every item must have a
        /// price, or First throws InvalidOperationException.
        /// </summary>
        protected void RefreshDIDetailPrice(t_im_sheet_master master, List<t_im_sheet_detail> details)
        {
            List<string> itemNos = details.Select(p => p.item_no).Distinct().ToList();
            List<PriceDTO> salePrice = getItemPriceBase(itemNos, master.d_branch_no, "2");
            if (salePrice.Any())
                details.ForEach(p => p.sale_price = salePrice.First(s => s.item_no == p.item_no).price);           
        }
        #endregion
    }
}
