/*
 * Checks a stock sheet against the sheet named in its voucher_no, and resolves a scanned barcode
 * into a detail line for the sheet being edited. ContrastSheet runs one SQL batch that builds
 * temporary tables for the item set, both sheets' detail rows and the display places, then returns
 * one row per item, barcode and place with both summed quantities. It succeeds only when every
 * pair of quantities matches. GetScanDetail finds the item behind a barcode, narrows the candidate
 * rows with query parameters and filters, and fills a CHDetailDTO from the first chosen row.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService : BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Returns true only when every item matches, otherwise false with err set. A null or empty
        /// sheet_no is thrown to the caller because the check sits outside the try block.
        /// </summary>
        public bool ContrastSheet(string sheet_no, ref string err)
        {
            if (String.IsNullOrEmpty(sheet_no))
                throw new ArgumentNullException("sheetNo");
            try
            {
                List<SqlParameter> paralist = new List<SqlParameter>();
                paralist.Add(new SqlParameter("@sheet_no", sheet_no));
                List<CHContrastDetailDTO> contrastList = new List<CHContrastDetailDTO>();
                // #item joins the items of the sheet and of its voucher sheet, each tagged with
                // the sheet's own branch; the union removes duplicates. #mt_do holds the voucher
                // sheet's details and #mt_ch this sheet's. orgi_qty and real_qty are those sums
                // with a missing side turned into 0. For example, 5 on the voucher and nothing
                // here gives 5 and 0 and qty_err = 1.
                string cmdText = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item 
from 
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode 
	from t_im_sheet_master as mt_do  
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union 
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode 
	from t_im_sheet_master as mt_ch 
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no 
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_do 
from t_im_sheet_master as mt_do  
inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch 
		from t_im_sheet_master as mt_ch  
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock 
from t_im_stock_target as a 
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1') 
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name 
	from #item as item 
	left join (select item_no,item_barcode,sum(real_qty) as real_qty,max(produce_date) as produce_date,max(valid_date) as valid_date from #mt_do group by item_no,item_barcode) as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode 
	left join (select item_no,item_barcode,sum(real_qty) as real_qty from #mt_ch group by item_no,item_barcode) as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode 
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no 
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no 
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name 
from base;     
                        ";
                // Read-uncommitted lets the comparison read rows that other transactions have not
                // yet committed.
                using (var dbContextTransaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        // SqlQuery is deferred, so the batch runs at ToList. That call must stay
                        // inside the using block for the query to run under this transaction.
                        DbRawSqlQuery<CHContrastDetailDTO> query = Repository.Database.SqlQuery<CHContrastDetailDTO>(cmdText, paralist.ToArray());
                        contrastList = query.ToList();
                        dbContextTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        dbContextTransaction.Rollback();
                        throw ex;
                    }
                }
                // A row fails when the quantities differ or when exactly one of them is null. For
                // example, 5 against 5 passes, and 5 against 3 makes the method return false.
                return contrastList != null ? contrastList.Where(a => a.orgi_qty != a.real_qty || (a.orgi_qty == null ^ a.real_qty == null)).Count() == 0 : false;
            }
            catch (OptimisticConcurrencyException)
            {
                // A concurrency conflict returns a fixed message. Any other error passes its own
                // message through err.
                err = "此单据已被其它用户修改，请重新打开！";
                return false;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns 1 and a filled detailDTO on success. It returns 0 with msg set, or with msg left
        /// to ValidateItems, when a step rejects the scan.
        /// </summary>
        public override int GetScanDetail(string stockNo, string itemBarcode, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out CHDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;

            // The barcode must map to a non-empty item_no; everything below keys on that item.
            t_bd_item_barcode itemBarcodeInfo = Repository.t_bd_item_barcode.FirstOrDefault(t => t.item_barcode == itemBarcode);
            if (itemBarcodeInfo == null || string.IsNullOrEmpty(itemBarcodeInfo.item_no))
            {
                msg = string.Format("扫描的子码【{0}】不存在！", itemBarcode);
                return 0;
            }
            string itemNo = itemBarcodeInfo.item_no;
            // The list named sheetNos holds the item number, and both query builders receive it as
            // their list argument.
            List<string> sheetNos = new List<string> { itemNo };
            // A missing key gives an empty string, which turns off that option.
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "");
            IQueryable<InnerItemInfo> q;
            if (string.IsNullOrEmpty(requirePlace))
                q = GetInQueryableItems(stockNo, curOperId, sheetNos);
            else
                q = GetInQueryableItemsWithPlaces(stockNo, curOperId, sheetNos);
            // Each returned expression is added with Where, so the filters combine as AND
            // conditions on the same query.
            List<Expression<Func<InnerItemInfo, bool>>> exprList = CreateScanWhereExpr(dicQueryParams);
            if (exprList != null && exprList.Count > 0)
            {
                foreach (var expr in exprList)
                    q = q.Where(expr);
            }
            // The barcode filter is added last, and the query only reaches the database at ToList.
            q = q.Where(t => t.item_barcode == itemBarcode);
            List<InnerItemInfo> infoList = q.ToList();
            // The type check runs whenever at least one row is left. Rows with a null item_no_type
            // always pass, and a non-numeric filterItemNoType makes Convert.ToInt32 throw.
            if (infoList.Count() > 0 && !string.IsNullOrEmpty(filterItemNoType))
            {
                infoList = infoList.Where(a => a.item_no_type == null || Convert.ToInt32(a.item_no_type) != Convert.ToInt32(filterItemNoType)).ToList();
                if (infoList.Count == 0)
                {
                    string filterItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + filterItemNoTypeDesc + "】,不允许" + filterItemNoTypeDesc + "发生业务！";
                    return 0;
                }
            }
            List<InnerItemInfo> selectedInfoList = null;
            // A result of 0 stops the scan. On success, selectedInfoList holds the rows used
            // below.
            if (ValidateItems(infoList, itemNo, out selectedInfoList, ref msg) == 0)
            {
                return 0;
            }
            // A null here means no usable row for the item, which leads to the "not found" message
            // further down.
            DistinctInnerItemInfo detailInfo = GetFirstItem(itemNo, selectedInfoList);
            if (detailInfo != null)
            {
                CompletePriceInfo(detailInfo, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(detailInfo);
                if (!string.IsNullOrEmpty(discount))
                    detailInfo.num1 = Convert.ToDecimal(discount);
                detailDTO = Convert2TDetailDTO(detailInfo, itemBarcode);
                // The scanned count is put on the DTO before RefreshScanDetailDTO receives it.
                detailDTO.real_qty = count;
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemBarcode + "】不存在！";
            }
            return 0;
        }
    }
}
