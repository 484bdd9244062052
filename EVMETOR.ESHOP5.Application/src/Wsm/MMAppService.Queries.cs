/*
 * Queries and checks for warehouse sheets, all through the shared Repository. When a sheet holds
 * bundle items, the sheet is handed to a stored procedure that turns them into component items,
 * and a notice is left in err. Item status is judged by sale_flag: items flagged "1" or "2" are
 * filtered out of base queries and listed in a message. A supplier or customer counts as not
 * frozen only when its pay_flag is "0". GetDetails pages the sheet's detail rows, loads their
 * extension rows by flow_id, binds both into DTOs per branch, then sorts them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService : BaseBusinessAppService<MMMasterDTO, MMDetailDTO, MMOrderDTO, MMItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
    
        #region 转换捆绑商品
        /// <summary>
        /// 如果存在捆绑商品,则转换成商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details,ref string err)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // Deferred query, so it runs on each ToList below; bundle items are those with
            // combine_sta "1".
            var itemNoes = from i in Repository.t_bd_item_info
                        where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                        select i.item_no;

            // Only when at least one bundle item exists is err set and the procedure run;
            // otherwise err keeps whatever the caller passed in.
            if (itemNoes!=null && itemNoes.ToList().Count > 0)
            {
                string hanlItemNoes = "";

                foreach (string itemNo in itemNoes.ToList())
                {
                    // Builds a comma list, e.g. items A and B give "A,B,", and the Trim below
                    // turns it into "A,B".
                    hanlItemNoes = hanlItemNoes + itemNo + ",";
                }
                if (!string.IsNullOrEmpty(hanlItemNoes))
                {
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品入库!", hanlItemNoes.Trim(new char[] { ',' }));

                    // trans_no "SO" changes the notice from inbound wording to outbound wording.
                    if (master.trans_no == "SO")
                    {
                        err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", hanlItemNoes.Trim(new char[] { ',' }));
                    }
                }

                // The procedure gets only the trimmed sheet number (VarChar 20) and an empty temp
                // sheet number, so it works on the sheet's stored rows, not on the details list
                // passed in.
                SqlParameter[] para2 = new SqlParameter[]{
                  new SqlParameter("@sheet_no",SqlDbType.VarChar,20)
                    ,new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)

                };
                para2[0].Value = master.sheet_no.Trim();
                para2[1].Value=string.Empty;
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no,@tempsheet_no", para2);

                // Both paths return true; callers can learn of a conversion only through err.
                return true;
            }
            return true;
        }

        #endregion

        #region 只挑选可销售的商品信息（不是停售或报废的商品信息）
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> list = new List<Expression<Func<InnerItemInfo, bool>>>();
            // Keeps items whose sale_flag is neither "1" nor "2"; a null sale_flag also passes.
            list.Add((t => t.sale_flag != "1" && t.sale_flag != "2"));
            return list;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            msg = string.Empty;
            // Selects exactly the items the base filter excludes.
            var itemsone = items.Where(e => e.sale_flag.Equals("1") || e.sale_flag.Equals("2"));

            var all = itemsone.ToList();

            if (all.Count > 0)
            {
                string item_no_jies = string.Empty;
                string item_no_taos = string.Empty;
                foreach (var one in all)
                {
                    if (one.sale_flag == "1")
                    {
                        if (string.IsNullOrWhiteSpace(item_no_jies))
                        {
                            // The prefix starts with an HTML line break so each group shows on its
                            // own line.
                            item_no_jies = @"<br>已停售：";
                        }
                        item_no_jies += string.Format("{0},", one.item_no);
                    }else if (one.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(item_no_taos))
                        {
                            item_no_taos = @"<br>已淘汰：";
                        }
                        item_no_taos += string.Format("{0},", one.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(item_no_jies))
                {
                    // Drops the trailing comma before the full stop is added.
                    item_no_jies = item_no_jies.Substring(0, item_no_jies.Length - 1);
                    msg += item_no_jies + "。"; ;
                }
                if (!string.IsNullOrWhiteSpace(item_no_taos))
                {
                    item_no_taos = item_no_taos.Substring(0, item_no_taos.Length - 1);
                    msg += item_no_taos + "。"; ;
                }
               
            }
            // Always returns true; problems are reported only through msg, e.g. A and B flagged
            // "1" and C flagged "2" give "<br>已停售：A,B。<br>已淘汰：C。", and no flagged items leave msg
            // empty.
            return true;
        }

        #endregion

        /// <summary>
        /// 可引用的微订单，同批发订单的引用列表
        /// </summary>
        public List<object> QuerySheetNoListForWO(string transNo, string tradeType, string query, string branchNo,
            int? pageIndex, int? pageSize, ref int total)
        {
            // Delegates to a new SOAppService, so the list matches the wholesale order reference
            // list.
            return new SOAppService().QuerySheetNoListForWO(transNo, tradeType, query, branchNo, pageIndex, pageSize, ref total);
        }

        #region 收货或二验供应商是否是冻结账款
        public bool isNotFrozenMoney(string supcustId,bool isSupply)
        {
            // isSupply picks supplier rows (flag "S"), otherwise customer rows (flag "C"); numbers
            // are compared after trimming both sides.
            if (isSupply)
            {
                var result = from o
                in Repository.t_bd_supcust_info
                             where (o.supcust_flag == "S" && o.supcust_no.Trim() == supcustId.Trim())
                             select o;
                t_bd_supcust_info enreturn = result.FirstOrDefault();

                // An unknown number returns false, the same as a frozen account.
                if (enreturn != null && enreturn.pay_flag == "0")
                {
                    return true; 
                }
            }else
            {
                var result = from o
                 in Repository.t_bd_supcust_info
                             where (o.supcust_flag == "C" && o.supcust_no.Trim() == supcustId.Trim())
                             select o;
                t_bd_supcust_info enreturn = result.FirstOrDefault();

                if (enreturn != null && enreturn.pay_flag == "0")
                {
                    return true;
                }
            }
            
            return false;
        }
        #endregion

        public List<MMDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            // pageIndex and pageSize are nullable; a null compares false here, so null passes
            // these checks.
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            //商品所有明细DTO
            List<MMDetailDTO> mmList = new List<MMDetailDTO>();

            //查询单据明细表
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);

            //查询商品明细扩展表
            var extensionDetails = GetExtensionDetails(details);

            //获取绑定扩展属性后的商品明细DTO
            var bindDtos = BindDetailDtos(details, extensionDetails, branchNo);

            if (bindDtos != null && bindDtos.Any())
                mmList.AddRange(bindDtos);

            // The sorter is curried, taking sort first and then asc.
            mmList = OrderByDetailDTOList(mmList).Invoke(sort).Invoke(asc);

            return mmList;
        }

        private IQueryable<t_wm_sheet_detail_extension> GetExtensionDetails(IQueryable<t_wm_sheet_detail> details)
        {
            // Stays an IQueryable built on the details query, so nothing runs until BindDetailDtos
            // enumerates it.
            return Repository.t_wm_sheet_detail_extension
                .Where(u => details.Select(n => n.flow_id).Contains(u.flow_id));
        }

      

    }
}
