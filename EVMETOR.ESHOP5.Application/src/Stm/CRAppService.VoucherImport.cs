/*
 * Builds filters and paged queries for stock-count sheets. CreateBaseWhereExpr turns category,
 * brand and branch parameters into a list of predicates over InnerItemInfo.
 * ImportVoucherOrderDetails pages through checkrecord detail rows of one voucher sheet, ordered by
 * flow_id, and hands them to ConvertVoucher2DetailDTO with the check number, operRange and
 * clsBrand. QuerySheetNoList pages the sheet numbers of checkrecord masters for a branch.
 * CalcSaleTotal fills sale_total on detail DTOs the caller already holds.
 */
using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点单业务AppService类
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams, bool isImportOper = false)
        {
            var lstExprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            // With isImportOper the stored value is converted to string at runtime. Otherwise the
            // value is called dynamically with ToObject<string>(), so it must provide that method.
            // A missing key gives an empty string, and no filter is added for it.
            string clsno = dicQueryParams.ContainsKey("cls") ? (isImportOper ? dicQueryParams["cls"] : ((dynamic)dicQueryParams["cls"]).ToObject<string>()) : "";
            string brand = dicQueryParams.ContainsKey("brand") ? (isImportOper ? dicQueryParams["brand"] : ((dynamic)dicQueryParams["brand"]).ToObject<string>()) : "";

            string branchNo = dicQueryParams.ContainsKey("branchNo") ? (isImportOper ? dicQueryParams["branchNo"] : ((dynamic)dicQueryParams["branchNo"]).ToObject<string>()) : "";

            //柜组
            if (!string.IsNullOrEmpty(clsno))
            {
                // A single code such as "01" becomes a prefix match on item_clsno. A list such as
                // "01,02" becomes a membership test through BuildContainsExpression.
                string[] lstClsId = clsno.Split(',');
                if (lstClsId.Any())
                {
                    if (lstClsId.Count() == 1)
                    {
                        // The single code is copied into a local so the lambda captures a string
                        // and not the array.
                        string strClsId = lstClsId[0];
                        // e.item_clsno.StartsWith(strClsId)
                        lstExprs.Add(e => e.item_clsno.StartsWith(strClsId));
                    }
                    else
                    {
                        // e-> e.item_clsno.Contains(lstClsId)
                        lstExprs.Add(BuildContainsExpression<InnerItemInfo, string>(e => e.item_clsno,
                            "item_clsno", //key
                            lstClsId));//condition
                    }
                }
            }

            //品牌
            if (!string.IsNullOrEmpty(brand))
            {
                // Brands follow the same rule as categories: one code gives a StartsWith match and
                // several comma-separated codes give a membership test.
                string[] lstBrandId = brand.Split(',');
                if (lstBrandId.Any())
                {
                    if (lstBrandId.Count() == 1)
                    {
                        string strBrandId = lstBrandId[0];
                        // e.item_brand.StartsWith(strBrandId)
                        lstExprs.Add(e => e.item_brand.StartsWith(strBrandId));
                    }
                    else
                    {
                        // e-> e.item_brand.Contains(lstBrandId)
                        lstExprs.Add(BuildContainsExpression<InnerItemInfo, string>(e => e.item_brand,
                            "item_brand", //key
                            lstBrandId));//condition
                    }
                }
            }

            #region 仓库限制
            if (!string.IsNullOrEmpty(branchNo))
            {
                // The branch is looked up by its trimmed number. If no row matches, no branch
                // restriction is added.
                t_bd_branch_info branchInfo = base.Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == branchNo.Trim());
                if (branchInfo != null && branchInfo.trade_type == "6") //专柜不考虑盘点品牌，柜组
                {
                    // This predicate is added alongside any category or brand predicates already
                    // in the list.
                    lstExprs.Add(t => t.try_flag.Trim() == "1");
                }
            }
            #endregion

            return lstExprs;
        }

        /// <summary>
        /// 导入录入盘点单明细列表
        /// </summary>
        /// <param name="check_no"></param>
        /// <param name="voucherNo"></param>
        /// <param name="operRange"></param>
        /// <param name="clsBrand"></param>
        /// <returns></returns>
        public List<CRDetailDTO> ImportVoucherOrderDetails(string check_no, string voucherNo, string operRange, string clsBrand, int? pageIndex, int? pageSize, out int total)
        {
            // A null or empty voucher number throws before any query runs.
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }

            // A page index of zero is accepted and the page size must be positive. Null for either
            // is passed on to the repository unchanged.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<CRDetailDTO> dtos = new List<CRDetailDTO>();

            List<Expression<Func<t_im_checkrecord_detail, bool>>> lstExprs = new List<Expression<Func<t_im_checkrecord_detail, bool>>>();

            if (!string.IsNullOrEmpty(voucherNo))
            {
                lstExprs.Add(d => d.sheet_no == voucherNo);
            }

          
            // Rows are ordered by flow_id, and total receives the full match count across all
            // pages.
            var details = base.Repository.Query<t_im_checkrecord_detail, decimal?>(lstExprs, d => d.flow_id, true, pageIndex, pageSize, out total);

            var tempDtos = ConvertVoucher2DetailDTO(check_no, details, operRange, clsBrand);

            // A null or empty conversion result leaves the returned list empty, so callers never
            // receive null.
            if (tempDtos != null && tempDtos.Count > 0)
            {
                dtos.AddRange(tempDtos);
            }

            return dtos;
        }


        /// <summary>
        /// 计算明细的盘点金额(售价*盘点数量)
        /// </summary>
        /// <param name="details"></param>
        public void CalcSaleTotal(List<CRDetailDTO> details)
        {
            foreach (var detail in details)
            {
                // A null quantity or price counts as zero. For example, quantity 3 at price 2.5
                // gives 7.5, and a null price gives 0.
                detail.sale_total = detail.real_qty.GetValueOrDefault(0) * detail.sale_price.GetValueOrDefault(0);
            }
        }
        public List<object> QuerySheetNoList(string branchNo,string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> dtos = new List<object>();

            List<Expression<Func<t_im_checkrecord_master, bool>>> lstExprs
                = new List<Expression<Func<t_im_checkrecord_master, bool>>>();

            // query must be non-null because it is trimmed before the test. Whitespace-only input
            // adds no sheet-number filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Matches any sheet number containing the trimmed text anywhere, not only as a
                // prefix.
                lstExprs.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            lstExprs.Add(e => e.branch_no == branchNo);
            // Only masters whose approve_flag is "0" are listed, together with the branch filter
            // above.
            lstExprs.Add(m => m.approve_flag == "0");

            // Results are ordered by sheet_no. The sort flag here is false, while the detail query
            // passes true.
            var listChecks = base.Repository.Query<t_im_checkrecord_master, string>(lstExprs, m => m.sheet_no, false, pageIndex, pageSize, out total);

            dtos = Convert2SheetNoDTO(listChecks);

            return dtos;
        }


    }
}
