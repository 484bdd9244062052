/*
 * Serves lookups of supplier areas, production places and a settlement supplier, turning
 * repository rows into DTOs with trimmed codes and names. The two list queries build a list of
 * predicate expressions and pass it to the shared repository with a sort key and optional paging.
 * They get the total back through an out parameter. The supplier lookup narrows the supplier
 * service's rows by sale way, by the operator's granted item classes and by supplier flag. It
 * checks frozen capital for a single match and reports the outcome as a numeric return plus a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        #region QuerySupAreas 查询供应商区域
        /// <summary>
        /// 查询供应商区域列表
        /// </summary>
        /// <param name="query">查询关键字,可选参数</param>
        /// <param name="pageIndex">当前页码,可选参数</param>
        /// <param name="pageSize">每页数量,可选参数</param>
        /// <param name="total">总数量,如果没有分页参数此参数不返回具体值</param>
        /// <returns></returns>
        public List<BranchAreaDTO> QuerySupAreas(string query, int? pageIndex, int? pageSize, out int total)
        {
            // The repository receives all predicates in the list together. The flag condition
            // keeps only supplier class rows, and the keyword condition is added only when query
            // has non-blank text. query must not be null, since Trim is called on it.
            var where = new List<System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>>>();
            where.Add(e => e.supcust_flag == "S");
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                where.Add(p => p.supcust_clsno.Contains(query.Trim()) || p.supcust_clsname.Contains(query.Trim()));
            }
            // Class code is the sort key; pageIndex and pageSize pass straight through for
            // optional paging.
            var temp = base.Repository.Query(where, e => e.supcust_clsno, true, pageIndex, pageSize, out total);

            // Both code and name are trimmed before being returned, so callers get values without
            // surrounding spaces.
            return temp.Select(t => new BranchAreaDTO() { id = t.supcust_clsno.Trim(), name = t.supcust_clsname.Trim() }).ToList();
        }

        #endregion

        #region QueryPlaceById 根据产地编码查询产地
        /// <summary>
        /// 根据产地编码查询产地
        /// </summary>
        /// <param name="id">产地编码</param>
        /// <returns></returns>
        public List<BranchAreaDTO> QueryPlaceById(bool isArea, string areaNo, string id)
        {
            // A blank id yields null rather than an empty list, so callers must check for null; a
            // null id throws at Trim.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            // Contains makes this a partial match: id "01" also returns places "010" and "101", so
            // the list can hold several entries.
            var temp = base.Repository.Query<t_bd_item_place, string>(e => e.place_no.Contains(id.Trim()), e => e.place_no, true);
            var result = temp.OrderBy(b => b.place_no).Select(b => new BranchAreaDTO() { id = b.place_no.Trim(), name = b.place_name.Trim(), }).ToList();

            return result;
        }
        #endregion

        #region QueryPlaces 查询产地
        /// <summary>
        /// 查询产地
        /// </summary>
        /// <param name="query">查询关键字,可选参数</param>
        /// <param name="pageIndex">当前页码,可选参数</param>
        /// <param name="pageSize">每页数量,可选参数</param>
        /// <param name="total">总数量,如果没有分页参数此参数不返回具体值</param>
        /// <returns></returns>
        public List<BranchAreaDTO> QueryPlaces(string query, int? pageIndex, int? pageSize, out int total)
        {
            var where = new List<System.Linq.Expressions.Expression<Func<t_bd_item_place, bool>>>();
            where.Add(e => true);
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                where.Add(p => p.place_no.Contains(query.Trim()) || p.place_name.Contains(query.Trim()));
            }

            var temp = base.Repository.Query(where, e => e.place_no, true, pageIndex, pageSize, out total);

            return temp.Select(t => new BranchAreaDTO() { id = t.place_no.Trim(), name = t.place_name.Trim() }).ToList();
        }
        #endregion

        public int QueryBalanceSupplyById(string id, string saleWay, string balanceFlag, string currentBranchNo, string isProjectRole, string isSupermarketMode, string operId, out SupplyDTO supDTO, ref string msg)
        {

            // Returns 0 when no usable supplier is found (msg is set except for a blank id) and 1
            // once supDTO is filled; every return of 0 leaves supDTO null.
            supDTO = null;
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return 0;
            }
            var suppliesInfos = _supSrv.GetSupplies(id);
            // With saleWay "A", rows whose sale_way is exactly "C" are dropped first, then only
            // rows containing "A" remain, so "AB" survives. With saleWay "C" the first step is
            // skipped and only rows containing "C" are kept.
            if (!string.IsNullOrEmpty(saleWay.Trim()))
            {
                if (saleWay.Trim() != "C")
                {
                    suppliesInfos = suppliesInfos.Where(e => !e.sale_way.Equals("C")).ToList();
                }
                suppliesInfos = suppliesInfos.Where(e => e.sale_way.Contains(saleWay.Trim())).ToList();
            }
            // Operators without a role row get no narrowing here.
            if (isSupermarketMode == "1" && isProjectRole == "1")//如果是超市模式且为项目角色，则需要同时特批的商品分类对应的供应商，而非全部供应商
            {
                var operModel = Repository.t_sys_oper_roles.Where(e => e.oper_id == operId).FirstOrDefault();
                if (operModel != null)
                {
                    // These are the granted item-class codes: rows of data type "0" with grant
                    // "1", trimmed for comparison.
                    var temp = Repository.t_sys_oper_data_grant.Where(e => e.oper_id == operId
                        && e.data_type == "0"
                        && e.data_grant == "1").Select(t => t.data_no.Trim()).ToList();
                    var supInfos = Repository.t_bd_supcust_info.ToList();
                    var suoIDList = new List<string>();
                    // item_cls_no holds '|'-separated class codes, and the segments are compared
                    // untrimmed. A supplier qualifies when any segment equals a granted code, e.g.
                    // "01|05" with grant "05", and each supplier number is added once.
                    foreach (var pt in supInfos)
                    {
                        if (!string.IsNullOrEmpty(pt.item_cls_no))
                        {
                            var artCls = pt.item_cls_no.Split('|').ToList();
                            foreach (var sip in artCls)
                            {
                                if (temp.Contains(sip) && !suoIDList.Contains(pt.supcust_no))
                                {
                                    suoIDList.Add(pt.supcust_no);
                                }
                            }
                        }
                    }
                    suppliesInfos = suppliesInfos.Where(e => suoIDList.Contains(e.supcust_no)).ToList();
                }
            }
            // The not-found message is set before the flag filter, so a supplier that exists but
            // is not flagged "S" gets the later no-match message instead.
            if (suppliesInfos == null || suppliesInfos.Count == 0)
            {
                msg = string.Format("供应商【{0}】不存在！", id);
                return 0;
            }
            suppliesInfos = suppliesInfos.Where(e => e.supcust_flag == "S").ToList();
            if (suppliesInfos.Count == 1)
            {
                var model = suppliesInfos.First();
                // Frozen capital is checked only when exactly one supplier remains and the trimmed
                // balanceFlag is not "ALL"; passing "ALL" skips the check.
                if (string.IsNullOrEmpty(balanceFlag) || string.IsNullOrWhiteSpace(balanceFlag.Trim()) || balanceFlag.Trim() != "ALL")//不包含冻结账款禁止发生业务的检查
                {
                    if (_supSrv.CheckIsFrozenCapital(model))
                    {
                        msg = string.Format("供应商【{0}】已被冻结账款，禁止发生任何业务！", model.supcust_no);
                        return 0;
                    }
                }
            }
            if (suppliesInfos.Count == 0)
            {
                msg = "没有符合条件的供应商！";
                return 0;
            }
            if (currentBranchNo != "" && currentBranchNo != "0000")
            {
                var branchCount = Repository.t_bd_branch_info.Where(e => e.isSupVisible == "1" && e.branch_no == currentBranchNo).ToList().Count;

            }
            // The DTO is created only after at least one "S"-flagged supplier has survived all
            // filters.
            supDTO = new SupplyDTO();

            if (suppliesInfos.Count == 1)
            {
                var model = suppliesInfos.First();
                supDTO.id = model.supcust_no;
                supDTO.name = model.sup_name;
                supDTO.pay_flag = model.pay_flag;
                supDTO.check_out_flag = model.check_out_flag;
                supDTO.check_out_date = model.check_out_date;
                supDTO.check_out_day = model.check_out_day;
                supDTO.sup_addr = model.sup_addr;
                supDTO.sup_tax_no = model.sup_tax_no;
                supDTO.sup_acct_back = model.sup_acct_back;
                supDTO.sup_acct_no = model.sup_acct_no;
                supDTO.sup_tel = model.sup_tel;
                supDTO.sup_fax = model.sup_fax;
                // pay_way comes from the other2 column; DealRelativeSupplyInfo then receives the
                // same row and the partly filled DTO.
                supDTO.pay_way = model.other2;
                supDTO.backup_amt = model.backup_amt;
                DealRelativeSupplyInfo(model, supDTO);

                return 1;
            }
            else
            {
                // With several matches the first row in list order is used, and the frozen-capital
                // check above does not run for it.
                var model = suppliesInfos.FirstOrDefault(e => e.supcust_flag == "S");//默认用第一个
                if (model != null)
                {
                    supDTO.id = model.supcust_no;
                    supDTO.name = model.sup_name;
                    supDTO.pay_flag = model.pay_flag;
                    supDTO.check_out_flag = model.check_out_flag;
                    supDTO.check_out_date = model.check_out_date;
                    supDTO.check_out_day = model.check_out_day;
                    supDTO.sup_addr = model.sup_addr;
                    supDTO.sup_tax_no = model.sup_tax_no;
                    supDTO.sup_acct_back = model.sup_acct_back;
                    supDTO.sup_acct_no = model.sup_acct_no;
                    supDTO.sup_tel = model.sup_tel;
                    supDTO.sup_fax = model.sup_fax;
                    supDTO.pay_way = model.other2;
                    supDTO.backup_amt = model.backup_amt;
                    DealRelativeSupplyInfo(model, supDTO);
                    return 1;
                }
                return suppliesInfos.Count;
            }
        }
    }
}
