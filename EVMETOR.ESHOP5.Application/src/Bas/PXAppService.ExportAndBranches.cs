/*
 * Handles price-adjustment sheets. It exports a sheet's item numbers to an .xls file under
 * ExportFiles and builds detail rows for chosen items, copying their current prices into the old_*
 * fields. It also lists selectable branches according to area and login role, looks up operator
 * ids by area, and tells the base sheet service which master columns it may update. Export needs a
 * live HttpContext because the output folder is resolved with Server.MapPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Web;
using EVMETOR.ESHOP5.Common;
using System.IO;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        public bool DealExportItemNoData(string sheetNo, ref string filePath, ref string error)
        {
            DataTable table = new DataTable();

            // Each detail row of the sheet adds one entry, so an item that appears twice is
            // exported twice.
            List<string> itemNoList = Repository.t_pc_price_flow_detail.Where(x => x.sheet_no == sheetNo).Select(x => x.item_no).ToList();
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            if (itemNoList.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Merging into the empty table takes both the column layout and the rows from the
            // converted list.
            table.Merge(itemNoList.Select(x => new ExportItemNoDTO { item_no = x }).ToDataTable());

            string fileName = "调价单";

            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += sheetNo.Trim() + "_";
            }

            // The name is the prefix, the trimmed sheet number with an underscore, "ItemNo_", a
            // timestamp to the second and ".xls", so two exports of one sheet get distinct names
            // unless they fall in the same second.
            fileName += "ItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            string exportDir = HttpContext.Current.Server.MapPath("~/ExportFiles");

            if (!Directory.Exists(exportDir))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(exportDir);

                DirectorySecurity security = new DirectorySecurity();
                // Modify for IIS_IUSRS is set only when the folder is first created. With
                // ContainerInherit and InheritOnly, the rule passes to subfolders but does not
                // apply to the folder itself.
                security.AddAccessRule(new FileSystemAccessRule(
                    "IIS_IUSRS"
                    , FileSystemRights.Modify
                    , InheritanceFlags.ContainerInherit
                    , PropagationFlags.InheritOnly
                    , AccessControlType.Allow));
                dirInfo.SetAccessControl(security);
            }

            string dirPath = exportDir;

            // fullPath is the physical path the file is written to. filePath, handed back through
            // the ref parameter, is the site-relative path to it.
            string fullPath = dirPath + "\\" + fileName;

            filePath = "ExportFiles/" + fileName;

            ResetTableColName(table);

            ExcelHelper.GenerateExcel(table, fullPath);

            return true;
        }

        public List<PXDetailDTO> LoadDetails(string[] itemNos ,string branch_no)
        {
            // When branch_no is blank, prices from every branch are loaded, and the FirstOrDefault
            // below takes whichever row for an item comes first.
            IQueryable<t_pc_branch_price> query = Repository.t_pc_branch_price.Where(x => itemNos.Contains(x.item_no));

            if (!string.IsNullOrWhiteSpace(branch_no))
            {
                query = query.Where(c => c.branch_no.Trim() == branch_no.Trim());
            }

            List<t_pc_branch_price> branchPrices = query.ToList();

            List<t_bd_item_info> items = Repository.t_bd_item_info.Where(x => itemNos.Contains(x.item_no)).ToList();

            List<PXDetailDTO> details = new List<PXDetailDTO>();

            int rowIndex = 0;

            foreach (var itemNo in itemNos)
            {
                PXDetailDTO detail = new PXDetailDTO();

                t_pc_branch_price branchPrice = branchPrices.FirstOrDefault(x => x.item_no == itemNo);
                
                t_bd_item_info item = items.FirstOrDefault(x => x.item_no == itemNo);
                // Item numbers with no t_bd_item_info row are skipped without error. Because
                // rowIndex only counts kept items, row_id runs 1..n without gaps in input order;
                // for {"A","X","B"} with X unknown, A gets 1 and B gets 2.
                if (item != null)
                {
                    rowIndex++;

                    Mapper(item, detail);

                    if (branchPrice != null)
                    {
                        // The branch price is mapped after the item info, so it is written onto
                        // the detail last.
                        Mapper(branchPrice, detail);
                    }

                    // The prices loaded now are kept as the old values, so edited prices can be
                    // compared with them later.
                    detail.old_base_price = detail.base_price;
                    detail.old_price = detail.price;
                    detail.old_sale_price = detail.sale_price;
                    detail.old_sale_min_price = detail.sale_min_price;
                    detail.old_vip_price = detail.vip_price;
                    detail.old_scheme_price = detail.scheme_price;
                    detail.old_vip_price2 = detail.vip_price2;
                    detail.old_vip_price3 = detail.vip_price3;
                    detail.old_vip_price4 = detail.vip_price4;
                    detail.old_vip_price5 = detail.vip_price5;
                    detail.old_base_price1 = detail.base_price1;
                    detail.old_base_price2 = detail.base_price2;
                    detail.old_base_price3 = detail.base_price3;
                    detail.old_base_price4 = detail.base_price4;
                    detail.old_base_price5 = detail.base_price5;
                    detail.old_base_price6 = detail.base_price6;
                    detail.old_base_price7 = detail.base_price7;
                    detail.old_base_price8 = detail.base_price8;

                    detail.row_id = rowIndex;

                    details.Add(detail);
                }
            }

            return details;
        }

        public object LoadBranchByArea(string brancNo, bool IsAreaLogin, string branch_area, string areaNo, string currentBranchTradeType, string currentOperId)
        {
            // An empty prefix makes StartsWith match every branch class, so "ALL" means no area
            // limit unless this is an area login, which is held to its own area number.
            if (branch_area == "ALL")
            {
                branch_area = string.Empty;
                if (IsAreaLogin)
                {
                    branch_area = areaNo;
                }
            }

            string[] searchConditions = new string[] { "0", "2", "3", "8", "1" };

            IQueryable<t_bd_branch_info> query = Repository.t_bd_branch_info.Where(x => x.branch_clsno.StartsWith(branch_area) && searchConditions.Contains(x.trade_type));

            // These filters stack with AND. A branch other than "0000" that is not trade type "1"
            // sees only itself, while a trade type "1" branch sees itself and the branches whose
            // header it is.
            if (brancNo != "0000" && currentBranchTradeType != "1")
            {
                query = query.Where(t => t.branch_no == brancNo);
            }
            if (currentBranchTradeType == "1")//直营分部账号登录
            {
                query = query.Where(t => t.branch_header == brancNo || t.branch_no == brancNo);
            }

            // This filter is added on top of the earlier ones. For area logins and for "0000"
            // operators other than "1001", it keeps only branches headed by "0000" that are not
            // trade type "1".
            if (IsAreaLogin || (brancNo == "0000" && currentOperId != "1001"))//地区账号登录的  行政管理中心人员登录时
            {
                query = query.Where(t => t.branch_header == "0000" && t.trade_type != "1"); //全国
            }
           
            // The query runs on the database first; the text/value pairs are then built in memory.
            var result = query.ToList().Select(x => new
            {
                text = x.branch_name,
                value = x.branch_no
            });

            return result;
        }

        public string[] GetOperIdByArea(string area)
        {
            // Distinct removes repeated ids, so each operator id appears only once.
            return Repository.t_sys_operator.Where(x => x.area_no == area).Select(x => x.oper_id).Distinct().ToArray();
        }

        protected override List<Expression<Func<t_pc_price_flow_master, object>>> GetMasterUpdateProperties()
        {
            // Returns seven master properties for the base sheet service to update. Any master
            // column not in this list, such as sheet_no, is left out.
            List<Expression<Func<t_pc_price_flow_master, object>>> properties = new List<Expression<Func<t_pc_price_flow_master, object>>>();

            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.work_date);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.branch_list);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.price_list);

            return properties;
        }
    }
}
