/*
 * Handles VIP plus-price plan sheets. Each sheet has a master with a plan name, branch, memo and
 * start and end dates, and detail rows that give each item's plus price and its monthly and yearly
 * limits on quantity and consumption. The class plugs into the generic business service by
 * overriding its hooks. These cover mapping imported columns, turning item queries into detail
 * DTOs, building the footer total row, creating a master and building the export tables. They also
 * fill the master DTO returned after a create, approve or stop. Stopping a plan also runs a stored
 * procedure keyed by the sheet number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Data;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class PLAppService : BaseBusinessAppService
                                            <
                                                PLMasterDTO,
                                                PLDetailDTO,
                                                PLOrderDTO,
                                                PLItemDTO,
                                                BaseBarcodeQtyDTO,
                                                t_rm_vip_plusmaster,
                                                t_rm_vip_plusdetail
                                            >
    {
        /// <summary>
        /// Passes a new PLValidator to the base constructor, so the generic service is built with
        /// this sheet type's validator.
        /// </summary>
        public PLAppService()
            : base(new PLValidator())
        {

        }

        #region 名称转换为其他信息
         /// <summary>
         /// Left empty, so rows imported without column maps get no extra changes here.
         /// </summary>
         protected  override  void RefreshImportDetailDTO(PLDetailDTO detDTO)
         {
         }

        /// <summary>
        /// 优惠方案导入
        /// </summary>
        /// <param name="detDTO"></param>
        /// <param name="columnMaps"></param>
        /// <param name="importData"></param>
         protected override void RefreshImportDetailDTO(PLDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        { 
            // Each map pairs a source column of the imported row with a destination field. Only
            // the five numeric plan fields are recognised, and any other destination falls to the
            // default branch and is ignored. If two maps share a destination, the later one wins
            // because it assigns last.
            foreach (ImportColumnMap icm in columnMaps)
            {
                switch (icm.dest)
                {
                    case "plus_price":
                        // Reads the mapped cell by its source column name and stores the result of
                        // SIConverter.TryDec in the field.
                        detDTO.plus_price = SIConverter.TryDec(importData[icm.source]);
                        break;
                    case "limit_month_qty":
                        detDTO.limit_month_qty = SIConverter.TryDec(importData[icm.source]);
                        break;
                    case "limit_month_consume":
                        detDTO.limit_month_consume = SIConverter.TryDec(importData[icm.source]);
                        break;
                    case "limit_year_qty":
                        detDTO.limit_year_qty = SIConverter.TryDec(importData[icm.source]);
                        break;
                    case "limit_year_consume":
                        detDTO.limit_year_consume = SIConverter.TryDec(importData[icm.source]);
                        break;
                    default:
                        break;
                }
            }
        }
         protected override  void RefreshScanDetailDTO(PLDetailDTO d)
         {
         }
        #endregion

        #region 查询商品信息
         /// <summary>
         /// Empty override: completing a single item adds no price data in this service.
         /// </summary>
         protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, Object> queryParams, string curOperId, string curBranchNo)
        { 
        }
        /// <summary>
        /// 商品优惠明细基本查询
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        public override void CompletePriceInfo(List<PLDetailDTO> items, string stockNo, Dictionary<string, Object> queryParams, string curOperId, string curBranchNo)
        {
            // The list overload adds nothing of its own and passes everything to the base
            // implementation.
            base.CompletePriceInfo(items, stockNo, queryParams, curOperId, curBranchNo);
        }
        #endregion

        #region 查询条件信息
        #endregion

        #region 数据转换
        protected override void RefreshItemDTO(PLItemDTO d)
        {
        }
        protected override List<PLDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // ToList runs the query once, so mapping works on objects already in memory rather
            // than on the IQueryable.
            List<DistinctInnerItemInfo> details = items.ToList();
            List<PLDetailDTO> cdDTOs = AutoMapperHelper.MapToList<PLDetailDTO>(details);
            return cdDTOs;
        }
        protected override PLMasterDTO GetMasterDTO(t_rm_vip_plusmaster master)
        { 
            // Returns a new, empty PLMasterDTO whatever entity is passed in, and copies no fields
            // from master.
            return new PLMasterDTO();
        }
        public override List<PLDetailDTO> GetFooterDTO(List<PLDetailDTO> details)
        {
            List<PLDetailDTO> footer = new List<PLDetailDTO>();
            // Builds one total row labelled 合计. Each column is summed over all details, and the
            // nullable sale_price and vip_price count a missing value as 0, so rows with 10 and
            // null give a sale_price total of 10.
            if (details != null && details.Count > 0)
            {
                PLDetailDTO summary = new PLDetailDTO();
                summary.item_no = "合计";
                summary.sale_price = details.Sum(o => o.sale_price ?? 0);
                summary.vip_price = details.Sum(o => o.vip_price ?? 0);
                summary.plus_price = details.Sum(o => o.plus_price);
                summary.limit_month_qty = details.Sum(o => o.limit_month_qty);
                summary.limit_month_consume = details.Sum(o => o.limit_month_consume);
                summary.limit_year_qty = details.Sum(o => o.limit_year_qty);
                summary.limit_year_consume = details.Sum(o => o.limit_year_consume);
                            
                footer.Add(summary);
            }
            // The footer is empty here only when details was null or empty. The caller therefore
            // always gets exactly one 合计 row, in that case with every amount left at its default.
            if(footer.Count == 0)
            {
                PLDetailDTO summary = new PLDetailDTO();
                summary.item_no = "合计";
                footer.Add(summary);
            }
                
            return footer;
        }
        #endregion

        #region 创建

        protected override t_rm_vip_plusmaster CreateNewMaster(PLMasterDTO dto, string operId, string branchNo)
        { 
            // A null DTO yields null instead of a master.
            if(dto == null)
            {
                return null;
            }
            t_rm_vip_plusmaster master = new t_rm_vip_plusmaster();
            master.plan_name = dto.plan_name;
            master.branch_no = branchNo;
            master.memo = dto.memo;
            // New masters start as not approved. Approval later fills the confirmer fields through
            // DealApproveReturnMasterDTO.
            master.approve_flag = ApproveFlag.NotApproved;
            //系统内部填写的数据
            master.oper_date = DateTime.Now;
            master.oper_id = dto.oper_id;
            // The sheet number comes from SheetNoService, called with "PL" and the branch.
            // trans_no and branch_flag record the same code and branch.
            master.sheet_no = new SheetNoService().GetSheetNo("PL",branchNo);
            master.trans_no = "PL";
            master.branch_flag = branchNo;
            master.start_date = dto.start_date;
            // A set end date is moved to the last second of its day, so a value at any time of
            // that day becomes 23:59:59 on the same day and the whole final day stays inside the
            // plan. A null end date stays null.
            master.end_date = (dto.end_date == null ? dto.end_date : dto.end_date.Value.Date.AddDays(1).AddSeconds(-1));
            return master;
        }

        /// <summary>
        /// Copies values from master, such as the sheet number, time stamp and print count, back
        /// onto the DTO returned to the caller. The operator name comes from the argument.
        /// </summary>
        protected override void DealNewReturnMasterDTO(PLMasterDTO mstDTO, t_rm_vip_plusmaster master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.print_num = master.print_num;
        }

        #endregion

        #region 导出
        /// <summary>
        /// Puts 优惠方案 in front of the base file name. The item-number export name below does the
        /// same.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "优惠方案" + fileName;
            return fileName;
        }
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "优惠方案" + fileName;
            return fileName;
        }
        /// <summary>
        /// Fills dt with one row per detail of the trimmed sheet number, holding the item number
        /// and plus price. It returns false and sets error when the sheet number is blank or no
        /// detail is found.
        /// </summary>
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<t_rm_vip_plusdetail> details = GetDetailBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            else
            {
                // The plus price travels in the real_qty column of ExportItemNoDTO, which is why
                // that column's caption becomes PLUS价格 below. Merge adds these rows to whatever dt
                // already holds, so the row check that follows counts the whole table.
                dt.Merge(details.Select(d => new ExportItemNoDTO() { item_no = d.item_no, real_qty = d.plus_price }).ToDataTable());
                if (dt.Rows.Count == 0)
                {
                    error = "没有查询到任何数据！";
                    return false;
                }
                // Captions are set only when the column exists; a table without it is left as it
                // is.
                if (dt.Columns.Contains("item_no"))
                {
                    dt.Columns["item_no"].Caption = "款号";
                }
                if (dt.Columns.Contains("real_qty"))
                {
                    dt.Columns["real_qty"].Caption = "PLUS价格";
                }
                return true;
            }
        }
        /// <summary>
        /// Exports the full detail DTOs of the sheet, with the same blank-number and no-data checks
        /// as the item-number export.
        /// </summary>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<PLDetailDTO> details = GetDetailDTO(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            else
            {
                DataTable ndt = details.ToDataTable();
                dt.Merge(ndt);
                if (dt.Rows.Count == 0)
                {
                    error = "没有查询到任何数据！";
                    return false;
                }
                if (dt.Columns.Contains("item_no"))
                {
                    // Each SetOrdinal call places a column just after those already placed. When
                    // every listed column exists, they end up first in this order, from item_no at
                    // 0 to limit_year_consume at 13, and any other columns follow in their earlier
                    // relative order.
                    dt.Columns["item_no"].SetOrdinal(0); 
                }
                if (dt.Columns.Contains("item_subno"))
                {
                    dt.Columns["item_subno"].SetOrdinal(1);
                }
                if (dt.Columns.Contains("item_name"))
                {
                    dt.Columns["item_name"].SetOrdinal(2);
                }
                if (dt.Columns.Contains("unit_no"))
                {
                    dt.Columns["unit_no"].SetOrdinal(3);
                }
                if (dt.Columns.Contains("item_size"))
                {
                    dt.Columns["item_size"].SetOrdinal(4);
                }
                if (dt.Columns.Contains("item_clsname"))
                {
                    dt.Columns["item_clsname"].SetOrdinal(5);
                }
                if (dt.Columns.Contains("item_brandname"))
                {
                    dt.Columns["item_brandname"].SetOrdinal(6);
                }
                if (dt.Columns.Contains("sale_price"))
                {
                    dt.Columns["sale_price"].SetOrdinal(7);
                }
                if (dt.Columns.Contains("vip_price"))
                {
                    dt.Columns["vip_price"].SetOrdinal(8);
                }
                if (dt.Columns.Contains("plus_price"))
                {
                    dt.Columns["plus_price"].SetOrdinal(9);
                }
                if (dt.Columns.Contains("limit_month_qty"))
                {
                    dt.Columns["limit_month_qty"].SetOrdinal(10);
                }
                if (dt.Columns.Contains("limit_month_consume"))
                {
                    dt.Columns["limit_month_consume"].SetOrdinal(11);
                }
                if (dt.Columns.Contains("limit_year_qty"))
                {
                    dt.Columns["limit_year_qty"].SetOrdinal(12);
                }
                if (dt.Columns.Contains("limit_year_consume"))
                {
                    dt.Columns["limit_year_consume"].SetOrdinal(13);
                }
                return true;
            }
        }
        #endregion

        #region 审核
        /// <summary>
        /// Marks the returned DTO as approved and records the operator id and name as the
        /// confirmer. The work date and time stamp come from master.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(PLMasterDTO mstDTO, t_rm_vip_plusmaster master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.work_date = master.work_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion

        #region 终止

        /// <summary>
        /// Returns the stop date, stop flag and time stamp from master to the caller.
        /// </summary>
        protected override void DealStopReturnMasterDTO(PLMasterDTO mstDTO, t_rm_vip_plusmaster master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.stop_date = master.stop_date;
            mstDTO.stop_flag = master.stop_flag;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// Runs after a stop. The stored procedure receives the sheet number, a flow id of 0 and
        /// the stop update type, so it acts on the sheet as a whole.
        /// </summary>
        protected override void AfterStop(t_rm_vip_plusmaster master, List<t_rm_vip_plusdetail> details, string operId, string branchNo)
        {
            #region 更新对应商品的优惠率或者优惠价
            List<SqlParameter> paras = new List<SqlParameter>();
            paras.Add(new SqlParameter("@sheet_no", SqlDbType.VarChar) { Value = master.sheet_no });
            paras.Add(new SqlParameter("@flow_id", SqlDbType.Decimal) { Value = 0m });
            // ToString("d") renders the enum member as its underlying integer in decimal text, and
            // that text is what the char parameter carries.
            paras.Add(new SqlParameter("@update_type", SqlDbType.Char) { Value = PlusItemUpdateType.Stop_Update.ToString("d") });
            try
            {
                Repository.Database.ExecuteSqlCommand(" exec pr_vip_plus_iteminfo_update @sheet_no, @flow_id, @update_type ", paras.ToArray());
            }
            catch (Exception)
            {
                // Any failure of the procedure call reaches the caller as one exception with the
                // message 更新商品优惠表失败.
                throw new Exception("更新商品优惠表失败");
            }
            #endregion
        }
        #endregion      



    }
}
