/*
 * Looks up fee codes and item lists for selection pickers. Customer fees come from
 * t_bd_payment_info rows with pay_flag "4", excluding pay_way "YS" and "YF". Branch fees come from
 * t_bd_base_code rows with type_no "IN". Each fee source has a by-code lookup, which matches by
 * prefix and fills its output DTO only on a single hit, and a paged search that builds a condition
 * list for Repository.Query. LoadSelectItems picks an item query by type, then either caps it at a
 * configured size or pages it, and projects the rows to ItemDTO.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        #region 费用方式
        /// <summary>
        /// Returns how many codes start with pay_way, and sets pDto only when exactly one matches.
        /// A caller can therefore tell a unique hit (1) from an ambiguous prefix (for example 3,
        /// with pDto null) or a miss (0, with msg set).
        /// </summary>
        public int QueryCustomerCostWayById(string pay_way, out CustomerCostDTO pDto, ref string msg)
        {
            pDto = null;
            // Blank or whitespace-only input returns 0 without setting msg, unlike a miss on a
            // non-blank prefix.
            if (String.IsNullOrEmpty(pay_way.Trim()))
                return 0;
            // The trimmed value is used only for the blank check; the prefix match uses pay_way as
            // passed.
            var list = this.Repository.t_bd_payment_info.Where(t => t.pay_flag == "4" && t.pay_way != "YS" && t.pay_way != "YF" && t.pay_way.StartsWith(pay_way)).ToList();
            int returnInt = 0;
            if (list.Any())
            {
                returnInt = list.Count();
                if (returnInt == 1)
                {
                    var item = list.FirstOrDefault();
                    // sub_amt starts at 0 and remark starts empty, so only the code and name come
                    // from the matched row.
                    pDto = new CustomerCostDTO()
                    {
                        charge_no = item.pay_way,
                        charge_name = item.pay_name,
                        sub_amt = 0,
                        remark = "",
                    };
                }
            }
            else
            {
                msg = "该费用代码不存在！";
                returnInt = 0;
            }
            return returnInt;
        }
        public List<CustomerCostDTO> QueryCustomerCostWay(string query,int? pageIndex, int? pageSize, out int total)
        {
            // Conditions are collected as expression trees and handed to Repository.Query; the
            // first three repeat the fixed filter used by the by-code lookup.
            List<System.Linq.Expressions.Expression<Func<t_bd_payment_info, bool>>> conditions = new List<System.Linq.Expressions.Expression<Func<t_bd_payment_info, bool>>>();
            conditions.Add(e => e.pay_way != "YS");
            conditions.Add(e => e.pay_way != "YF");
            conditions.Add(e => e.pay_flag == "4");
            if (!String.IsNullOrEmpty(query.Trim()))
                conditions.Add(e => e.pay_way.Contains(query.Trim()) || e.pay_name.Contains(query.Trim()));
            // total comes from Repository.Query; the rows it returns are then ordered by pay_way
            // before mapping to charge_no and charge_name.
            var list = Repository.Query(conditions, e => e.pay_name, false, pageIndex, pageSize, out total)
               .OrderBy(t => t.pay_way).Select(t => new CustomerCostDTO() { charge_no = t.pay_way, charge_name = t.pay_name }).ToList();
            return list;
        }

        /// <summary>
        /// Same contract as QueryCustomerCostWayById, over base codes of type "IN": the match count
        /// is returned, pDto is set only on a single match, and msg is set only on no match.
        /// </summary>
        public int QueryBranchCostWayById(string code_id, out BranchCostDTO pDto, ref string msg)
        {
            pDto = null;
            if (String.IsNullOrEmpty(code_id.Trim()))
                return 0;
            var list = this.Repository.t_bd_base_code.Where(t => t.type_no == "IN" && t.code_id.StartsWith(code_id)).ToList();
            int returnInt = 0;
            if (list.Any())
            {
                returnInt = list.Count();
                if (returnInt == 1)
                {
                    var item = list.FirstOrDefault();
                    // code_name is copied into dfgdfg, and remark starts empty.
                    pDto = new BranchCostDTO()
                    {
                        fee_code = item.code_id,
                        dfgdfg = item.code_name,
                        remark = "",
                    };
                }
            }
            else
            {
                msg = "该费用代码不存在！";
                returnInt = 0;
            }
            return returnInt;
        }
        /// <summary>
        /// Branch counterpart of QueryCustomerCostWay, filtered by type_no "IN" and mapped into
        /// fee_code and dfgdfg.
        /// </summary>
        public List<BranchCostDTO> QueryBranchCostWay(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_base_code, bool>>> conditions = new List<System.Linq.Expressions.Expression<Func<t_bd_base_code, bool>>>();
            conditions.Add(e => e.type_no == "IN");
            if (!String.IsNullOrEmpty(query.Trim()))
                conditions.Add(e => e.code_id.Contains(query.Trim()) || e.code_name.Contains(query.Trim()));
            var list = Repository.Query(conditions, e => e.code_name, false, pageIndex, pageSize, out total)
               .OrderBy(t => t.code_id).Select(t => new BranchCostDTO() { fee_code = t.code_id, dfgdfg = t.code_name }).ToList();
            return list;
        }
        #endregion
        #region 选择信息
        /// <summary>
        /// 加载选择项
        /// </summary>
        /// <param name="type">cls类别，brand品牌，supply供应商，item货号</param>
        /// <param name="id"></param>
        /// <param name="dicQueryParams">查询条件determineINItem，determineIsNeedLead</param>
        /// <returns></returns>
        public virtual List<ItemDTO> LoadSelectItems(string type, string id, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<ItemDTO> values = new List<ItemDTO>();
            total = 0;
            IQueryable<t_bd_item_info> query = null;
            // Any type other than the four listed leaves query null.
            switch (type)
            {
                case "cls":
                    //根据类别获取货号
                    query = GetItemsByClsNo(id, dicQueryParams, currentOperId, currentBranchNo);//valueId类别id
                    break;
                case "brand":
                    //根据品牌获取货号
                    query = GetItemsByBrandNo(id, dicQueryParams, currentOperId, currentBranchNo);//valueId品牌id
                    break;
                case "supply":
                    //根据供应商获取货号
                    query = GetItemsBySupplyNo(id, dicQueryParams, currentOperId, currentBranchNo);//valueId供应商id
                    break;
                case "item":
                    //根据货号获取货号
                    query = GetItemsByItemNo(id, dicQueryParams, currentOperId, currentBranchNo);//valueId货号
                    break;
            }

            // Without both paging values, the list is capped at 200 by default, or at the
            // pop_pagesize_set system value when it parses as an integer. For example, "50" gives
            // 50, while a non-numeric value keeps 200.
            if (pageIndex == null || pageSize == null)
            {
                //默认取200个
                int result = 200;
                int configured;
                if (int.TryParse(_sysSet.GetSystemValByVarId("pop_pagesize_set", null), out configured))
                    result = configured;
                query = query.OrderBy(i => i.item_no).Take(result);
            }

            IQueryable<t_bd_item_info> result_query = query;
            //进行分页处理
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                //总条数
                total = query.Count();

                // Pages are 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes rows
                // 41–60, ordered by item_no.
                result_query = query.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                 
            }

            //转换成dto返回
            var dtolist = result_query.Select(i => new ItemDTO
            {
                item_no = i.item_no, item_name = i.item_name,
                item_subno = i.item_subno,item_size = i.item_size,
                item_rem=i.item_rem,item_supcust = i.item_supcust,
                sale_price =i.sale_price,product_area=i.product_area
            }).ToList();

            // When the call is unpaged, total is the number of rows returned, so it never exceeds
            // the cap set above.
            if ((pageIndex == null || pageSize == null))
            {
                total = dtolist != null ? dtolist.Count : 0;
            }

            if (dtolist != null && dtolist.Count > 0)
            {
                values.AddRange(dtolist);
            }

            return values;
        }
        #endregion
    }
}
