/*
 * Handles item barcode records. Filter overrides narrow base-controller queries by size_id, and
 * three endpoints load, edit and list used barcodes for one item through ItemBarcodeAppService.
 * SaveEditBarcodeLog runs a fixed chain of checks: the feature must be enabled, the new barcodes
 * must not repeat within the request, and the service's barcode check and business-use check must
 * pass. Only when all of these pass does it save the new barcodes and then write one operator-log
 * row per edited entry. A single result flag and message carry the outcome through the chain and
 * into the response.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using EVMETOR.ISHOP4;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using ItemBarcodeDTO = EVMETOR.ESHOP5.Application.Bas.ClothProperty.ItemBarcodeDTO;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ISHOP4.WEBSERVICE;


namespace EVMETOR.ESHOP5.WebApi.Bas.ClothProperty
{
    public class ItemBarcodeController : BaseInfoController<ItemBarcodeDTO, ItemBarcodeDetailDTO, t_bd_item_barcode>
    {
        public ItemBarcodeController() : base(new ItemBarcodeAppService())
        {

        }

        protected override List<Expression<Func<ItemBarcodeDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            List<Expression<Func<ItemBarcodeDTO, bool>>> whereExpressionList = new List<Expression<Func<ItemBarcodeDTO, bool>>>();
            if (data != null && data["size_id"] != null)
            {
                string sizeId = data["size_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(sizeId))
                {
                    // Exact match on the trimmed size_id; empty or whitespace-only values add no
                    // filter.
                    whereExpressionList.Add(t => t.size_id == sizeId);
                }
            }
            return whereExpressionList;
        }

        protected override List<Expression<Func<t_bd_item_barcode, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Extends the base controller's entity filters rather than replacing them, then adds
            // the size_id match.
            List<Expression<Func<t_bd_item_barcode, bool>>> whereExpressionList = base.CreateQueryEntityWhereExpression(data);
            if (data != null && data["size_id"] != null)
            {
                string sizeId = data["size_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(sizeId))
                {
                    whereExpressionList.Add(t => t.size_id == sizeId);
                }
            }
            return whereExpressionList;
        }

        public QueryListResponseDTO<ItemBarcodeDetailDTO> LoadItemBarcodes([FromBody]JObject data)
        {
            var itemAS = BaseAS as ItemBarcodeAppService;
            string itemNo = data["item_no"].ToObject<string>();
            // A blank or whitespace-only style number returns a failure without calling the
            // service.
            if (string.IsNullOrWhiteSpace(itemNo))
            {
                return new QueryListResponseDTO<ItemBarcodeDetailDTO> { success = false, message = "款号不存在！" };
            }
            // isApp is true only when type equals "app" ignoring case under the current culture:
            // "APP" gives true, while "web" or a missing type gives false.
            bool isApp = data["type"] != null && !string.IsNullOrEmpty(data["type"].ToObject<string>()) &&
                         data["type"].ToObject<string>().Equals("app", StringComparison.CurrentCultureIgnoreCase);
            var itemBarcodeList = itemAS.LoadItemBarcodes(itemNo,isApp);
            return new QueryListResponseDTO<ItemBarcodeDetailDTO> { success = true, data = itemBarcodeList };
        }

        /// <summary>
        /// 修改子码
        /// </summary>
        /// <param name="data">itemList为以_隔开的字符串数组,例如['1_1','2_2'],格式为:id_子码</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO SaveEditBarcodeLog([FromBody]JObject data)
        {
            // result and msg are shared by every step; each later check runs only while result is
            // still true, and msg ends up in the response.
            bool result = true;
            string msg = "";
            List<t_sys_operator_log> operList = new List<t_sys_operator_log>();
            var itemAS = BaseAS as ItemBarcodeAppService;
            try
            {
                //检查子码编辑功能是否开启
                if (!itemAS.IsEnableEditBarcode())
                {
                    result = false;
                    msg = "子码编辑功能未开启！";
                }

                //检查条码是否重复
                List<string> idList = data["itemList"].ToObject<List<string>>();
                string itemNo = data["item_no"].ToObject<string>();
                var idLists = new List<string>();
                var newBarCodes = new List<string>();
                if (result)
                {
                    foreach (string item in idList)
                    {
                        // Only entries that split into exactly two parts are used: "1_A" gives id
                        // "1" and barcode "A", while "1_A_B" or "1" are skipped without error.
                        string[] items = item.Split(new[] { '_' });
                        if (items.Length == 2)
                        {
                            var id = items[0];
                            var newBarCode = items[1];
                            // One log row is built per valid entry, with the id in memo and the
                            // new barcode in modify_values; the rows are saved only if every check
                            // passes.
                            t_sys_operator_log o = new t_sys_operator_log();
                            o.oper_date = DateTime.Now;
                            o.oper_id = CurrentOperId;
                            o.trans_no = "";
                            o.computer_name = "";
                            o.branch_no = "";
                            o.description = string.Format("修改商品[{0}]的子码", itemNo);
                            o.memo = id;
                            o.modify_type = "U";
                            o.modify_values = newBarCode;
                            o.table_name = "t_bd_item_barcode";
                            operList.Add(o);

                            idLists.Add(id);
                            // Duplicates are detected within this request only: for
                            // ['1_A','2_B','3_A'] the third entry sets msg to "子码A重复" and result
                            // to false, and the loop keeps going.
                            if (newBarCodes.Contains(newBarCode))
                            {
                                result = false;
                                msg = string.Format("子码{0}重复", newBarCode);
                            }
                            else
                            {
                                newBarCodes.Add(newBarCode);
                            }
                        }
                    }
                }

                // CheckEditBarcode assigns msg through its out parameter, so its text replaces any
                // earlier message even on success; CheckBusinessForBarCode below does the same,
                // but checks the affected ids rather than the new barcodes.
                if (result && !itemAS.CheckEditBarcode(newBarCodes, out msg))
                {
                    result = false;
                }

                //子码是否已经被使用
                if (result && !itemAS.CheckBusinessForBarCode(idLists, out msg))
                {
                    result = false;
                }

                // Barcodes are saved before the log is written, and idLists and newBarCodes are in
                // matching order here because a duplicate would already have stopped the chain.
                if (result)
                {
                    itemAS.SaveEditBarcode(itemNo, idLists, newBarCodes);
                }

                //操作日志
                if (result && operList.Count > 0)
                {
                    itemAS.SaveEditBarcodeLog(operList);
                    result = true;
                }

            }
            catch (Exception)
            {
                // An exception only clears the flag; msg keeps whatever it last held, so the
                // response may carry an earlier check's text or an empty message.
                result = false;
            }

            return new BaseResponseDTO() { success = result, message = msg };
        }

        [HttpPost]
        public QueryOneResponseDTO<IList<string>> GetUsedBarcodes([FromBody]JObject data)
        {
            string itemNo = data["item_no"].ToObject<string>();
            // An empty item_no is refused before the service is called; otherwise the service's
            // list is returned unchanged in data.
            if (string.IsNullOrEmpty(itemNo))
            {
                return new QueryOneResponseDTO<IList<string>> { success = false, message = "请输入商品款号" };
            }

            ItemBarcodeAppService barcodeAS = BaseAS as ItemBarcodeAppService;
            var usedBarcodes = barcodeAS.GetUsedBarcodes(itemNo);
            return new QueryOneResponseDTO<IList<string>> { success = true, data = usedBarcodes };
        }
    }
}
