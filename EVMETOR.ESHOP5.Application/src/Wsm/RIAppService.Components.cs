/*
 * Extends RIAppService with helpers for warehouse sheets. Two methods look up which detail items
 * are flagged in t_bd_item_info, put their numbers in a message in err, and run a stored procedure
 * with the sheet number. Both return true whether or not anything was flagged. Another method maps
 * a sort key to an ordering expression, and the last lists the master columns returned for stop
 * updates.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService : BaseFSBusinessAppService<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO,
        BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        #region 扩展
        /// <summary>
        /// 捆绑商品转成成分入库
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            // Duplicate item numbers do no harm here, because the list is only used as a Contains
            // filter.
            var itemNos = details.Select(e => e.item_no).ToList();
            // Only items whose combine_sta is "1" are selected. The query runs when ToList is
            // called on the next line.
            var itemCombineInfos = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            List<string> item_nos = itemCombineInfos.ToList();
            // When no detail item is flagged, err is left unchanged and the procedure is not run.
            if (item_nos != null && item_nos.Count > 0)
            {
                string itemNoStr = "";
                foreach (string itemNo in item_nos)
                {
                    // For example, items A and B build "A,B,", and the Trim below turns this into
                    // "A,B".
                    itemNoStr += itemNo + ",";
                }
                if (!string.IsNullOrEmpty(itemNoStr))
                {
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品入库!", itemNoStr.Trim(new char[] { ',' }));
                }
                SqlParameter[] sqlParams =
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                };
                // master.sheet_no must not be null, or Trim throws. The trimmed value is sent as a
                // VarChar(20) parameter.
                sqlParams[0].Value = master.sheet_no.Trim();
                // Exceptions from the procedure are not caught here, so they reach the caller
                // instead of a false return.
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no", sqlParams);
            }
            return true;
        }

        protected override Expression<Func<t_wm_sheet_master, object>> CreateOrderByExpressionByVoucher(string sort)
        {
            Expression<Func<t_wm_sheet_master, object>> orderBy = null;
            // A null or empty sort returns null. Any unrecognised key falls back to ordering by
            // sheet_no.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "order_status":
                        orderBy = e => e.order_status;
                        break;
                    case "work_date":
                        // Unlike the other cases, work_date is wrapped in an anonymous object
                        // rather than returned directly.
                        orderBy = e => new { e.work_date };
                        break;
                    case "cust_name":
                        // The cust_name key orders by the supcust_no column, not by a name.
                        orderBy = e => e.supcust_no;
                        break;
                    case "memo":
                        orderBy = e => e.memo;
                        break;
                    default:
                        orderBy = e => e.sheet_no;
                        break;
                }
            }
            return orderBy;
        }

        /// <summary>
        /// 自动加工转成成分出库
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public bool AutoProcessToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // Same steps as CombineStaToComponent, except items are selected by combine_sta "P"
            // and a different procedure is called.
            var itemCombineInfos = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            List<string> item_nos = itemCombineInfos.ToList();
            if (item_nos != null && item_nos.Count > 0)
            {
                string itemNoStr = "";
                foreach (string itemNo in item_nos)
                {
                    itemNoStr += itemNo + ",";
                }
                if (!string.IsNullOrEmpty(itemNoStr))
                {
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品出库!", itemNoStr.Trim(new char[] { ',' }));
                }
                SqlParameter[] sqlParams =
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20),
                };
                sqlParams[0].Value = master.sheet_no.Trim();
                // The second procedure argument is always passed as an empty string.
                sqlParams[1].Value = "";
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_autoprocess_combitem @sheet_no,@tempsheet_no", sqlParams);
            }
            return true;
        }
        #endregion

        /// <summary>  
        /// 返回主档终止字段
        /// </summary>  
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            // A new list is built on each call, holding order_status, modified_date and
            // modified_id.
            var uppedProperties = new List<Expression<Func<t_wm_sheet_master, object>>>();
            uppedProperties.Add(e => e.order_status);
            uppedProperties.Add(e => e.modified_date);
            uppedProperties.Add(e => e.modified_id);

            return uppedProperties;
        }

    }
}
