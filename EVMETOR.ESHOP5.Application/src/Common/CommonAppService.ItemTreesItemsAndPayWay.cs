/*
 * Answers lookup queries for supplier classes and the suppliers under them, item class tree
 * levels, items for a PO sheet, and payment methods. Each method builds a query over the shared
 * Repository from the base service, filters it by flag values and the caller's arguments, and
 * projects entity rows into DTOs. Supplier and item class lookups return one tree level at a time,
 * keyed by a parent id, and the supplier query can also fetch the second level in the same call by
 * calling itself. Payment queries return a count beside the rows, for paging or for spotting a
 * code that matches more than one row.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Pur;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        #region 查询供应商分类
        /// <summary>
        /// Returns one tree level. With a non-empty Pid condition it returns the suppliers of that
        /// class. Otherwise it returns every supplier class, and secondList gets the suppliers of
        /// conditions["supcust_clsno"] when that names an existing class. The Pid key must always
        /// be present, and supcust_clsno must be present when Pid is empty, since the dictionary
        /// indexer throws on a missing key.
        /// </summary>
        public List<ItemSupplyDTO> QueryItemSupplies(string loginBranch, string CurrentOperId, bool IsAreaLogin, string supcustNo, bool isLeague, Dictionary<string, string> conditions,out List<ItemSupplyDTO> secondList)
        {
            secondList = new List<ItemSupplyDTO>();
            bool whole = false;
            BranchService bll = new BranchService();
            var branch = bll.GetBranchInfo(loginBranch);  //登陆公司
            if(branch!=null)
            {
                whole = branch.isSupVisible == "1" ? true : false;
            }
            var pid = conditions["Pid"];
            if (!string.IsNullOrEmpty(pid))
            {
                // Supplier rows carry flag "S"; the class filter below compares the untrimmed
                // column to pid, so pid must match the stored value exactly.
                var supRecords = base.Repository.Query<t_bd_supcust_info, String>(
                        e => e.supcust_flag == "S",
                        e => e.supcust_no, true);
                // A null, empty or whitespace supplier code applies no filter; otherwise only that
                // exact code is kept.
                if (!string.IsNullOrEmpty(supcustNo) && !string.IsNullOrWhiteSpace(supcustNo.Trim()))
                {
                    supRecords = supRecords.Where(i => i.supcust_no.Equals(supcustNo));
                }
                supRecords = supRecords.Where(i => i.supcust_clsno == pid && i.branch_grant == "0000");

                // ToList runs the query before the projection, so Trim and string.Format run in
                // memory; code S001 named Foo gives the label "[S001]Foo".
                var supList = supRecords.ToList().Select(s => new SupplyDTO
                {
                    id = s.supcust_no.Trim(),
                    name = string.Format("[{0}]{1}", s.supcust_no.Trim(), s.sup_name),
                    oper_id = s.oper_id,
                    oper_name = "",
                    sale_way = s.sale_way,
                    sale_way_name = "",
                    pay_flag = s.pay_flag,
                    check_out_flag = s.check_out_flag,
                    check_out_date = s.check_out_date,
                    check_out_day = s.check_out_day,
                    branch_no = s.branch_grant,
                    branch_name = "",
                    sup_rate = s.discount,
                    supcust_clsno = s.supcust_clsno,
                }).ToList();

                // The mapped list passes through SupCustGrant with the same conditions before it
                // is reduced to tree nodes.
                supList = SupCustGrant(conditions, supList);
                // pid holds the trimmed class number, the same form as the class node ids built
                // below.
                var rtn = supList.Select(s => new ItemSupplyDTO()
                {
                    id = s.id,
                    name = s.name,
                    pid = s.supcust_clsno.Trim(),
                }).ToList();
                return rtn;
            }
            // Without Pid the first level is every supplier class with flag "S", with trimmed ids
            // and "[clsno]name" labels.
            var cls = base.Repository.t_bd_supcust_cls.Where(s => s.supcust_flag == "S").ToList().Select(b => new ItemSupplyDTO
            {
                id = b.supcust_clsno.Trim(),
                name = string.Format("[{0}]{1}", b.supcust_clsno.Trim(), b.supcust_clsname),
            }).ToList();
            // s2 only takes the nested call's own secondList, which stays empty because that call
            // takes the Pid branch.
            List<ItemSupplyDTO> s2 = new List<ItemSupplyDTO>();
            //供应商分类ID不应该匹配供应商编码
            var supcust_clsno = conditions["supcust_clsno"];
            if (!string.IsNullOrEmpty(supcust_clsno))
            {
                // The code must equal a trimmed class id exactly; an unknown code leaves
                // secondList empty.
                if (cls.Exists(o => o.id == supcust_clsno))
                {
                    // Writing Pid into the caller's dictionary sends the nested call into the
                    // supplier branch, so it returns there without recursing further, and the
                    // caller sees the changed value afterwards. Example: supcust_clsno "01"
                    // returns all classes, plus the suppliers of class 01 in secondList.
                    conditions["Pid"] = supcust_clsno;
                    secondList = QueryItemSupplies(loginBranch, CurrentOperId, IsAreaLogin, supcustNo, isLeague, conditions, out s2);
                }
                
            }
            return cls;
        }

        #endregion

        #region 商品分类
        /// <summary>
        /// Returns the children of pid, or the top-level classes when pid is null or empty.
        /// </summary>
        public List<ItemClassDTO> QueryItemClasses(string pid, string curOperId)
        {
            var query = base.Repository.Query<t_bd_item_cls, String>(e => true, e => e.item_clsno, true);
            if (string.IsNullOrEmpty(pid))
            {
                // Top level means a parent that is null, blank after trimming, or the literal text
                // "NULL".
                query = query.Where(e => e.cls_parent == null || e.cls_parent.Trim() == "" || e.cls_parent.Trim() == "NULL");
                // With price data authorization on, an operator with no data rights at all sees no
                // top-level classes. One whose rights have no ItemCategory entry sees all of them;
                // otherwise only the listed class numbers remain.
                if (this._sysSet.UsePriceDataAuthorization())
                {
                    var authorityCategory = this._operGrant.GetDataRights(curOperId);
                    if (authorityCategory.Count > 0)
                    {
                        var rights = authorityCategory.FirstOrDefault(e => e.dataRightType == DataRightType.ItemCategory);
                        if (rights != null)
                        {
                            query = query.Where(e => rights.typeList.Contains(e.item_clsno));
                        }
                    }
                    else
                    {
                        query = query.Where(e => false);
                    }
                }
            }
            else
            {
                // Child lookups skip the authorization filter and compare cls_parent untrimmed.
                query = query.Where(e => e.cls_parent == pid);
            }
            var classes = query.ToList().Select(b => Convert(b)).ToList();
            return classes;
        }
        #endregion


        #region 商品目录
        /// <summary>
        /// Only sheet type "PO" is served; any other type returns null with total left at 0.
        /// </summary>
        public List<BaseItemDTO> QueryItems(string type, string id, string sheetType, Dictionary<string, object> dicQueryParams, string itemNo, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {

            IItemService service = null;
            total = 0;
            switch (sheetType)
            {
                case "PO":
                    service = new POItemService();
                    // The service sets total through ref and returns JObjects, which are
                    // deserialized into POItemDTO and returned as the base type.
                    List<JObject> rtn = service.GetItems(type, id, dicQueryParams, currentOperId, itemNo,
                           pageIndex, pageSize, ref total);
                    return rtn.Select(i => i.ToObject<POItemDTO>()).ToList<BaseItemDTO>();
            }
            return null;
        }

        #endregion



        #region 支付方式


        /// <summary>
        /// Returns the number of payment methods with pay_flag "2" and this exact code, and fills
        /// pDto only when that number is 1, so 0 or several matches both leave it null. A null
        /// pay_way throws at Trim; a blank one returns 0 without querying.
        /// </summary>
        public int QueryPayWayById(string pay_way, out PayWayDTO pDto, ref string msg)
        {
            pDto = null;
            if (String.IsNullOrEmpty(pay_way.Trim())) return 0;
            var rtn = (from pay in base.Repository.t_bd_payment_info
                       where pay.pay_flag == "2" && pay.pay_way == pay_way
                       select pay).ToList();
            var total = rtn.Count();
            if (total == 1)
            {
                t_bd_payment_info p = rtn.FirstOrDefault();
                pDto = new PayWayDTO() { pay_way = p.pay_way, pay_name = p.pay_name, rate = p.rate, pay_memo = p.pay_memo };
            }
            return total;
        }

        /// <summary>
        /// Filters payment methods with pay_flag "2" by code, upper-cased and trimmed, or by a name
        /// containing the trimmed text; an empty query lists all of them.
        /// </summary>
        public List<PayWayDTO> QueryPayWay(string query, int? pageIndex, int? pageSize, out int total)
        {
            var rtn = from t in base.Repository.t_bd_payment_info
                      where t.pay_flag == "2"
                      select t;
            if (!string.IsNullOrEmpty(query))
            {
                rtn = rtn.Where(t => t.pay_way.Equals(query.ToUpper().Trim()) ||
                         t.pay_name.Contains(query.Trim()));
            }
            IQueryable<PayWayDTO> rtn2 = rtn.OrderBy(t => t.pay_way)
                             .Select(t => new PayWayDTO
                             {
                                 pay_way = t.pay_way,
                                 pay_name = t.pay_name,
                                 pay_memo = t.pay_memo,
                                 rate = t.rate
                             });
            // total counts every match before paging.
            total = rtn2.Count();
            // A missing pageIndex means page 1, but a missing pageSize becomes 0, so Take(0)
            // yields an empty list while total is still set.
            int pi = (pageIndex == null) ? 1 : pageIndex.Value;
            int ps = (pageSize == null) ? 0 : pageSize.Value;
            // Example: pageIndex 3 and pageSize 20 skip 40 rows and take the next 20.
            var rtnList = rtn2.Skip((pi - 1) * ps).Take(ps);
            return rtnList.ToList();
        }

        #endregion


    }
}
