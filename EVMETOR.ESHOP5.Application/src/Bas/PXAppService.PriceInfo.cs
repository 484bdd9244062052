/*
 * Fills price-flow sheet detail rows with the current prices of their items, and builds the SQL
 * fragments and parameters for the item-picking queries. The two CompletePriceInfo overloads load
 * price rows for the item numbers through GetPriceList, using the first four characters of stockNo
 * as the branch, and copy each price into both the "old" and the editable field, so an unedited
 * row starts with no change. GetExtraWhereSQL, GetAuthorizationSQL and GetItemsByClsNoSQL each
 * return text starting with " and ", meant to be appended to a WHERE clause that already has a
 * condition. GetParameter supplies the @branchno and @itemno values that such SQL expects.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        /// <summary>
        /// Fills stock, prices and minimum sale price on each row in place. When GetPriceList
        /// returns nothing, the rows are left untouched. Otherwise every row needs a price row and
        /// an item-info entry with the same item_no, because First throws InvalidOperationException
        /// when nothing matches.
        /// </summary>
        public void CompletePriceInfo(List<PXDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var lstItemNo = items.Select(p => p.item_no).ToList();
            // Only the branch prefix of the stock code is used: for a stock code "0001A" the
            // branch is "0001". An empty or null stockNo gives "".
            var branchno = !string.IsNullOrEmpty(stockNo) ? stockNo.Substring(0, 4) : "";
            var priceList = GetPriceList(lstItemNo, branchno);
            var stockList = this.getStockByItemAndBranch(lstItemNo, branchno);
            if (priceList.Count == 0)
            {
                return;
            }

            // One entry per row in items, in the same order, so duplicate item numbers are looked
            // up more than once. The entries are used below only for sale_min_price.
            List<ReferenceInfoDTO> lst_info = new List<ReferenceInfoDTO>();
            foreach (var item_no in lstItemNo)
            {
                lst_info.Add(GetItemByNo(item_no));
            }

            items.ForEach(p =>
            {
                var item_no = p.item_no;
                var lst= stockList.Where(s => s.item_no == p.item_no).ToList();
                // Rows with no stock record get 0. When several records match, only the first is
                // used.
                p.stock_qty = lst == null || lst.Count<1 ? 0 : lst[0].stock_qty;//只取第1条记录的库存
                // Each pair below sets the old value and the editable value to the same price, and
                // the *_dif fields are reset to 0. A freshly loaded row therefore shows no pending
                // change.
                p.old_price = priceList.First(s => s.item_no == p.item_no).price;
                p.price = p.old_price;
                p.price_dif = 0;

                p.old_sale_price = priceList.First(s => s.item_no == p.item_no).sale_price;
                p.sale_price = p.old_sale_price;

                p.old_vip_price = priceList.First(s => s.item_no == p.item_no).vip_price;
                p.vip_price = p.old_vip_price;
                p.vip_price_dif = 0;

                p.old_base_price = priceList.First(s => s.item_no == p.item_no).base_price;
                p.base_price = p.old_base_price;
                p.base_price_dif = 0;

                p.old_scheme_price = priceList.First(s => s.item_no == p.item_no).scheme_price;
                p.scheme_price = p.old_scheme_price;
                p.sale_price_dif = 0;

                p.old_vip_price2 = priceList.First(s => s.item_no == p.item_no).vip_price2;
                p.vip_price2 = p.old_vip_price2;

                p.old_vip_price3 = priceList.First(s => s.item_no == p.item_no).vip_price3;
                p.vip_price3 = p.old_vip_price3;

                p.old_vip_price4 = priceList.First(s => s.item_no == p.item_no).vip_price4;
                p.vip_price4 = p.old_vip_price4;

                p.old_vip_price5 = priceList.First(s => s.item_no == p.item_no).vip_price5;
                p.vip_price5 = p.old_vip_price5;

                p.old_base_price1 = priceList.First(s => s.item_no == p.item_no).base_price1;
                p.base_price1 = p.old_base_price1;
                p.old_base_price2 = priceList.First(s => s.item_no == p.item_no).base_price2;
                p.base_price2 = p.old_base_price2;
                p.old_base_price3 = priceList.First(s => s.item_no == p.item_no).base_price3;
                p.base_price3 = p.old_base_price3;
                p.old_base_price4 = priceList.First(s => s.item_no == p.item_no).base_price4;
                p.base_price4 = p.old_base_price4;
                p.old_base_price5 = priceList.First(s => s.item_no == p.item_no).base_price5;
                p.base_price5 = p.old_base_price5;
                p.old_base_price6 = priceList.First(s => s.item_no == p.item_no).base_price6;
                p.base_price6 = p.old_base_price6;
                p.old_base_price7 = priceList.First(s => s.item_no == p.item_no).base_price7;
                p.base_price7 = p.old_base_price7;
                p.old_base_price8 = priceList.First(s => s.item_no == p.item_no).base_price8;
                p.base_price8 = p.old_base_price8;
                p.old_sale_min_price = lst_info.First(s => s.item_no == p.item_no).sale_min_price;
                p.sale_min_price = p.old_sale_min_price;

            });

        }

        /// <summary>
        /// A lighter variant with no stock or item-info lookup, and no *_dif reset. It also leaves
        /// sale_min_price untouched. customColumns, queryParams, curOperId and curBranchNo are not
        /// read here. The same rule applies: an empty price list returns early, and otherwise every
        /// row needs a matching price row.
        /// </summary>
        public void CompletePriceInfo(List<PXDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, List<string> customColumns)
        {
            var lstItemNo = items.Select(p => p.item_no).ToList();
            var branchno = !string.IsNullOrEmpty(stockNo) ? stockNo.Substring(0, 4) : "";
            var priceList = GetPriceList(lstItemNo, branchno);
            if (priceList.Count == 0)
            {
                return;
            }

            items.ForEach(p =>
            {
                var item_no = p.item_no;
                p.old_price = priceList.First(s => s.item_no == p.item_no).price;
                p.price = p.old_price;

                p.old_sale_price = priceList.First(s => s.item_no == p.item_no).sale_price;
                p.sale_price = p.old_sale_price;

                p.old_vip_price = priceList.First(s => s.item_no == p.item_no).vip_price;
                p.vip_price = p.old_vip_price;

                p.old_base_price = priceList.First(s => s.item_no == p.item_no).base_price;
                p.base_price = p.old_base_price;

                p.old_scheme_price = priceList.First(s => s.item_no == p.item_no).scheme_price;
                p.scheme_price = p.old_scheme_price;

                // For vip_price2 to vip_price5 only the old value is set. The editable
                // vip_price2..5 keep whatever the row already held, unlike in the other overload.
                p.old_vip_price2 = priceList.First(s => s.item_no == p.item_no).vip_price2;
                p.old_vip_price3 = priceList.First(s => s.item_no == p.item_no).vip_price3;
                p.old_vip_price4 = priceList.First(s => s.item_no == p.item_no).vip_price4;
                p.old_vip_price5 = priceList.First(s => s.item_no == p.item_no).vip_price5;

                p.old_base_price1 = priceList.First(s => s.item_no == p.item_no).base_price1;
                p.base_price1 = p.old_base_price1;
                p.old_base_price2 = priceList.First(s => s.item_no == p.item_no).base_price2;
                p.base_price2 = p.old_base_price2;
                p.old_base_price3 = priceList.First(s => s.item_no == p.item_no).base_price3;
                p.base_price3 = p.old_base_price3;
                p.old_base_price4 = priceList.First(s => s.item_no == p.item_no).base_price4;
                p.base_price4 = p.old_base_price4;
                p.old_base_price5 = priceList.First(s => s.item_no == p.item_no).base_price5;
                p.base_price5 = p.old_base_price5;
                p.old_base_price6 = priceList.First(s => s.item_no == p.item_no).base_price6;
                p.base_price6 = p.old_base_price6;
                p.old_base_price7 = priceList.First(s => s.item_no == p.item_no).base_price7;
                p.base_price7 = p.old_base_price7;
                p.old_base_price8 = priceList.First(s => s.item_no == p.item_no).base_price8;
                p.base_price8 = p.old_base_price8;

            });
        }

        /// <summary>
        /// Passes straight through to Validator.GetPXPriceList. Both CompletePriceInfo overloads
        /// rely on its result being empty or holding one row per requested item.
        /// </summary>
        public List<PXPriceDTO> GetPriceList(List<string> itemNos, string branchNo)
        {
            return Validator.GetPXPriceList(itemNos, branchNo);
        }

        /// <summary>
        /// Returns the same filter whatever the query parameters are, limiting item picking to
        /// items whose ii.sale_flag is '0'.
        /// </summary>
        public string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            return " and ii.sale_flag ='0' ";
        }

        /// <summary>
        /// Reads the optional "isItemExactMatch" and "itemNo" keys. A missing flag means a contains
        /// match, and a missing itemNo means "".
        /// </summary>
        public List<SqlParameter> GetParameter(string stockNo, Dictionary<string, object> queryParams)
        {
            bool isexactmatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool((dynamic)queryParams["isItemExactMatch"]) : false;
            string itemNo = !queryParams.ContainsKey("itemNo") ? "" : Convert.ToString((dynamic)queryParams["itemNo"]);
            if (!isexactmatch)
            {
                // Turns the value into a LIKE contains pattern: "123" becomes "%123%", and an
                // empty itemNo becomes "%%". An exact match leaves the value as given. Unlike
                // CompletePriceInfo, @branchno gets the whole stockNo, not its four-character
                // prefix.
                itemNo = "%" + itemNo + "%";
            }
            var lstParams = new List<SqlParameter>()
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno",itemNo),
            };
            return lstParams;
        }

        /// <summary>
        /// When price data authorization is off, this returns "" and adds no filter.
        /// </summary>
        public string GetAuthorizationSQL(string curOperId)
        {
            StringBuilder sb = new StringBuilder();
            if (_sysSetSrv.UsePriceDataAuthorization())
            {
                var dataRights = _grantSrv.GetDataRights(curOperId);
                if (dataRights.Count > 0)
                {
                    // A right of type "all" lifts every restriction, so no fragment is added.
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.all))
                    {
                        // The prefix length comes from the length of the first code in each right;
                        // 2 applies only when no earlier right had codes. clsLevel is declared
                        // outside the loop, so a right with an empty typeList keeps the length set
                        // by the right before it.
                        int clsLevel = 2;
                        foreach (var dr in dataRights)
                        {
                            if (dr.typeList.Count() > 0)
                            {
                                clsLevel = dr.typeList[0].Count();
                            }

                            // Each code is quoted and its single quotes doubled before being put
                            // into the IN list; a null code becomes ''.
                            var typeList = dr.typeList.Select(e => string.Format("'{0}'", (e ?? "").Replace("'", "''"))).ToList();
                            if (dr.dataRightType == DataRightType.brand && dr.typeList.Count > 0)
                            {
                                var setval = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The "brand_one_level_6bit" setting "1" compares the whole brand
                                // code; any other value compares only the prefix. For example,
                                // with the setting "0" and codes ["01","02"], this adds " and
                                // substring(ii.item_brand,1,2) in ('01','02')".
                                if (setval == "1")
                                    sb.Append(" and ii.item_brand in (" + string.Join(",", typeList) + ")");
                                else
                                    sb.Append(" and substring(ii.item_brand,1," + clsLevel + ") in (" + string.Join(",", typeList) + ")");
                            }
                            // Class rights always match by prefix. Each right appends its own
                            // condition with " and ", so several rights must all be satisfied.
                            if (dr.dataRightType == DataRightType.clsNo && dr.typeList.Count > 0)
                            {
                                sb.Append(" and substring(ii.item_clsno,1," + clsLevel + ") in (" + string.Join(",", typeList) + ")");
                            }
                        }
                    }
                }
                else
                    return " and 1 = 2";
            }
            return sb.ToString();
        }

        /// <summary>
        /// id must not be null, since Trim is called on it. A blank id adds no class filter.
        /// </summary>
        protected string GetItemsByClsNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            var strWhere = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Filters by class prefix: id " 01 " adds " and ii.item_clsno like '01%'", which
                // also matches the subclasses beginning with 01. Single quotes are doubled so they
                // stay inside the literal.
                strWhere += " and ii.item_clsno like '" + id.Trim().Replace("'", "''") + "%'";
            }
            return strWhere;
        }

    }

}
