/*
 * Builds query filters for barcode stock lookups and runs input checks for the check sheet
 * service. The filter builder turns optional keys of a parameter dictionary into a list of
 * predicate expressions. Batch detail validation is handed to the Validator. The fresh barcode
 * check parses an item number against a configured prefix and reports through a ref message
 * string.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// Creates the load barcode stock where expr.
        /// </summary>
        /// <param name="dicQueryParams">The dic query params.</param>
        /// <returns>List{Expression{Func{T_im_barcode_stock, System.Boolean}}}.</returns>
        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            List<Expression<Func<t_im_barcode_stock, bool>>> lstWhereExpr = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            // A missing key and an empty value both add no condition, so an empty dictionary
            // yields an empty list.
            string query = dicQueryParams.ContainsKey("query") ? dicQueryParams["query"].ToObject<string>() : "";

            if (!string.IsNullOrEmpty(query))
            {
                // The lambda captures the local variable, so the predicate uses the value read
                // here; this is a substring match, not an exact one.
                lstWhereExpr.Add(e => e.item_barcode.Contains(query));

            }
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].ToObject<string>() : "";

            if (!string.IsNullOrEmpty(branchNo))
            {
                lstWhereExpr.Add(e => e.branch_no == branchNo);

            }
            string item_no = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";

            if (!string.IsNullOrEmpty(item_no))
            {
                lstWhereExpr.Add(e => e.item_no == item_no);
            }
            if (dicQueryParams.ContainsKey("checked"))
            {
                // A value that does not convert falls back to false, so only a true flag adds the
                // positive-stock condition.
                var bChecked = SIConverter.TryBool(dicQueryParams["checked"], false);
                if (bChecked)
                {
                    lstWhereExpr.Add(e => e.stock_qty > 0);
                }
            }
            return lstWhereExpr;
        }


        /// <summary>
        /// Validates the before batch input details.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <param name="operId">The operator identifier.</param>
        /// <param name="branchNo">The branch no.</param>
        /// <param name="msg">The MSG.</param>
        /// <returns>bool.</returns>
        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, string operId, string branchNo, ref string msg)
        {

            // A null dictionary skips the Validator and counts as valid, leaving msg unchanged.
            if (param != null)
            {
                if (!this.Validator.ValidateBeforeBatchInputDetails(param, ref msg))
                {
                    return false;

                }
            }
            return true;
        }



        /// <summary>
        /// Validates the item no is or not fresh no.
        /// </summary>
        /// <param name="queryParams">The query params.</param>
        /// <param name="msg">The MSG.</param>
        /// <returns>bool.</returns>
        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, dynamic> queryParams, ref string msg)
        {
            bool ret = false;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // Barcodes count as fresh only when they start with the prefix read from the
            // pos_plu_freshno system setting.
            string freshNo = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string newItemNo = "";
            bool isFreshItem = false, isFreshPrice = false;
            decimal qty = 0, price = 0;
            if (!string.IsNullOrEmpty(freshNo) && itemNo.StartsWith(freshNo))
            {
                // The length is taken from the trimmed input before parsing, so the message
                // reports the scanned code's length rather than the parsed item number's.
                int itemCode = itemNo.Trim().Length;
                // FreshItemParse fills newItemNo and the flags by reference; qty, price and
                // isFreshPrice are not used afterwards.
                FreshItemParse(freshNo, itemNo.Trim(), ref newItemNo, ref isFreshItem, ref isFreshPrice, ref qty, ref price);
                if (isFreshItem)
                {
                    itemNo = newItemNo;
                    ret = true;
                    // On success msg holds the length and the parsed item number joined by a pipe,
                    // for example a 13-character barcode gives "13|" followed by the parsed
                    // number.
                    msg = itemCode + "|" + itemNo;

                }
                else
                {
                    msg = "不是生鲜条码";
                }


            }
            else
            {
                // Input without the prefix, or with an empty prefix setting, gets the same message
                // as a failed parse.
                msg = "不是生鲜条码";
            }
            return ret;
        }



    }



}
