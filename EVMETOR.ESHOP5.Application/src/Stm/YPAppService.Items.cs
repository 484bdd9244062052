using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点记录单的商品选择器(按类别、品牌、供应商)、商品转DTO、参考库存与价格
    /// </summary>
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        /// <summary>
        /// 商品集合转成盘点记录单的商品DTO
        /// </summary>
        protected List<YPItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.ToList().Select(Convert2ItemDTO).ToList();
        }

        /// <summary>
        /// 没有子码行时，只取款式本身
        /// </summary>
        protected virtual List<YPItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item)
        {
            return new List<YPItemDTO> { Convert2ItemDTO(item) };
        }

        /// <summary>
        /// “商品选择器”：按商品类别(前缀)查询，类别编号为参数 @id
        /// </summary>
        protected virtual string GetItemsByClsNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);
            return string.IsNullOrEmpty(id.Trim()) ? sql : sql + " and ii.item_clsno like @id + '%'";
        }

        /// <summary>
        /// “商品选择器”：按品牌查询(参数 brand_one_level_6bit 为 1 时精确匹配，否则前缀)，品牌编号为参数 @id
        /// </summary>
        protected virtual string GetItemsByBrandNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return sql;
            }
            return sql + ("1".Equals(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0")) ? " and ii.item_brand = @id" : " and ii.item_brand like @id + '%'");
        }

        /// <summary>
        /// “商品选择器”：按主供应商查询，供应商编号为参数 @id
        /// </summary>
        protected virtual string GetItemsBySupplyNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, string gridPattern = "Detail")
        {
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);
            return string.IsNullOrEmpty(id.Trim()) ? sql : sql + " and ii.main_supcust = @id";
        }

        /// <summary>
        /// 按编号(或子码)列表查询全部商品：列表以逗号连接后为参数 @items
        /// </summary>
        protected virtual string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId,
            string curBranchNo, List<string> lstItem, bool isItemBarcode = false, string gridPattern = "Standard")
        {
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern, true);
            if (lstItem.Count == 0)
            {
                return sql;
            }
            return sql + string.Format(" and charindex(',' + {0} + ',', ',' + @items + ',') > 0", isItemBarcode ? "[Extent23].[item_barcode]" : "ii.item_no");
        }

        /// <summary>
        /// 扫描录入时，库存取子码库存
        /// </summary>
        public void SetBarcodeStockQty(List<YPItemDTO> itemList, string stockNo, string gridPattern)
        {
            if (!string.IsNullOrWhiteSpace(gridPattern) && gridPattern.Trim().ToLower() == GridPattern.Scan.ToString().ToLower())
            {
                itemList.ForEach(p => p.stock_qty = p.bstock_qty ?? 0);
            }
        }

        /// <summary>
        /// 商品在店仓的参考价格与库存
        /// </summary>
        protected ReferenceInfoDTO GetItemStockPrice(string itemNo, string branchNo)
        {
            return new POItemService().GetItemStockPrice(itemNo, branchNo);
        }

        /// <summary>
        /// 商品的参考价格，库存取该子码在店仓的库存
        /// </summary>
        protected ReferenceInfoDTO GetItemBatchStockPrice(string itemNo, string itemBarcode, string branchNo)
        {
            ReferenceInfoDTO dto = GetItemStockPrice(itemNo, branchNo);
            dto.stock_qty = Repository.t_im_barcode_stock.Where(b => b.branch_no == branchNo && b.item_no == itemNo && b.item_barcode == itemBarcode)
                .Sum(b => b.stock_qty) ?? 0;
            return dto;
        }
    }
}
