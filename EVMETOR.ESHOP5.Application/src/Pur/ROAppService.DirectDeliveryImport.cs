/*
 * Part of the receiving-order service that handles direct-delivery (DI) transfer sheets, so they
 * can be referenced when receiving goods. QueryDISheetNoList filters approved DI masters by
 * distribution centre, sheet number and the branches the operator may see, pages them through the
 * repository and hands the page to Convert2DISheetNoDTO. That method adds branch and supplier
 * names and re-sorts the page. ConvertVoucher2DIDetailDTO turns DI detail rows into receiving
 * details, and ChangeDIPrice fills in branch sale prices and the totals derived from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System.Data;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns new RODetailDTO objects; the entries of srcList are left unchanged. Sale prices
        /// come from GetSalePrice for branchNo, and the derived totals are computed afterwards.
        /// </summary>
        public List<RODetailDTO> ChangeDIPrice(List<RODetailDTO> srcList, string supplyNo, string branchNo)
        {
            List<string> itemNos = srcList.Select(t => t.item_no).ToList();
            Dictionary<String, Object> param = new Dictionary<string, object>();
            param.Add("supplyNo", supplyNo);
            List<PriceDTO> priceList = GetSalePrice(branchNo, itemNos);
            // Left join on item_no: an item with no price row keeps its purchase price as
            // sale_price. If priceList holds several rows for one item_no, that item comes out
            // once per row.
            List<RODetailDTO> newDetailList = (from s in srcList
                                               join l in priceList
                                               on s.item_no equals l.item_no into tempL
                                               from ll in tempL.DefaultIfEmpty()
                                               select new RODetailDTO
                                               {
                                                   // send_qty is reset to 0, so sale_total below rests
                                                   // on real_qty alone.
                                                   item_no = s.item_no,
                                                   item_name = s.item_name,
                                                   item_size = s.item_size,
                                                   item_subno = s.item_subno,
                                                   item_rem = s.item_rem,
                                                   item_supcust = s.item_supcust,
                                                   pro_code1 = s.pro_code1,
                                                   pro_code2 = s.pro_code2,
                                                   pro_code3 = s.pro_code3,
                                                   pro_code4 = s.pro_code4,
                                                   pro_code5 = s.pro_code5,
                                                   pro_code6 = s.pro_code6,
                                                   cost_price = s.cost_price,
                                                   item_price = s.price,
                                                   spec = s.spec,
                                                   unit_no = s.unit_no,
                                                   real_qty = s.real_qty,
                                                   row_id = s.row_id,
                                                   large_qty = s.large_qty,
                                                   memo = s.memo,
                                                   sale_price = ll == null ? s.price : ll.price,
                                                   send_qty = 0,
                                                   sub_amt = s.sub_amt,
                                                   tax = s.tax,
                                                   price = s.price,
                                                   produce_date = s.produce_date,
                                                   item_barcode = s.item_barcode,
                                                   valid_date = s.valid_date,
                                                   package_ratio = s.package_ratio,
                                                   item_brandname = s.item_brandname,
                                                   item_clsname = s.item_clsname
                                               }).ToList<RODetailDTO>();

            // Null quantities, prices and rates count as 0. Example: sale_price 12, real_qty 10
            // gives sale_total 120. sub_amt 100 with tax 0.13 gives tax_amt 100*0.13/1.13 ≈ 11.50.
            // avg_rate is (120-100)/120 ≈ 0.167.
            foreach (RODetailDTO d in newDetailList)
            {
                d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
                // sub_amt is treated as tax-inclusive, so this extracts the tax part rather than
                // adding tax on top.
                d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
                decimal temp = d.sale_total.GetValueOrDefault(0);
                // When sale_total is 0 the divisor becomes 1, which avoids a division by zero;
                // avg_rate is then simply -sub_amt.
                d.avg_rate = (temp - d.sub_amt.GetValueOrDefault(0)) / (temp == 0 ? 1 : temp);
            }
            return newDetailList;
        }

        /// <summary>
        /// Maps a sort key to a master-sheet ordering. A null or empty key yields null, and any
        /// unknown key falls back to sheet_no.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>> CreateOrderByExpressionByVoucher(string sort)
        {
            Expression<Func<t_pm_sheet_master, object>> orderByExpression = null;
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderByExpression = e => e.sheet_no;
                        break;
                    case "order_status":
                        orderByExpression = e => e.order_status;
                        break;
                    case "work_date":
                        orderByExpression = e => new { e.work_date };
                        break;
                    // The supply_name key orders by the supplier number, not by the supplier's
                    // name.
                    case "supply_name":
                        orderByExpression = e => e.supcust_no;
                        break;
                    case "memo":
                        orderByExpression = e => e.memo;
                        break;
                    default:
                        orderByExpression = e => e.sheet_no;
                        break;
                }
            }
            return orderByExpression;
        }

        /// <summary>
        /// 查询进货单列表
        /// </summary>
        /// <param name="d_branch"> 配送中心 </param>
        /// <param name="CurrentOperId">当前登录用户</param>
        /// <param name="CurrentBranchNo">登录用户门店</param>
        /// <param name="query">进货单号</param>
        /// <param name="data">条件</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="total">总记录数</param>
        /// <returns></returns>
        public virtual List<object> QueryDISheetNoList(string d_branch, string CurrentOperId, string CurrentBranchNo, string tradeType, bool IsAreaLogin, string CurrentAreaNo, string query, JObject data, int? pageIndex, int? pageSize, out int total)
        {
            // All conditions are combined with AND. The d_branch_no test here and the branch-list
            // test below must both pass.
            List<Expression<Func<t_im_sheet_master, bool>>> andConditions = new List<Expression<Func<t_im_sheet_master, bool>>>();
            andConditions.Add(m => m.trans_no == "DI");
            ///审核通过
            andConditions.Add(m => m.approve_flag == "1");
            ///进货配送中心
            andConditions.Add(m => m.d_branch_no == d_branch);
            ///是否有进货单据查询条件
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                andConditions.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            // Operator "1001" skips the branch restriction and sees every matching sheet.
            if (CurrentOperId != "1001")
            {
                //查询该门店信息
                t_bd_branch_info branch = GetBranchInfo(CurrentBranchNo); bool isTradeTypeSeparateSys = false;
                List<string> lstBranchs = new List<string>();
                // When no branch record is found, lstBranchs stays empty and the Contains test
                // below matches no sheet.
                if (branch != null)
                {
                    // 若是独立的分店 或者 非总部账套
                    isTradeTypeSeparateSys = branch.trade_type == "1" || branch.branch_header != "0000";
                    var branchRepos = new EvmetorRepository();
                    IQueryable<t_bd_branch_info> queryBranchInfos = branchRepos.t_bd_branch_info.AsQueryable();
                    List<string> branchs = new List<string>();
                    if (isTradeTypeSeparateSys)
                    {
                        // A separate branch sees branches whose number, or whose header, starts
                        // with its own trimmed branch number.
                        branchs = queryBranchInfos.Where(x => x.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()) || x.branch_header.Trim().StartsWith(CurrentBranchNo.Trim())).Select(x => x.branch_no).ToList();
                    }
                    else
                    {
                        //地区账号登陆，查询地区所属的门店
                        if (IsAreaLogin)
                        {
                            // An area login sees head-office branches whose class number starts
                            // with the area number.
                            branchs = queryBranchInfos.Where(x => x.branch_clsno.Trim().StartsWith(CurrentAreaNo) && x.branch_header == ("0000")).Select(x => x.branch_no).ToList();
                        }
                        else
                        {
                            // Otherwise every head-office branch not marked trade_type "1" is
                            // visible.
                            branchs = queryBranchInfos.Where(x => x.branch_header == ("0000") && x.trade_type != ("1")).Select(x => x.branch_no).ToList();

                        }
                    }
                    // DefaultIfEmpty("") turns an empty result into a single blank entry, so only
                    // sheets with a blank d_branch_no can then match.
                    lstBranchs = branchs != null ? branchs.DefaultIfEmpty("").ToList() : new List<string>();
                }
                andConditions.Add(s => lstBranchs.Contains(s.d_branch_no));
            }
            ///调拨中,调拨完成
            andConditions.Add(m => m.order_status == "0" || m.order_status == "1");
            bool isAsc = false;
            // The same sort key is read again here so that Convert2DISheetNoDTO can re-sort the
            // returned page. Its default is "sheet_no".
            string sort = data["sort"] == null ? "sheet_no" : data["sort"].ToObject<String>();
            Expression<Func<t_im_sheet_master, object>> orderByExpression = CreateDIOrderByExpressionByVoucher(data, out isAsc);
            // total receives the full match count, and queryResult holds only the requested page.
            var queryResult = Repository.Query<t_im_sheet_master, dynamic>(andConditions, orderByExpression, isAsc, pageIndex, pageSize, out total);
            var result = Convert2DISheetNoDTO(queryResult, sort, isAsc);
            return result;
        }

        /// <summary>
        /// 可引用的配送单转为单号列表的项（调出、调入仓库与供应商带出名称），按 sort 列排序
        /// </summary>
        private List<object> Convert2DISheetNoDTO(IQueryable<t_im_sheet_master> masters, string sort, bool isAsc)
        {
            // Each from…DefaultIfEmpty is a left join. A master with no matching branch or
            // supplier is still listed, with that name left empty.
            var list = (from m in masters
                        from b in Repository.t_bd_branch_info.Where(e => e.branch_no == m.branch_no).DefaultIfEmpty()
                        from d in Repository.t_bd_branch_info.Where(e => e.branch_no == m.d_branch_no).DefaultIfEmpty()
                        from s in Repository.t_bd_supcust_info.Where(e => e.supcust_no == m.supcust_no).DefaultIfEmpty()
                        select new
                        {
                            sheet_no = m.sheet_no,
                            oper_date = m.oper_date,
                            branch_no = m.branch_no,
                            branch_name = b.branch_name,
                            d_branch_no = m.d_branch_no,
                            d_branch_name = d.branch_name,
                            supply_no = m.supcust_no,
                            supply_name = s.sup_name,
                            sheet_amt = m.sheet_amt,
                            memo = m.memo
                        }).ToList();
            // The sort key is looked up by reflection on the projected anonymous type. A key with
            // no matching property, such as "work_date", leaves the repository's order as it is. A
            // key such as "supply_name" orders by name.
            var prop = list.Count == 0 || string.IsNullOrEmpty(sort) ? null : list[0].GetType().GetProperty(sort);
            if (prop != null)
            {
                // The re-sort only reorders the rows already on the current page, not the whole
                // result set.
                list = (isAsc ? list.OrderBy(e => prop.GetValue(e, null)) : list.OrderByDescending(e => prop.GetValue(e, null))).ToList();
            }
            return list.ToList<object>();
        }

        /// <summary>
        /// 配送单明细转为验收单明细，商品名称、规格、单位取自商品档案
        /// </summary>
        private List<RODetailDTO> ConvertVoucher2DIDetailDTO(IQueryable<t_im_sheet_detail> details)
        {
            // Rows come out in row_id order. Name, sub-number, size, unit and spec are taken from
            // the item master, while quantities, prices and dates come from the DI detail. The
            // left join keeps detail rows that have no item record.
            return (from d in details
                    from i in Repository.t_bd_item_info.Where(e => e.item_no == d.item_no).DefaultIfEmpty()
                    orderby d.row_id
                    select new RODetailDTO
                    {
                        item_no = d.item_no,
                        item_barcode = d.item_barcode,
                        item_name = i.item_name,
                        item_subno = i.item_subno,
                        item_size = i.item_size,
                        item_rem = i.item_rem,
                        unit_no = i.unit_no,
                        spec = i.purchase_spec,
                        row_id = d.row_id,
                        real_qty = d.real_qty,
                        large_qty = d.large_qty,
                        price = d.price,
                        sub_amt = d.sub_amt,
                        tax = d.tax,
                        produce_date = d.produce_date,
                        valid_date = d.valid_date,
                        memo = d.memo
                    }).ToList();
        }

    }
}
