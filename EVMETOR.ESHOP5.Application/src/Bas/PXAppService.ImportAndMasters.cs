/*
 * Imports item numbers from an Excel or text file into price-adjustment detail rows, and supplies
 * the sheet-specific hooks the base sheet service calls. The import reads the file into a
 * DataTable and takes the first column as item numbers. It loads and prices candidate details for
 * one branch, keeps one detail per distinct item, and writes unmatched items to an Excel file. The
 * remaining overrides build the master entity for saving and for approval, rewrite branch_list
 * into readable text on returned DTOs, and map sort keys to detail fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Data.Entity;


using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.PublicComponent;
using System.Transactions;
using System.IO;


namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 价格调整单
    /// </summary>
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        #region 公共接口
        /// <summary>批量导入[支持款号，款号-子码]</summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <param name="stockNo">库位</param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="total">总单据数</param>
        /// <returns></returns>
        public List<PXDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total, out string txtFilePath, string serverMapPath, out bool hasHeadCol)
        {
            // The out values are set before any early return so callers always receive defined
            // values; result stays empty when the file is missing or nothing matches.
            List<PXDetailDTO> result = new List<PXDetailDTO>();
            total = 0;
            txtFilePath = string.Empty;
            hasHeadCol = false;
            // Item numbers with no matching detail are collected here and exported to Excel at the
            // end.
            List<string> urltempinvalidList = new List<string>();
            List<int> slist = new List<int>();

            //文件不存在则返回空
            if (!File.Exists(filePath))
            {
                return result;
            }

            DataTable dt = null;
            // The extension is compared exactly, so ".XLS" or any other extension leaves dt null
            // and the following check throws ArgumentException.
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, false, null);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, false);
            }


            //文件无数据则返回空
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException(String.Format("导入文件没有任何有效数据！"));
            }

            int colCount = dt.Columns.Count;
            if (colCount < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }

            //款-子码
            List<string> itemList = dt.AsEnumerable().Select(e => e[0].TryStr()).ToList();
            // The branch comes from the "branchNo" query parameter; a missing key, null dictionary
            // or blank value falls back to "0000".
            string branchNo = string.Empty;
            if (dicQueryParams != null)
            {
                if (dicQueryParams.Keys.Contains("branchNo"))
                { branchNo = dicQueryParams["branchNo"].TryStr(); }
            }
            if (string.IsNullOrWhiteSpace(branchNo)) { branchNo = "0000"; }
            // Details are loaded for every first-column value before de-duplication, so repeated
            // item numbers are passed through here.
            List<PXDetailDTO> details = this.LoadDetails(itemList.ToArray(), branchNo);
            List<PXDetailDTO> newDetails = details.ToList();

            // If no item matched at all, the method returns with total still 0 and writes no
            // invalid-item file, even though every item was unmatched.
            if (newDetails.Count == 0)
            {
                return result;
            }

            //为了防止上传的数据有相同的数据出现两条具体的一样的情况，这里进行清理
            //如果上传的文件款号有重复，则跳过重复的款
            itemList = itemList.Distinct().ToList();
            // total counts distinct first-column values, not matched rows; rows A, A, B give total
            // 2 even if only B matches.
            total = itemList.Count;
            // Prices are completed once on the whole candidate list, using stockNo, before one row
            // per item is picked from it.
            this.CompletePriceInfo(newDetails, stockNo, null, string.Empty, string.Empty, null);

            foreach (var itemNo in itemList)
            {
                // A null from GetFirstItem1 marks the item as unmatched; otherwise exactly one
                // detail per distinct item is added.
                PXDetailDTO itemNoDTO = this.GetFirstItem1(itemNo, newDetails);
                if (itemNoDTO == null)
                {
                    //错误
                    urltempinvalidList.Add(itemNo);
                    continue;
                }
                else
                {
                    result.Add(itemNoDTO);
                }
            }

            // The file name carries the time to the second, so two imports with errors in the same
            // second target the same file. destFile is the physical path under serverMapPath;
            // txtFilePath is the relative "ExportFiles/" path returned to the caller.
            if (urltempinvalidList.Count() > 0)
            {
                string fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string destPath = serverMapPath;
                string destFile = destPath + "\\" + fileName;
                txtFilePath = "ExportFiles/" + fileName;
                ExcelHelper.GenerateExcel(urltempinvalidList, slist, destFile, "");
            }

            return result;
        }

        /// <summary>
        /// No footer or totals row is produced for this sheet type; callers get an empty list.
        /// </summary>
        public override List<PXDetailDTO> GetFooterDTO(List<PXDetailDTO> details)
        {
            var result = new List<PXDetailDTO>(); return result;
        }
        #endregion

        #region 审核功能相关


        /// <summary>
        /// Builds the entity for a new sheet: the number comes from _sheetNoSrv with prefix "PX"
        /// for the operator's branch, and the sheet starts with valid_flag "0" and not approved. A
        /// null DTO yields null.
        /// </summary>
        protected override t_pc_price_flow_master CreateNewMaster(PXMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }
            var master = new t_pc_price_flow_master();
            //主键信息
            master.sheet_no = this._sheetNoSrv.GetSheetNo("PX", branchNo);
            master.trans_no = "PX";
            //基本字段
            master.valid_flag = "0";
            master.branch_flag = branchNo;
            // branch_no is filled from the DTO's branch_area, not from its branch_no.
            master.branch_no = dto.branch_area;
            master.oper_date = DateTime.Now;
            master.branch_list = dto.branch_list;
            // This replaces the earlier branch_flag value with the first four characters of
            // branchNo; a branchNo shorter than four characters throws
            // ArgumentOutOfRangeException.
            master.branch_flag = branchNo.Substring(0, 4);

            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_id = operId;
            // The DTO's start_date becomes the sheet's valid_date.
            master.valid_date = dto.start_date;
            master.price_list = dto.price_list;
            master.time_stamp = dto.time_stamp;
            master.memo = dto.memo;
            return master;
        }
        /// <summary>
        /// Copies the generated sheet number, timestamp and amounts back to the returned DTO. It
        /// then turns the pipe-separated branch codes into display text.
        /// </summary>
        protected override void DealNewReturnMasterDTO(PXMasterDTO mstDTO, t_pc_price_flow_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;


            // A null branch_list throws here. If the list has no non-empty codes, the Aggregate
            // below throws InvalidOperationException.
            string[] sp = mstDTO.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            // Branches are fetched by exact code match, then each code is resolved with StartsWith
            // among those rows.
            var branchs = this.Repository.t_bd_branch_info.Where(e =>  sp.Contains(e.branch_no)).ToList();
            // Each code becomes "name[code]", or an empty string when not found. These are joined
            // with ";". For example, "0001|0002" where only 0001 exists as "Main" gives
            // "Main[0001];".
            var rsss = sp.Select(x =>
            {
                var ss = branchs.FirstOrDefault(y => y.branch_no.StartsWith(x));
                if (ss == null)
                {
                    return string.Empty;
                }
                else {
                    return string.Format("{0}[{1}]", ss.branch_name, x);
                }
            }).Aggregate((x, y) => x + ";" + y);
            mstDTO.branch_list = rsss;
        }
        /// <summary>
        /// Applies the same branch_list conversion as for a new sheet, and sets the modifier name
        /// and timestamp instead of the sheet number.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(PXMasterDTO mstDTO, t_pc_price_flow_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            string[] sp = mstDTO.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            var branchs = this.Repository.t_bd_branch_info.Where(e => sp.Contains(e.branch_no)).ToList();
            var rsss = sp.Select(x =>
            {
                var ss = branchs.FirstOrDefault(y => y.branch_no.StartsWith(x));
                if (ss == null)
                {
                    return string.Empty;
                }
                else
                {
                    return string.Format("{0}[{1}]", ss.branch_name, x);
                }
            }).Aggregate((x, y) => x + ";" + y);
            mstDTO.branch_list = rsss;
        }
        /// <summary>
        /// The approval entity carries only the key fields, the DTO's timestamp, the approver, the
        /// work date and the Approved flag; other columns are left at defaults. A null DTO yields
        /// null.
        /// </summary>
        protected override t_pc_price_flow_master CreateApproveMaster(PXMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }
            var master = new t_pc_price_flow_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
            return master;
        }
        protected override Func<PXDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base ordering is the fallback for any key not listed. Keys match exactly and
            // case-sensitively, covering each old/new price pair.
            Func<PXDetailDTO, object> dtlOrderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "item_no": dtlOrderBy = e => e.item_no; break;
                case "item_name": dtlOrderBy = e => e.item_name; break;
                case "item_subno": dtlOrderBy = e => e.item_subno; break;
                case "item_size": dtlOrderBy = e => e.item_size; break;
                case "unit_no": dtlOrderBy = e => e.unit_no; break;
                case "avg_rate": dtlOrderBy = e => e.avg_rate; break;
                case "old_price": dtlOrderBy = e => e.old_price; break;
                case "price": dtlOrderBy = e => e.price; break;
                case "old_sale_price": dtlOrderBy = e => e.old_sale_price; break;
                case "sale_price": dtlOrderBy = e => e.sale_price; break;
                case "old_vip_price": dtlOrderBy = e => e.old_vip_price; break;
                case "vip_price": dtlOrderBy = e => e.vip_price; break;
                case "old_vip_price2": dtlOrderBy = e => e.old_vip_price2; break;
                case "vip_price2": dtlOrderBy = e => e.vip_price2; break;
                case "old_vip_price3": dtlOrderBy = e => e.old_vip_price3; break;
                case "vip_price3": dtlOrderBy = e => e.vip_price3; break;
                case "old_vip_price4": dtlOrderBy = e => e.old_vip_price4; break;
                case "vip_price4": dtlOrderBy = e => e.vip_price4; break;
                case "old_vip_price5": dtlOrderBy = e => e.old_vip_price5; break;
                case "vip_price5": dtlOrderBy = e => e.vip_price5; break;
                case "old_base_price": dtlOrderBy = e => e.old_base_price; break;
                case "base_price": dtlOrderBy = e => e.base_price; break;
                case "old_base_price1": dtlOrderBy = e => e.old_base_price1; break;
                case "base_price1": dtlOrderBy = e => e.base_price1; break;
                case "old_base_price2": dtlOrderBy = e => e.old_base_price2; break;
                case "base_price2": dtlOrderBy = e => e.base_price2; break;
                case "old_base_price3": dtlOrderBy = e => e.old_base_price3; break;
                case "base_price3": dtlOrderBy = e => e.base_price3; break;
                case "old_base_price4": dtlOrderBy = e => e.old_base_price4; break;
                case "base_price4": dtlOrderBy = e => e.base_price4; break;
                case "old_base_price5": dtlOrderBy = e => e.old_base_price5; break;
                case "base_price5": dtlOrderBy = e => e.base_price5; break;
                case "old_base_price6": dtlOrderBy = e => e.old_base_price6; break;
                case "base_price6": dtlOrderBy = e => e.base_price6; break;
                case "old_base_price7": dtlOrderBy = e => e.old_base_price7; break;
                case "base_price7": dtlOrderBy = e => e.base_price7; break;
                case "old_base_price8": dtlOrderBy = e => e.old_base_price8; break;
                case "base_price8": dtlOrderBy = e => e.base_price8; break;
                case "old_scheme_price": dtlOrderBy = e => e.old_scheme_price; break;
                case "scheme_price": dtlOrderBy = e => e.scheme_price; break;
            }
            return dtlOrderBy;
        }
        #endregion
    }
}
