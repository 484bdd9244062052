/*
 * Builds the paged list of items that can be picked by category, brand or supplier. The method
 * picks a SQL builder by type and runs the query with stock branch, item-number and operator
 * parameters. It then filters rows on branch_price according to the login branch and area, keeps
 * one row per item number, pages the rows and maps them to PXItemDTO. Every step after the query
 * runs in memory on the loaded rows.
 */
using Newtonsoft.Json;
using Evmetor.Payments;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Common.Attributes;
using System.Web;
using System.Web.Hosting;
using System.Net.Mail;
using System.Transactions;
using System.ServiceProcess;
using System.Net.Http;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        public List<PXItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, dynamic> dicQueryParams, string currentOperId, bool isAreaLogin, string areaNo, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<PXItemDTO> dgvList = new List<PXItemDTO>();
            total = 0;
            IQueryable<InnerItemInfo> qItems = null;
            string strsql = string.Empty;
            switch (type)
            {
                case "cls":
                    strsql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, "Standard");
                    break;
                case "brand":
                    strsql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, "Standard");
                    break;
                case "supply"://按供应商查询
                    strsql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo, "Standard");
                    break;
                default:
                    break;
            }

            string strItemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            // Without exact matching the number is wrapped in % wildcards, so "123" becomes
            // "%123%" and an absent itemNo becomes "%%".
            if (!isItemExactMatch)
            {
                strItemNo = "%" + strItemNo + "%";
            }
            List<SqlParameter> paramList = new List<SqlParameter>(){
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno", strItemNo),
                new SqlParameter("@curOperId", currentOperId)
            };
            List<InnerItemInfo> result = Repository.QueryReadUncommitted<InnerItemInfo>(strsql, paramList.ToArray());
            // The rows are already loaded, so the filters, grouping and paging below run as LINQ
            // to Objects.
            qItems = result.AsQueryable<InnerItemInfo>();

            // A branch other than "0000" keeps only rows whose branch_price is "1". Branch "0000"
            // gets the same filter only on an area login whose areaNo differs from the area of
            // branch "0000". Otherwise it keeps all rows.
            if (currentBranchNo != "0000")   //非总部门店条件判断
            {
                qItems = qItems.Where(e => e.branch_price == "1");
            }
            else if (isAreaLogin)
            {
                var centerDepAreaNo = new CommonAppService().QueryBranchAreasByBranchId("0000").id;
                if (areaNo != centerDepAreaNo) //总部的仓库合并按原来方式过滤
                {
                    qItems = qItems.Where(e => e.branch_price == "1");
                }
            }

            //过滤重复
            var qItems2 = DistinctQueryableItemsPX(qItems);
            // The total is taken after duplicates are removed and before paging, so it counts
            // every matching item rather than one page.
            total = qItems2.Count() ;

            //输出查询结果
            var dgvList2 = qItems2;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // The page index is 1-based: page 3 with size 20 skips 40 rows and takes 20. If
                // either value is null, all rows are returned.
                dgvList2 = qItems2.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }

            var list = Convert2ItemDTO(dgvList2).ToList();
            if (list != null && list.Count() > 0)
            {
                dgvList.AddRange(list);
            }

            return dgvList;
        }

        /// <summary>
        /// 按商品编号去重，每个编号留第一条
        /// </summary>
        private IQueryable<DistinctInnerItemInfo> DistinctQueryableItemsPX(IQueryable<InnerItemInfo> items)
        {
            // Rows are grouped by item_no in load order, so the first row loaded for each number
            // wins. The cast throws if a row cannot be converted to DistinctInnerItemInfo.
            return items.ToList().GroupBy(i => i.item_no).Select(g => (DistinctInnerItemInfo)g.First()).AsQueryable();
        }

        /// <summary>
        /// 选择的商品转为调价选择商品 DTO(按同名属性)
        /// </summary>
        private List<PXItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Each row is mapped separately through MapTo into a new PXItemDTO.
            return items.ToList().Select(i => MapTo<PXItemDTO>(i)).ToList();
        }
    }
}
