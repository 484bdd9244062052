using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        public List<BranchDTO> QueryBranches(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var expList = this.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string paramType = queryParams.ContainsKey("paramType") ? ((dynamic)queryParams["paramType"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(paramType))
            {
                // This is a substring test on paramType, so paramType "12" matches trade_type "1",
                // "2" and "12".
                expList.Add(e => paramType.Contains(e.trade_type));
                var useBranchHierarchy = _sysSetSrv.GetSystemValByVarId("hbranch_for_goods", "0") == "1";
                if (!isArea && !useBranchHierarchy)
                {
                    // The logged-in branch is dropped only for a non-area query with
                    // hbranch_for_goods off.
                    expList.Add(e => e.branch_no != loginBranchNo);
                }
            }
            var dataSource0 = this.Repository.Query<t_bd_branch_info, string>(expList, e => e.branch_clsno, true);
            var dataSource = this.Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null);
            // This is a left join, so branches without a matching supplying branch are still
            // listed, with null apply_branch_no and apply_branch_name.
            var queryResult = from t in dataSource0
                              join l1 in dataSource on t.apply_branch_no equals l1.branch_no into left1 
                              from l1 in left1.DefaultIfEmpty()
                              select new BranchDTO
                              {
                                  id = t.branch_no,
                                  name = t.branch_name,
                                  man = t.branch_man,
                                  tel = t.branch_tel,
                                  apply_branch_no = l1.branch_no,
                                  apply_branch_name = l1.branch_name
                              };
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Pages are 1-based, and LINQ to Entities needs OrderBy before Skip. For example,
                // pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                queryResult = queryResult.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return queryResult.ToList();
        }


        /// <summary>
        /// 拼接查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            string extraWhereSQL = "";

            // When this is "1", only items with item_stock '1' qualify. Otherwise combined items
            // also qualify.
            if(sysSetSrv.GetSystemValByVarId("dy_bundle_noinclu", "0") == "1")
            {
                extraWhereSQL = " and ii.status != '0' and ii.sale_flag != '2' and ii.item_stock = '1' ";
            }
            else
            {
                extraWhereSQL = " and ii.status != '0' and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1') ";
            }
            // The filterItemNoType entry must be present and non-null, because Trim is called on
            // it.
            string filterItemNoType = (dynamic)dicQueryParams.ToList().Find(u => u.Key == "filterItemNoType").Value;

            if (!string.IsNullOrEmpty(filterItemNoType.Trim()))
            {
                // CHARINDEX <= 0 keeps items whose combine_sta does not occur in filterItemNoType.
                // For example, "12" drops '1' and '2'. Quotes are doubled because the value is
                // concatenated into SQL.
                extraWhereSQL += " and CHARINDEX(ii.combine_sta,'" + filterItemNoType.Replace("'", "''") + "')<=0 ";
            }

            string branchNo = (dynamic)dicQueryParams.ToList().Find(u => u.Key == "dBranchNo").Value;
            var safeBranchNo = (branchNo ?? "").Replace("'", "''");
            // The fragment starts with "and" and no leading space, so it relies on the text before
            // it ending in a space.
            var orSql = "and ii.item_no not in (select item_no from t_pc_branch_price where sale_flag = '2' and branch_no = '" + safeBranchNo + "')";

            var allowDHQSBuying = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
            if(!allowDHQSBuying)
            {
                // This replaces the base exclusion rather than appending, so sale_flag '3' is
                // excluded too.
                orSql = "and ii.item_no not in (select item_no from t_pc_branch_price where (sale_flag = '2' or sale_flag = '3') and branch_no = '" + safeBranchNo + "')";

            }
            var allowHQSBuying = _dySetSrv.AllowBranchHeaderSBuying();
            if (!allowHQSBuying)
            {
                // This is appended to orSql and uses the @branchno parameter, which the caller
                // must bind.
                orSql += " and ii.item_no not in (select item_no from t_pc_branch_price where (sale_flag = '2' or sale_flag = '3') and branch_no = @branchno)";
            }
            extraWhereSQL += orSql;

            return extraWhereSQL;
        }

        /// <summary>
        /// spec comes from purchase_spec. Null pro_code7–9 become "", and a missing sup_name falls
        /// back to the supplier code.
        /// </summary>
        private List<DYItemDTO> Convert2ItemDTO_New(List<DYItemDTO> items)
        {
            var result = from b in items select new DYItemDTO
            {
                item_no = b.item_no,
                item_name = b.item_name,
                item_rem = b.item_rem,
                item_supcust = b.item_supcust,
                item_subno = b.item_subno,
                item_size = b.item_size,
                spec = b.purchase_spec,
                tax = b.tax,
                unit_no = b.unit_no,
                pro_code1 = b.pro_code1,
                pro_code2 = b.pro_code2,
                pro_code3 = b.pro_code3,
                pro_code4 = b.pro_code4,
                pro_code5 = b.pro_code5,
                pro_code6 = b.pro_code6,
                pro_code7 = b.pro_code7 ?? "",
                pro_code8 = b.pro_code8 ?? "",
                pro_code9 = b.pro_code9 ?? "",
                stock_type = b.stock_type,
                product_area = b.product_area,
                price = b.price,
                sale_price = b.sale_price,
                package_ratio = b.package_ratio,
                item_price = b.item_price,
                cost_price = b.cost_price,
                stock_qty = b.stock_qty,
                item_clsno = b.item_clsno,
                item_clsname = b.item_clsname,
                main_supcust = b.main_supcust,
                main_supcustname = b.sup_name ?? b.main_supcust,
                item_barcode = b.item_barcode,
                color_id = b.color_id,
                color_name = b.color_name,
                size_id = b.size_id,
                size_name = b.size_name,
                item_picture = b.item_picture,
                fabric_no = b.fabric_no,
                lining_no = b.lining_no,
                combine_sta = b.combine_sta,
                fabric_name = b.fabric_name,
                lining_name = b.lining_name,
            };
            return result.ToList();
        }

        /// <summary>
        /// 验证门店是否停售该商品
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public bool IsOutOfGoods(string itemNo, string branchNo)
        {
            var branchPrice = this.Repository.t_pc_branch_price.FirstOrDefault(u => u.branch_no == branchNo && u.item_no == itemNo);
            // A missing price row, or any flag other than "2", counts as still on sale.
            if (branchPrice != null && branchPrice.sale_flag == "2")
                return true;
            return false;
        }
    }
}
