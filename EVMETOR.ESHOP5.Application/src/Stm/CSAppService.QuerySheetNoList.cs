/*
 * Looks up goods for a combine or split sheet as one page of detail rows. It filters item info by
 * keyword and combine status, pages the result, and left-joins branch stock. When price data
 * authorization is on, it narrows rows by the operator's brand and class rights. It then fills
 * each row's supplier price from the base price service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>

    {
        #region 组合单

        #region 根据逻辑分类查询商品

        /// <summary>
        /// 根据逻辑分类查询商品
        /// </summary>
        /// <param name="type">+：组合 -：拆分</param>
        /// <param name="tradeType">交易类别</param>
        /// <returns></returns>
        public List<CSDetailDTO> QuerySheetNoList(string type, string tradeType, string branchNo, string query,string operId, 
            int? pageIndex, int? pageSize,out int total)
        {
            var result = new List<CSDetailDTO>();
            var lstExpr = new List<Expression<Func<t_bd_item_info, bool>>>();
            // An empty or whitespace keyword adds no filter, so every item of the chosen combine
            // status is matched.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                lstExpr.Add(m => m.item_no.Contains(query.Trim())
                                 || m.item_subno.Contains(query.Trim())
                                 || m.item_name.Contains(query.Trim()));
            }
            // Any type other than "+" or "-" adds no status filter.
            if ("+".Equals(type))
            {
                lstExpr.Add(m => m.combine_sta == "3");
            }
            else if ("-".Equals(type))
            {
                lstExpr.Add(m => m.combine_sta == "2");
            }

            // Paging and the total count are taken here, before the data-right filters below are
            // applied.
            var queryArticles = Repository.Query(lstExpr, m => m.item_no, false, pageIndex, pageSize, out total);

            // The left join keeps items that have no stock row in the given branch.
            var q = queryArticles
                .GroupJoin(Repository.t_im_branch_stock, i => new { i.item_no, branch_no = branchNo }, bs => new { bs.item_no, bs.branch_no }, (i, leftB) => new { i, leftB })
                .SelectMany(r => r.leftB.DefaultIfEmpty(), (r, c) => new CSDetailDTO()
                {
                    item_no = r.i.item_no,
                    item_name = r.i.item_name,
                    item_subno = r.i.item_subno,
                    item_size = r.i.item_size,
                    stock_type = r.i.stock_type,
                    item_brand = r.i.item_brand,
                    item_clsno = r.i.item_clsno,
                });

            if (sysSetSrv.UsePriceDataAuthorization())
            {
                List<DataRight> rights = _grantSrv.GetDataRights(operId);
                // An operator with no rights at all gets an empty list.
                if (rights.Count > 0)
                {
                    // A right of type N switches off all filtering. Otherwise each right adds its
                    // own Where, so rights combine as AND.
                    if (!rights.Any(e => e.dataRightType == DataRightType.N))
                    {
                        foreach (var r in rights)
                        {
                            if (r.dataRightType == DataRightType.B && r.typeList.Count > 0)
                            {
                                // A setting value of "1" means brands must match a right exactly;
                                // otherwise a brand passes on its first one or two characters.
                                var brand6 = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                if (brand6 == "1")
                                    q = q.Where(i => r.typeList.Contains(i.item_brand));
                                else
                                    q = q.Where(i => r.typeList.Contains(i.item_brand.Substring(0, 1)) || r.typeList.Contains(i.item_brand.Substring(0, 2)));
                            }
                            // For example, class "0203" passes if the list holds "0" or "02".
                            if (r.dataRightType == DataRightType.Class && r.typeList.Count > 0)
                                q = q.Where(i => r.typeList.Contains(i.item_clsno.Substring(0, 1)) || r.typeList.Contains(i.item_clsno.Substring(0, 2)));
                        }
                    }
                }
                else
                {
                    q = q.Where(i => false);
                }
            }
            // Prices are fetched for all items on the page, including ones the rights filters
            // drop.
            var priceLst = _priceSrv.GetItemPriceBase(queryArticles.Select(p => p.item_no).ToList(), branchNo, "0");
            var list = q.ToList();
            // Items with no price row get a supplier price of 0.
            list.ForEach(e => e.supplier_price = priceLst.FirstOrDefault(p => p.item_no == e.item_no)?.price ?? 0);
            result.AddRange(list);
            return result;
        }

        #endregion
        #endregion
    }
}
