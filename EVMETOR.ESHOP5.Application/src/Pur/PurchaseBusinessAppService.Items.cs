using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单据录入商品的查询 SQL（按编号、类别、品牌、供应商）与导入行
    /// </summary>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
    {
        /// <summary>当前查询商品的操作员与机构（GetExtraWhereSQL 按其判断加盟采购）</summary>
        protected string _curOperId;
        protected string _curBranchNo;

        /// <summary>
        /// 录入商品的查询 SQL：商品档案 ii、门店价格 bp、仓库库存 bs，每个条码一行；
        /// 参数 @branchno（仓库，前 4 位为门店）、@itemno（非精确匹配时调用方已加 %）
        /// </summary>
        protected virtual string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            _curOperId = curOperId;
            _curBranchNo = curBranchNo;
            bool exact = dicQueryParams.ContainsKey("isItemExactMatch") && SIConverter.TryBool(dicQueryParams["isItemExactMatch"]);
            int top = dicQueryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(dicQueryParams["popPageSizeSet"], 200) : _sysSrv.PopPageSizeSet();
            bool place = dicQueryParams.ContainsKey("requirePlace") && !string.IsNullOrEmpty(Convert.ToString(dicQueryParams["requirePlace"]));
            bool scan = gridPattern == GridPattern.Scan.ToString();

            StringBuilder sql = new StringBuilder("select top(" + top + ") isnull(ic.item_clsname,'') as item_clsname,isnull(ibr.item_brandname,'') as item_brandname,");
            sql.Append(" ii.item_no,ii.item_name,ii.item_subno,ii.item_size,ii.item_rem,ii.item_supcust,ii.main_supcust,ii.item_clsno,ii.item_brand,ii.unit_no,ii.package_ratio,");
            sql.Append(" ii.purchase_spec,ii.combine_sta,ii.item_stock,ii.status,ii.try_flag,ii.product_area,ii.stock_type,ii.item_picture,ii.valid_days,ii.purchase_tax,tax=ii.purchase_tax,ii.sale_tax,");
            sql.Append(" ii.pro_code1,ii.pro_code2,ii.pro_code3,ii.pro_code4,ii.pro_code5,ii.pro_code6,ii.fabric_no,ii.lining_no,fc.fabric_name,lc.lining_name,");
            sql.Append(" ii.price as item_price,isnull(bp.price,ii.price) as price,isnull(bp.sale_price,ii.sale_price) as sale_price,isnull(bp.base_price,ii.base_price) as base_price,");
            sql.Append(" isnull(bp.sale_flag,ii.sale_flag) as sale_flag,isnull(bp.branch_no,'') as branch_no,");
            sql.Append(" b.item_barcode,b.color_id,b.size_id,isnull(cc.color_name,b.color_id) as color_name,isnull(sc.size_name,b.size_id) as size_name,isnull(sc.sort_no,0) as sort_no,");
            sql.Append(" isnull(bs.stock_qty,0) as stock_qty,isnull(bs.avg_cost,0) as avg_cost,cost_price=isnull(bs.avg_cost,0),");
            sql.Append(scan ? " isnull(bis.stock_qty,0) as bstock_qty," : " 0.0 as bstock_qty,");
            sql.Append(place ? " st.place_no,st.place_name" : " '' as place_no,'' as place_name");
            sql.Append(" from t_bd_item_info ii inner join t_bd_item_barcode b on b.item_no = ii.item_no");
            sql.Append(" left join t_bd_color_code cc on cc.color_id = b.color_id left join t_bd_size_code sc on sc.size_id = b.size_id");
            sql.Append(" left join t_bd_fabric_code fc on fc.fabric_id = ii.fabric_no left join t_bd_lining_code lc on lc.lining_id = ii.lining_no");
            sql.Append(" left join t_bd_item_cls ic on ic.item_clsno = ii.item_clsno left join t_bd_item_brand ibr on ibr.item_brand = ii.item_brand");
            sql.Append(" left join t_pc_branch_price bp on bp.item_no = ii.item_no and bp.branch_no = left(@branchno,4)");
            // 6 位仓库取本仓库存，4 位门店取其下各仓合计
            sql.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock where branch_no like @branchno + '%' group by item_no) bs on bs.item_no = ii.item_no");
            if (scan)
            {
                sql.Append(" left join (select item_barcode,sum(stock_qty) as stock_qty from t_im_barcode_stock where branch_no like @branchno + '%' group by item_barcode) bis on bis.item_barcode = b.item_barcode");
            }
            if (place)
            {
                // 每个商品只取状态最小的一个库位
                sql.Append(" outer apply (select top(1) p.place_no,p.place_name from t_im_stock_target t inner join t_bd_item_place p on p.place_no = t.place_no where t.branch_no = @branchno and t.item_no = ii.item_no order by p.status) st");
            }
            sql.Append(" where 1 = 1");
            if (dicQueryParams.ContainsKey("filterNonStock") && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
            {
                sql.Append(" and bs.stock_qty <> 0");
            }
            sql.Append(GetExtraWhereSQL(dicQueryParams));
            string op = exact ? "=" : "like";
            sql.AppendFormat(" and (ii.item_no {0} @itemno or ii.item_subno {0} @itemno or ii.item_supcust {0} @itemno or ii.item_rem {0} @itemno or ii.item_name {0} @itemno or b.item_barcode {0} @itemno)", op);
            return sql.ToString();
        }

        /// <summary>“商品选择器”：按类别（前缀）查询，类别编号为参数 @id</summary>
        protected virtual string GetItemsByClsNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);
            return string.IsNullOrEmpty(id.Trim()) ? sql : sql + " and ii.item_clsno like @id + '%'";
        }

        /// <summary>“商品选择器”：按品牌查询（参数 brand_one_level_6bit 为 1 时精确，否则前缀），品牌编号为参数 @id</summary>
        protected virtual string GetItemsByBrandNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return sql;
            }
            return sql + ("1".Equals(_sysSrv.GetSystemValByVarId("brand_one_level_6bit", "0")) ? " and ii.item_brand = @id" : " and ii.item_brand like @id + '%'");
        }

        /// <summary>“商品选择器”：按主供应商查询，供应商编号为参数 @id</summary>
        protected virtual string GetItemsBySupplyNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            string sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);
            return string.IsNullOrEmpty(id.Trim()) ? sql : sql + " and ii.main_supcust = @id";
        }

        /// <summary>扫描录入时，库存取条码库存</summary>
        protected void SetBarcodeStockQty(List<TItemDTO> itemList, string gridPattern)
        {
            if (!string.IsNullOrWhiteSpace(gridPattern) && gridPattern.Trim().ToLower() == GridPattern.Scan.ToString().ToLower())
            {
                itemList.ForEach(p => p.stock_qty = p.bstock_qty ?? 0);
            }
        }

        /// <summary>导入的一行：商品转为明细，再取文件中映射的列</summary>
        protected virtual void InsertData(InnerItemInfo item, List<ImportColumnMap> columnMaps, DataRow row, List<TDetailDTO> ret)
        {
            TDetailDTO detail = Convert2TDetailDTO(item);
            RefreshImportDetailDTO(detail, columnMaps, row);
            ret.Add(detail);
        }
    }
}
