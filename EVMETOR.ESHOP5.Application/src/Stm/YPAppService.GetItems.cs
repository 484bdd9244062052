/*
 * Looks up stock items for a check-record sheet from a typed-in item code, in two overloads that
 * share one flow: query the candidates, apply the item-type filter, pass them through
 * ValidateItems, then collapse them with DistinctQueryableItems. The first overload builds a
 * composable query from GetLikeQueryableItems and the CreateOnItemEnterWhereExpr filters, and
 * yields at most one YPItemDTO. The second runs raw SQL from GetItemsByBaseWhereSQL with bound
 * parameters, and yields one DTO per batch row through Convert2ItemDTO2. Both return 0 when
 * nothing can be used, with msg possibly set, and otherwise a count, leaving the out value null
 * whenever the match is ambiguous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Quartz;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using BLL=EVMETOR.ISHOP4.BLL;
using MODEL=EVMETOR.ISHOP4.MODEL;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        /// <summary>
        /// 返回一个唯一存货
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out YPItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            // Missing keys fall back to defaults: fuzzy matching, a 200-row cap, and empty item
            // code and type filter.
            bool is_item_exact_match = queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"].TryBool() : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? queryParams["popPageSizeSet"].TryInt() : 200;
            var itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";

            var queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, is_item_exact_match);

            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = CreateOnItemEnterWhereExpr(queryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    // Each extra expression is chained with Where, so all of them must hold
                    // (logical AND).
                    queryableItems = queryableItems.Where(whereExpr);
                }
            }

            // Take is applied before ToList, so at most popPageSizeSet rows are loaded.
            List<InnerItemInfo> qtables = queryableItems.Take(popPageSizeSet).ToList();
            // The type filter runs only when exactly one row came back, so that one row can be
            // rejected with a message.
            if (qtables.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                // Contains here is a substring test on a string; for example, with
                // filterItemNoType "12", a row whose combine_sta is "1" or "2" is removed.
                qtables = qtables.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                if (qtables.Count == 0)
                {
                    string msg2 = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + msg2 + "】,不允许" + msg2 + "发生业务！";
                    return 0;
                }
            }
            List<InnerItemInfo> queryableItemDetails;
            // msg is passed by ref, so a 0 result from ValidateItems may come back with its text
            // already set.
            var qt = ValidateItems(qtables, itemNo, out queryableItemDetails, ref msg);
            if (qt == 0)
            {
                return 0;
            }
            List<DistinctInnerItemInfo> qt_details = DistinctQueryableItems(queryableItemDetails);
            var qt_distinct_count = qt_details.Count();
            // With zero or several distinct items, an exact hit on item_no, item_subno or item_rem
            // still selects one item.
            if (qt_distinct_count != 1)
            {
                var qt_temp = qt_details.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (qt_temp == null)
                {
                    if (!is_item_exact_match)
                    {
                        // In fuzzy mode the caller receives the candidate count, for example 3,
                        // and itemDTO stays null so a pick list can be shown.
                        return qt_distinct_count;
                    }
                    // Exact mode with no exact hit counts as not found.
                    return 0;
                }
                itemDTO = Convert2ItemDTO(qt_temp);
                return 1;
            }
            // Exactly one distinct item remains, so it is the result.
            var qt_result = qt_details.First();
            itemDTO = Convert2ItemDTO(qt_result);
            return 1;
        }

        /// <summary>
        /// 返回多个批次存货
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out List<YPItemDTO> itemDTO, ref string msg)
        {
            itemDTO = null;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            var requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            var discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            bool is_item_exact_match = queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"].TryBool() : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? queryParams["popPageSizeSet"].TryInt() : 200;

            if (!is_item_exact_match)
            {
                // Wraps the code for a LIKE match; for example, "123" becomes "%123%".
                itemNo = "%" + itemNo + "%";
            }

            // Values are bound as parameters rather than joined into the SQL text, and @branchno
            // carries stockNo.
            List<SqlParameter> sqlParams = new List<SqlParameter>(){
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",itemNo)
            };

            string sql = GetItemsByBaseWhereSQL(stockNo,queryParams, curOperId, curBranchNo,"Detail");


            // No row cap is applied to this query's result.
            List<InnerItemInfo> retRecords = Repository.QueryReadUncommitted<InnerItemInfo>(sql, sqlParams.ToArray()).ToList();
            //删除合并商品
            retRecords = retRecords.Where(i => i.combine_sta.Trim() != "1").ToList();//非“合并品”

            //根据存货属性过滤存货
            if (retRecords.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                // Same single-row type check as the single-item overload.
                retRecords = retRecords.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                if (retRecords.Count == 0)
                {
                    string msg2 = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + msg2 + "】,不允许" + msg2 + "发生业务！";
                    return 0;
                }
            }

            List<InnerItemInfo> queryableItemDetails;
            var qt = ValidateItems(retRecords, itemNo, out queryableItemDetails, ref msg);
            if (qt == 0)
            {
                return 0;
            }
            List<DistinctInnerItemInfo> qt_details = DistinctQueryableItems(queryableItemDetails);
            // Several distinct items means the code is ambiguous; the raw row count, not the
            // distinct count, is returned and itemDTO stays null.
            if (qt_details.Count > 1)
            {
                return retRecords.Count;
            }
            var qt_result = qt_details.First();
            // The single distinct item is expanded with all the retrieved rows, so one DTO can be
            // produced per batch record.
            itemDTO = Convert2ItemDTO2(qt_result, retRecords);
            // The count of batch DTOs is the return value, so 1 is not guaranteed here.
            return itemDTO.Count;
        }



    }
}
