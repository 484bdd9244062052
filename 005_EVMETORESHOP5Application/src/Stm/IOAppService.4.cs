using Microsoft.CSharp;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            var pid = Convert.ToString(queryParams.ContainsKey("pid") ? Convert.ToString(queryParams["pid"]) : "");
            // With no "pid", areas under every parent are listed.
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }

            // Distinct runs on the rows before trimming; the display name has the form "[no]name".
            var result = query.Distinct().Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            });
            return result.ToList();
        }

        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = new List<Expression<Func<t_bd_branch_area, bool>>>();

            var type = Convert.ToString(queryParams.ContainsKey("type") ? Convert.ToString(queryParams["type"]) : "");
            // The base area conditions apply only when type is "0"; for any other or missing type
            // the list stays empty.
            if ("0".Equals(type))
            {
                result.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }

            return result;
        }

        /// <summary>
        /// 获取调拨方案价格
        /// </summary>
        /// <param name="toBranchNo">目标门店号</param>
        /// <param name="fromBranchNo">当前门店号/配送中心号</param>
        /// <param name="queryParams">调用端附加的调拨方案查询参数</param>
        /// <param name="itemNos">调拨商品</param>
        /// <returns>调拨方案价格</returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Throws KeyNotFoundException when "loginBranchNo" is absent; a non-string value fails
            // the cast.
            var loginBranchNo = (string)queryParams["loginBranchNo"];
            // The overload takes the item numbers first, so the arguments are reordered here.
            return GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
        }

        public override List<IODetailDTO> GetFooterDTO(List<IODetailDTO> details)
        {
            var footerDtos = new List<IODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal totalQty = 0;//数量
                decimal totalRealQty = 0;//数量
                decimal totalAmt = 0;//金额
                decimal totalSaleAmt = 0;//售价金额
                decimal totalTaxAmt = 0;//税额

                foreach (var d in details)
                {
                    // Null line values count as zero in the totals.
                    totalQty += (d.large_qty ?? 0);
                    totalRealQty += (d.real_qty ?? 0);
                    totalAmt += (d.sub_amt ?? 0);
                    totalSaleAmt += (d.sale_total ?? 0);
                    totalTaxAmt += (d.tax_amt ?? 0);
                }


                var footDto = new IODetailDTO()
                {
                    item_no = "合计",
                    large_qty = totalQty,
                    real_qty = totalRealQty, //数量
                    sub_amt = totalAmt,
                    sale_total = totalSaleAmt,
                    tax_amt = totalTaxAmt,
                };

                footerDtos.Add(footDto);
            }

            // With null or empty details, exactly one totals row is still returned, carrying only
            // the label and leaving every amount unset.
            if (footerDtos.Count == 0)
            {
                var footDto = new IODetailDTO()
                {
                    item_no = "合计",
                };
                footerDtos.Add(footDto);
            }

            return footerDtos;
        }

        #region 重写商品选择条件

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams
            , string curOperId, string curBranchNo)
        {
            var dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "");

            // Average cost comes from dBranchNo, which is empty when the key is missing. The
            // delivery price comes from stockNo.
            var price = GetAvgCost(new List<string>() { item.item_no }, dBranchNo);
            //获取请求门店的配送价
            var sale_price = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");

            // Only the first result is used; when nothing is found, the item's existing price is
            // left unchanged.
            if (price.Any())
            {
                item.price = price.First().price;
            }

            if (sale_price.Any())
            {
                item.sale_price = sale_price.First().price;
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Entry and scan use only the base conditions, so combined items can still be entered
            // or scanned directly.
            var result = CreateBaseWhereExpr(dicQueryParams);
            // 组合商品不允许出现在 “选择商品”的列表里
            result.Add(e => e.combine_sta != "1");

            return result;
        }
        #endregion
    }
}
