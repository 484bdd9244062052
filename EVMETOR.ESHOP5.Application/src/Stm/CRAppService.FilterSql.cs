/*
 * Builds the SQL filter fragments and detail helpers for a stock sheet service. GetExtraWhereSQL
 * turns the comma-separated "cls" and "brand" query values into prefix LIKE groups.
 * GetAuthorizationSQL adds brand and class limits from the operator's data rights when the system
 * setting enables them. Each fragment begins with " and", so callers append it to an existing
 * WHERE clause. The reference-info hooks fill in the stock quantity for the branch given in the
 * query parameters, and GetFooterDTO builds the single totals row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
   public partial class CRAppService: BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail> 
    {
        /// <summary>
        /// 库存查询-查询条件
        /// </summary>
        public virtual string GetExtraWhereSQL(Dictionary<string, dynamic> dicQueryParams)
        {
            // Every result starts with this sale_flag exclusion, even when neither "cls" nor
            // "brand" is supplied.
            var sWhere = " and ii.sale_flag <> '1' and ii.sale_flag <> '2'";//不显示暂停经营的//不显示质检不通过
            //类别查询处理  根据类别查询所有明细商品
            if (dicQueryParams.ContainsKey("cls") && !string.IsNullOrWhiteSpace(dicQueryParams["cls"].ToString()))
            {
                var sCls = dicQueryParams["cls"].ToString();
                var aCls = sCls.Split(',');
                if (aCls.Length > 0)
                {
                    // Each code becomes a prefix match. For example "01,02" gives " and (
                    // ii.item_clsno like '01%'  or ii.item_clsno like '02%'  or  1=0  ) ".
                    sWhere = sWhere + " and ( ";
                    foreach (string sNo in aCls)
                    {
                        // Doubling single quotes keeps a quote inside a code from ending the SQL
                        // literal early.
                        sWhere = sWhere + string.Format("ii.item_clsno like '{0}'  or ", sNo.Replace("'", "''") + "%");
                    }
                    // The trailing "1=0" closes the last dangling "or" and matches nothing itself,
                    // so the group matches exactly the listed prefixes.
                    sWhere = sWhere + " 1=0  ) ";
                }
            }
            //商品品牌查询处理  
            if (dicQueryParams.ContainsKey("brand") && !string.IsNullOrWhiteSpace(dicQueryParams["brand"].ToString()))
            {
                var sBrand = dicQueryParams["brand"].ToString();
                var aBrand = sBrand.Split(',');
                if (aBrand.Length > 0)
                {
                    // This is the same OR-group pattern as the class filter, applied to
                    // ii.item_brand.
                    sWhere = sWhere + " and ( ";
                    foreach (string sNo in aBrand)
                    {
                        sWhere = sWhere + string.Format("ii.item_brand like '{0}'  or ", sNo.Replace("'", "''") + "%");
                    }
                    sWhere = sWhere + " 1=0  ) ";
                }
            }
            return sWhere;
        }
        /// <summary>
        /// 总部数据授权查询
        /// </summary>
        public virtual string GetAuthorizationSQL(string curOperId)
        {
            StringBuilder sbSQL = new StringBuilder();

            //根据参数判断是否使用数据权限
            if (_sysSetSrv.UsePriceDataAuthorization())
            {
                //先判断是否设置品牌权限和类别权限,如果没有设置，则无法查看商品
                //查询品牌和类别的权限
                var dataRights = _grantSrv.GetDataRights(curOperId);
                // An operator with no data rights at all gets " and 1 = 2" below, so the query
                // returns no rows.
                if (dataRights.Count > 0)
                {
                    // When any right is the combined class-and-brand right, nothing is appended
                    // and the result is empty, so no limit applies.
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.SaleClassificationAndBrandRight))
                    {
                        // The prefix length defaults to 2. Each right with a non-empty list resets
                        // it to the length of its first code. A right with an empty list adds no
                        // condition.
                        var length = 2;
                        foreach (DataRight right in dataRights)
                        {
                            if (right.typeList.Count() > 0)
                            {
                                // For example, class codes "0101" and "0102" give length 4 and "
                                // and substring(ii.item_clsno,1,4) in ('0101','0102')".
                                length = right.typeList[0].Count();//截取方式因子码的不同长度有所不同
                            }

                            // Each code is quoted and has its single quotes doubled, ready to join
                            // into an IN list.
                            List<string> typeList = right.typeList.Select(e => string.Format("'{0}'", e == null ? e : e.Replace("'", "''"))).ToList();

                            if (right.dataRightType == DataRightType.BrandSaleRight && right.typeList.Count() > 0)//获取品牌下的商品
                            {
                                // The setting "brand_one_level_6bit" defaults to "0" when it is
                                // not found.
                                var brand_str = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // With "1", the whole brand code must equal a granted code.
                                // Otherwise only the first length characters are compared.
                                if (brand_str == "1")//1:如果有商品是品牌级别为空的，则导购界面无法查看这些商品
                                {
                                    sbSQL.Append(" and ii.item_brand in (" + string.Join(",", typeList) + ")");
                                }
                                else//2:如果商品级别为空的导购界面可以查看这些商品
                                {
                                    sbSQL.Append(" and substring(ii.item_brand,1," + length + ") in (" + string.Join(",", typeList) + ")");
                                }
                            }

                            if (right.dataRightType == DataRightType.TypeSaleRight && right.typeList.Count() > 0)
                            {
                                sbSQL.Append(" and substring(ii.item_clsno,1," + length + ") in (" + string.Join(",", typeList) + ")");
                            }
                        }
                    }
                }
                else
                {
                    return " and 1 = 2";
                }
            }

            // The result is empty when data authorization is switched off.
            return sbSQL.ToString();
        }
        /// <summary>
        /// 修改价格信息
        /// </summary>
        public void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            //不需要对价格重新计算
        }
        /// <summary>
        /// 修改库存信息  发货门店库存
        /// </summary>
        public void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            // A missing "branchNo" key passes an empty branch number on to getBranchStockQty.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// 获取商品促销价
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, dynamic> queryParams, List<string> itemNos)
        {
            return null;
        }

        /// <summary>
        /// 获取底部合计项数据
        /// </summary>
        public override List<CRDetailDTO> GetFooterDTO(List<CRDetailDTO> details)
        {
            List<CRDetailDTO> footDatas = new List<CRDetailDTO>();
            // A null or empty list still produces one labelled totals row, so callers always
            // receive exactly one footer row.
            if (details != null && details.Count > 0)
            {
                var large_qty = 0m;
                var real_qty = 0m;
                var sub_total = 0m;
                var actual_money_total = 0m;
                var real_amt_total = 0m;
                foreach (CRDetailDTO detail in details)
                {
                    // Null quantities and amounts count as zero in every running total.
                    large_qty += detail.large_qty.GetValueOrDefault(0);
                    real_qty += detail.real_qty.GetValueOrDefault(0);
                    // The sale total is recomputed line by line as quantity times price. For
                    // example, 3 × 2.50 plus 2 × 4 gives 15.5.
                    real_amt_total += detail.real_qty.GetValueOrDefault(0) * detail.sale_price.GetValueOrDefault(0);
                    sub_total += detail.sub_amt.GetValueOrDefault(0);
                    // The tax amounts are summed here and stored back into tax_amt on the footer
                    // row.
                    actual_money_total += detail.tax_amt.GetValueOrDefault(0);
                }

                CRDetailDTO footData = new CRDetailDTO()
                {
                    item_no = "合计",
                    large_qty = large_qty,
                    real_qty = real_qty,
                    sale_total = real_amt_total,
                    sub_amt = sub_total,
                    tax_amt = actual_money_total
                };
                footDatas.Add(footData);
            }
            else
            {
                CRDetailDTO footData = new CRDetailDTO()
                {
                    item_no = "合计",

                };
                footDatas.Add(footData);
            }
            return footDatas;
        }
    }
}
