/*
 * Builds item filter expressions and input checks for this sheet's item entry. The three
 * item-window filter builders all hand off to the shared base filter builder. The batch-input
 * check is a virtual hook, and the fresh-code check reads a prefix from system settings and hands
 * matching codes to FreshItemParse. The barcode-stock builder turns optional query keys into
 * filter expressions, one per supplied key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.Common;
using Evmetor.Payments;
using Gma.QrCodeNet.Encoding.Windows.Render;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘盈单AppService。
    /// </summary>
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        #region 公开成员

        /// <summary>
        /// 创建输入商品界面的商品查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item-entry, item-selection and import-data filters are currently identical; change
            // one of these methods to make that window filter differently.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 商品选择窗口查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 导入数据窗口查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 批量输入明细前校验
        /// </summary>
        /// <param name="param"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, string operId, string branchNo, ref string msg)
        {
            // Accepts every batch input here; since it is virtual, a subclass can add real checks.
            return true;
        }

        /// <summary>
        /// 校验重量
        /// </summary>
        /// <param name="queryParams"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, object> queryParams, ref string msg)
        {
            bool isNoSalePluNo = false;//是否生鲜码
            string itemNoStr = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            // The prefix comes from the setting pos_plu_freshno, with "22" passed as the second
            // argument.
            var bPluNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string barCode =  ""; bool isFreshNo = false; bool isWeightItem = false; decimal quantity = 0; decimal amt = 0;
            // An empty prefix makes every code fail as non-fresh. The prefix test runs on the
            // untrimmed input, while parsing uses the trimmed text.
            if (!string.IsNullOrEmpty(bPluNo) && itemNoStr.StartsWith(bPluNo))
            {
                // Length is taken before itemNoStr is replaced by the parsed barcode, so msg
                // reports the scanned length. For example, a 13-character code that parses to
                // "12345" gives "13|12345".
                int leng = itemNoStr.Trim().Length;
                FreshItemParse(bPluNo, itemNoStr.Trim(), ref barCode, ref isFreshNo, ref isWeightItem, ref quantity, ref amt);
                if (isFreshNo)
                {
                    itemNoStr = barCode;
                    // On success msg carries length and barcode joined by "|" for the caller to
                    // split.
                    isNoSalePluNo = true; msg = leng + "|" + itemNoStr;
                }
                else
                {
                    msg = "不是生鲜条码";
                }

            }
            else
            {
                // Both failure paths return false with the same message, so callers cannot tell a
                // missing prefix from a failed parse.
                msg = "不是生鲜条码";
            }
            return isNoSalePluNo;
        }

        /// <summary>
        /// 创建载入库存条码查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<t_im_barcode_stock, bool>>> list = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            // Missing keys become empty strings, which skip their filter. With no usable keys the
            // method returns an empty list.
            string query = Convert.ToString(dicQueryParams.ContainsKey("query") ? (dicQueryParams["query"]) : "");
            string branchNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
            string item_no = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");

            if (!string.IsNullOrEmpty(query))
            {
                // Substring match, so a partial barcode finds every barcode that contains it.
                list.Add(e => e.item_barcode.Contains(query));
            }

            if (!string.IsNullOrEmpty(branchNo))
            {
                list.Add(e => e.branch_no == branchNo);
            }

            if (!string.IsNullOrEmpty(item_no))
            {
                list.Add(e => e.item_no == item_no);
            }

            if (dicQueryParams.ContainsKey("checked"))
            {
                // Only a value that converts to true adds the filter; false is passed as the
                // fallback, and a false value leaves stock quantity unfiltered.
                var checkedVal = SIConverter.TryBool(dicQueryParams["checked"], false);
                if (checkedVal)
                    list.Add(e => e.stock_qty > 0);
            }

            return list;
        }
        #endregion
    }
}
