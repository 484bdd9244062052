/*
 * Turns a scanned barcode into one stock-check detail row for a warehouse. GetScanDetail maps the
 * barcode to an item number, runs the base item SQL for that warehouse, and keeps only main-item
 * rows. It can drop items that are inside a restricted date window, then validates the rest, fills
 * in prices and builds the detail DTO with the scanned quantity. It returns 1 with detailDTO set,
 * or 0 with msg explaining why not. GetInQueryableItems separately narrows the item view to given
 * codes.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.Common;
using System.Data.SqlClient;
#endregion

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        #region 串码扫描
        /// <summary>
        /// 获取商品内部视图
        /// </summary>
        /// <param name="stockNo">调出仓</param>
        /// <param name="curOperId">当前用户ID</param>
        /// <param name="lstItemNo">商品编号</param>
        /// <returns>商品内部视图对象</returns>
        protected IQueryable<InnerItemInfo> GetInQueryableItems(string stockNo, string curOperId, List<string> lstItemNo)
        {
            // Starts from every item visible to this warehouse and operator; with a null or empty
            // list, that whole set is returned unfiltered.
            var innerItems = GetAllQueryableItems(stockNo, curOperId);
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                // A code matches if it equals any of five item columns, so one entry can hit rows
                // by item number, sub-number, supplier code, remark or barcode.
                innerItems = innerItems.Where(i =>
                    lstItemNo.Contains(i.item_no) ||
                    lstItemNo.Contains(i.item_subno) ||
                    lstItemNo.Contains(i.item_supcust) ||
                    lstItemNo.Contains(i.item_rem) ||
                    lstItemNo.Contains(i.item_barcode));
            }
            return innerItems;
        }
        /// <summary>
        /// 根据串码获取明细数据
        /// </summary>
        /// <param name="stockNo">调出仓</param>
        /// <param name="itemBarcode">串码</param>
        /// <param name="count">要货数量</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="curOperId">当前登录ID</param>
        /// <param name="curBranchNo">当前登录门店</param>
        /// <param name="detailDTO">明细数据</param>
        /// <param name="msg">提示消息</param>
        /// <returns>商品数量</returns>
        public int GetScanDetail(string stockNo, string itemBarcode, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out CRDetailDTO detailDTO, ref string msg)
        {
            // Cleared first so that every return of 0 leaves the out parameter null.
            detailDTO = null;

            //根据商品内部码查询
            var prod = Repository.t_bd_item_barcode.FirstOrDefault(t => t.item_barcode == itemBarcode);
            if (prod == null || string.IsNullOrEmpty(prod.item_no))
            {
                msg = string.Format("扫描的子码【{0}】不存在！", itemBarcode);
                return 0;
            }
            // From here on only the resolved item number is used for lookup; the scanned barcode
            // is kept just for building the DTO.
            string itemNo = prod.item_no;

            // Filled but not read later in this method.
            List<string> lstItemNo = new List<string>();
            lstItemNo.Add(itemNo);
            //设置过滤类型
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType")
                ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            //设置精确查询商品
            dicQueryParams.Add("isItemExactMatch", true);

            List<SqlParameter> sqlParameters = new List<SqlParameter>() { 
                    new SqlParameter("@branchno",stockNo),                                                         
                    new SqlParameter("@itemno",itemNo),                                                         
                };
            List<InnerItemInfo> lstInnerItemInfo = new List<InnerItemInfo>();
            // The isItemExactMatch flag added just above goes into this call through the caller's
            // dictionary, so the caller sees the new key afterwards.
            var strSql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo,"Detail");  //获取基础查询sql
            lstInnerItemInfo = Repository.QueryReadUncommitted<InnerItemInfo>(strSql, sqlParameters.ToArray()).ToList();
            // Keeps only rows whose sub-number equals their item number, dropping sub-item
            // variants.
            lstInnerItemInfo = lstInnerItemInfo.Where(d => d.item_subno == d.item_no).ToList();

            //提货的串码操作验证
            if (lstInnerItemInfo.Count() == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                // A row survives if it has no restriction start date, or if its end date is before
                // today; an end date of yesterday passes, while one of today is still blocked.
                lstInnerItemInfo = lstInnerItemInfo.Where(d => d.no_cl_start_date == null || (d.no_cl_end_date != null && ((DateTime)d.no_cl_end_date).Date < System.DateTime.Now.Date)).ToList();
                if (lstInnerItemInfo.Count == 0)
                {
                    string filterItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + filterItemNoTypeDesc + "】,不允许" + filterItemNoTypeDesc + "发生业务！";
                    return 0;
                }
            }

            List<InnerItemInfo> validInnerItemInfos;
            // Rows that pass validation come back through the out list, and any message is written
            // into msg.
            ValidateItems(lstInnerItemInfo, itemNo, out validInnerItemInfos, ref msg);
            // If no valid row matches itemNo, item is null and the method falls through to the
            // not-found message below.
            var item = GetFirstItem(itemNo, validInnerItemInfos);
            if (item != null)
            {
                CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
                detailDTO = Convert2TDetailDTO(item, itemBarcode);
                // The quantity passed in is written as real_qty without checks, so a null count
                // gives a null quantity.
                detailDTO.real_qty = count;
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            msg = string.Format("商品【{0}】不存在！", itemNo);
            return 0;
        }
        #endregion
    }
}
