/*
 * Adds purchase-order reference lookups and export and footer shaping to the purchase business
 * service. The uncollected lookup sums open quantities from approved, unexpired PO sheets for one
 * branch and item. The history-price lookup reads item, branch and supplier from queryParams and
 * lists approved PI sheet prices, newest first. RebuildTable changes the passed DataTable in
 * place. GetFooterDTO turns the detail rows into a single totals row labelled 合计.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using Evmetor.Payments;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 更新订货未交信息
        /// </summary>
        public override void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            // Only the date part is kept, so a sheet whose valid_date is today still passes the
            // `>=` test below.
            DateTime date = DateTime.Now.Date;
            // Each matching detail row gives real_qty minus order_qty; e.g. real_qty 10 and
            // order_qty 4 adds 6. Sheets with order_status "3" are left out, and only approve_flag
            // "1" counts.
            var uncollecteds = (from a in Repository.t_pm_sheet_detail
                                join b in Repository.t_pm_sheet_master on a.sheet_no equals b.sheet_no
                                where b.branch_no == BranchNo
                                && a.item_no == itemNo
                                && b.approve_flag == "1"
                                && b.trans_no == "PO"
                                && b.order_status != "3"
                                && b.valid_date >= date//期限小于当天时日期视为已过期
                                select new { uncollected = a.real_qty - (a.order_qty) }).ToList();
            // With no matching rows the sum is 0. A row where order_qty exceeds real_qty adds a
            // negative amount and lowers the total.
            obj.uncollected = uncollecteds.Sum(p => p.uncollected);
        }

        /// <summary>
        /// 更新历史调价信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="queryParams"></param>
        public override void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key makes the dictionary indexer throw KeyNotFoundException. Each value is
            // converted with ToObject<string> through dynamic dispatch. The supplier is read from
            // the key "SupcustNo".
            string itemNo = ((dynamic)queryParams["itemNo"]).ToObject<string>();
            string branchNo = ((dynamic)queryParams["branchNo"]).ToObject<string>();
            string customerNo = ((dynamic)queryParams["SupcustNo"]).ToObject<string>();
            // The history comes from PI sheets, not PO, and filters on the branch given in
            // queryParams.
            obj.HistoryPrice = GetHistoryPrice(itemNo, "PI", customerNo, branchNo);
        }

        /// <summary>
        /// 重新构建导出数据：第二列加上品名，数量取整，单价保留两位小数
        /// </summary>
        public DataTable RebuildTable(DataTable table)
        {
            // The name column is added only when item_no exists and item_name does not, so a
            // second call adds no duplicate column.
            if (!table.Columns.Contains("item_name") && table.Columns.Contains("item_no"))
            {
                table.Columns.Add(new DataColumn { Caption = "品名", ColumnName = "item_name", DefaultValue = "" });
                // Ordinal 1 places the new column second, right after whatever column is first.
                table.Columns["item_name"].SetOrdinal(1);
                // Trimmed, distinct item numbers let one query fetch all names instead of one
                // query per row.
                List<string> itemNos = table.Rows.Cast<DataRow>().Select(r => r["item_no"].ToString().Trim()).Distinct().ToList();
                // Grouping by the trimmed key and taking the first entry keeps ToDictionary from
                // throwing when codes repeat after trimming. A null name is stored as "".
                Dictionary<string, string> names = Repository.t_bd_item_info.Where(m => itemNos.Contains(m.item_no))
                    .Select(m => new { m.item_no, m.item_name }).ToList()
                    .GroupBy(m => m.item_no.Trim()).ToDictionary(g => g.Key, g => (g.First().item_name ?? "").Trim());
                foreach (DataRow row in table.Rows)
                {
                    string name;
                    // A row whose item number has no match keeps the column default "".
                    if (names.TryGetValue(row["item_no"].ToString().Trim(), out name))
                    {
                        row["item_name"] = name;
                    }
                }
            }
            foreach (DataRow row in table.Rows)
            {
                // decimal.Parse throws on an empty or non-numeric cell. Math.Round uses banker's
                // rounding by default: 2.5 becomes 2 and 3.5 becomes 4; for price, 1.005 gives
                // 1.00.
                if (table.Columns.Contains("real_qty")) row["real_qty"] = Math.Round(decimal.Parse(row["real_qty"].ToString()), 0);
                if (table.Columns.Contains("price")) row["price"] = Math.Round(decimal.Parse(row["price"].ToString()), 2);
            }
            return table;
        }

        /// <summary>
        /// 历史进价：该供应商在此机构已审核的 transNo 单据里此商品的单价，按制单日期从近到远
        /// </summary>
        private object GetHistoryPrice(string itemNo, string transNo, string supcustNo, string branchNo)
        {
            // Returns a materialised list of anonymous objects with sheet_no, oper_date and price,
            // typed as object. It is empty when nothing matches.
            return (from d in Repository.t_pm_sheet_detail
                    join m in Repository.t_pm_sheet_master on d.sheet_no equals m.sheet_no
                    where d.item_no == itemNo && m.trans_no == transNo && m.supcust_no == supcustNo
                        && m.branch_no == branchNo && m.approve_flag == "1"
                    orderby m.oper_date descending
                    select new { m.sheet_no, m.oper_date, price = d.valid_price }).ToList();
        }
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // Only the "采购订单" prefix is added in front of whatever the base name is.
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "采购订单" + fileName;
            return fileName;
        }
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Same prefixing as the item-details export name.
            string fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "采购订单" + fileName;
            return fileName;
        }

        /// <summary>
        /// 获取表尾的Dto对象数据
        /// </summary>
        /// <param name="details">明细</param>
        /// <returns></returns>
        public override List<PODetailDTO> GetFooterDTO(List<PODetailDTO> details)
        {
            List<PODetailDTO> footer = new List<PODetailDTO>();

            // Null or empty details skip the summing and fall through to the blank footer below.
            if (details != null && details.Count > 0)
            {
                decimal large_qty_total_sum = 0;
                decimal real_qty_total_sum = 0;
                decimal send_qty_total_sum = 0;
                decimal detail_column8_total_sum = 0;
                decimal detail_column9_total_sum = 0;
                decimal tax_amt_total_sum = 0;
                decimal stock_qty_total_sum = 0;
                foreach (var item in details)
                {
                    large_qty_total_sum += item.large_qty.GetValueOrDefault();
                    real_qty_total_sum += item.real_qty.GetValueOrDefault();
                    send_qty_total_sum += item.send_qty.GetValueOrDefault();
                    // sub_amt is summed into detail_column8_total_sum, and sale_total into
                    // detail_column9_total_sum. A null value counts as 0.
                    detail_column8_total_sum += item.sub_amt.GetValueOrDefault();
                    detail_column9_total_sum += item.sale_total.GetValueOrDefault();
                    tax_amt_total_sum += item.tax_amt.GetValueOrDefault();
                    stock_qty_total_sum += item.stock_qty.GetValueOrDefault();
                }
                PODetailDTO newItem = new PODetailDTO()
                {
                    item_no = "合计",
                    large_qty = large_qty_total_sum,
                    real_qty = real_qty_total_sum,
                    send_qty = send_qty_total_sum,
                    sub_amt = detail_column8_total_sum,
                    sale_total = detail_column9_total_sum,
                    tax_amt = tax_amt_total_sum,
                    stock_qty = stock_qty_total_sum,
                };
                footer.Add(newItem);
            }

            // The result always holds exactly one row. With no details, that row carries only the
            // 合计 label and leaves every total at its default.
            if (footer.Count == 0)
            {
                PODetailDTO item = new PODetailDTO();
                item.item_no = "合计";
                footer.Add(item);
            }
            return footer;
        }

    }
}
