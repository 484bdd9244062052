using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共查询中控制器调用、各片段未含的成员
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 扣率显示：按两位小数，读不出数值时原样返回
        /// </summary>
        private string SysFormatRate(string rate)
        {
            decimal value;
            return decimal.TryParse((rate ?? "").Trim(), out value) ? value.ToString("0.00") : rate;
        }

        /// <summary>
        /// 按编号查询历史分店
        /// </summary>
        public List<BranchHisDTO> QueryBranchHisById(string id)
        {
            id = (id ?? "").Trim();
            return Repository.t_bd_branch_info_his.Where(e => e.branch_no == id).ToList()
                .Select(t => new BranchHisDTO { id = t.branch_no, name = t.branch_name }).ToList();
        }

        #region 供应商、客户
        /// <summary>
        /// 供应商（supcust_flag "S"）按类别前缀、编码或名称查询的条件
        /// </summary>
        private List<Expression<Func<t_bd_supcust_info, bool>>> SupcustWhere(string flag, string clsNo, string query)
        {
            var wheres = new List<Expression<Func<t_bd_supcust_info, bool>>> { e => e.supcust_flag == flag };
            clsNo = (clsNo ?? "").Trim();
            query = (query ?? "").Trim();
            if (clsNo != "")
            {
                wheres.Add(e => e.supcust_clsno.StartsWith(clsNo));
            }
            if (query != "")
            {
                wheres.Add(e => e.supcust_no.Contains(query) || e.sup_name.Contains(query));
            }
            return wheres;
        }

        private static SupplyDTO ToSupplyDTO(t_bd_supcust_info s)
        {
            return new SupplyDTO
            {
                id = s.supcust_no.Trim(),
                name = s.sup_name,
                oper_id = s.oper_id,
                sale_way = s.sale_way,
                supcust_clsno = s.supcust_clsno,
                pay_flag = s.pay_flag,
                check_out_flag = s.check_out_flag,
                check_out_date = s.check_out_date,
                check_out_day = s.check_out_day,
                sup_man = s.sup_man,
                sup_addr = s.sup_addr,
                sup_tel = s.sup_tel,
                pay_way = s.other2,
                backup_amt = s.backup_amt,
                branch_no = s.branch_grant,
                sup_rate = s.discount
            };
        }

        private static CustomerDTO ToCustomerDTO(t_bd_supcust_info c)
        {
            return new CustomerDTO
            {
                id = c.supcust_no.Trim(),
                name = c.sup_name,
                tel = c.sup_tel,
                check_out_flag = c.check_out_flag,
                check_out_date = c.check_out_date,
                check_out_day = c.check_out_day,
                credit_amt = c.credit_amt,
                pay_flag = c.pay_flag,
                oper_id = c.oper_id,
                discount = c.discount,
                sup_man = c.sup_man,
                sup_addr = c.sup_addr
            };
        }

        /// <summary>
        /// 查询供应商（status 非空时按冻结业务标记 frozen_flag 过滤），再按分店授权过滤（SupCustGrant）
        /// </summary>
        public List<SupplyDTO> QuerySupplies(string clsNo, string query, int? pageIndex, int? pageSize, string status, string currentBranchNo, ref int total, Dictionary<string, string> conditions)
        {
            var wheres = SupcustWhere("S", clsNo, query);
            status = (status ?? "").Trim();
            if (status != "")
            {
                wheres.Add(e => e.frozen_flag == status);
            }
            var list = Repository.Query<t_bd_supcust_info, string>(wheres, e => e.supcust_no, true, pageIndex, pageSize, out total)
                .ToList().Select(ToSupplyDTO).ToList();
            return SupCustGrant(conditions, list);
        }

        /// <summary>
        /// 采购可用的供应商：去掉联营（sale_way "C"）与冻结业务的
        /// </summary>
        public List<SupplyDTO> QueryPurchaseSupplies(string clsNo, string query, int? pageIndex, int? pageSize, string status, string currentBranchNo, out int total, Dictionary<string, string> conditions)
        {
            var wheres = SupcustWhere("S", clsNo, query);
            wheres.Add(e => e.sale_way != "C" && (e.frozen_flag == null || e.frozen_flag != "1"));
            var list = Repository.Query<t_bd_supcust_info, string>(wheres, e => e.supcust_no, true, pageIndex, pageSize, out total)
                .ToList().Select(ToSupplyDTO).ToList();
            return SupCustGrant(conditions, list);
        }

        /// <summary>
        /// 结算用供应商：按经营方式（saleWay 非 "C" 时去掉联营），balanceFlag 不为 "ALL" 时去掉冻结账款（pay_flag "1"）的
        /// </summary>
        public List<SupplyDTO> QueryBalanceSupplies(string clsNo, string saleWay, string query, string balanceFlag, string currentBranchNo, string isProjectRole, string isSupermarketMode, string operId, int? pageIndex, int? pageSize, out int total)
        {
            var wheres = SupcustWhere("S", clsNo, query);
            saleWay = (saleWay ?? "").Trim();
            if (saleWay != "")
            {
                if (saleWay != "C")
                {
                    wheres.Add(e => e.sale_way != "C");
                }
                wheres.Add(e => e.sale_way.Contains(saleWay));
            }
            if ((balanceFlag ?? "").Trim() != "ALL")
            {
                wheres.Add(e => e.pay_flag == null || e.pay_flag != "1");
            }
            if (isSupermarketMode == "1" && isProjectRole == "1" && Repository.t_sys_oper_roles.Any(e => e.oper_id == operId))
            {
                // 超市模式的项目角色只看特批商品分类对应的供应商
                var granted = Repository.t_sys_oper_data_grant.Where(e => e.oper_id == operId && e.data_type == "0" && e.data_grant == "1").Select(t => t.data_no.Trim()).ToList();
                var allowed = Repository.t_bd_supcust_info.Where(e => e.item_cls_no != null).ToList()
                    .Where(s => s.item_cls_no.Split('|').Any(granted.Contains)).Select(s => s.supcust_no).ToList();
                wheres.Add(e => allowed.Contains(e.supcust_no));
            }
            return Repository.Query<t_bd_supcust_info, string>(wheres, e => e.supcust_no, true, pageIndex, pageSize, out total)
                .ToList().Select(ToSupplyDTO).ToList();
        }

        /// <summary>
        /// 客户（supcust_flag "C"）可见范围：操作员 1001 看全部；分店登录看本店、总部与未指定门店的客户
        /// </summary>
        private List<Expression<Func<t_bd_supcust_info, bool>>> CustomerWhere(string clsNo, string query, string operId, string loginBranch, bool isArea, string areaNo)
        {
            var wheres = SupcustWhere("C", clsNo, query);
            if (operId != "1001" && !string.IsNullOrEmpty(loginBranch) && loginBranch != "0000")
            {
                if (isArea)
                {
                    string area = (areaNo ?? "").Trim();
                    var branches = Repository.t_bd_branch_info.Where(b => b.branch_clsno.StartsWith(area)).Select(b => b.branch_no);
                    wheres.Add(e => e.other1 == null || e.other1 == "" || e.other1 == "0000" || branches.Contains(e.other1));
                }
                else
                {
                    wheres.Add(e => e.other1 == null || e.other1 == "" || e.other1 == "0000" || e.other1 == loginBranch);
                }
            }
            return wheres;
        }

        /// <summary>
        /// 查询客户（branchNo 非空时只取该门店的客户）
        /// </summary>
        public List<CustomerDTO> QueryCustomers(string clsNo, string query, string operId, string loginBranch, bool isArea, string areaNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            var wheres = CustomerWhere(clsNo, query, operId, loginBranch, isArea, areaNo);
            branchNo = (branchNo ?? "").Trim();
            if (branchNo != "")
            {
                wheres.Add(e => e.other1 == branchNo);
            }
            return Repository.Query<t_bd_supcust_info, string>(wheres, e => e.supcust_no, true, pageIndex, pageSize, out total)
                .ToList().Select(ToCustomerDTO).ToList();
        }

        /// <summary>
        /// 结算用客户：balanceFlag 不为 "ALL" 时去掉冻结账款（pay_flag "1"）的
        /// </summary>
        public List<CustomerDTO> QueryBalanceCustomers(string clsNo, string query, string balanceFlag, string operId, string tradeType, string loginBranch, bool isArea, string areaNo, int? pageIndex, int? pageSize, out int total)
        {
            var wheres = CustomerWhere(clsNo, query, operId, loginBranch, isArea, areaNo);
            if ((balanceFlag ?? "").Trim() != "ALL")
            {
                wheres.Add(e => e.pay_flag == null || e.pay_flag != "1");
            }
            return Repository.Query<t_bd_supcust_info, string>(wheres, e => e.supcust_no, true, pageIndex, pageSize, out total)
                .ToList().Select(ToCustomerDTO).ToList();
        }

        /// <summary>
        /// 按编码查结算客户：返回匹配数，唯一时填 custDTO；不存在、冻结业务或（balanceFlag 不为 "ALL" 时）冻结账款时返回 0 与原因
        /// </summary>
        public int QueryBalanceCustomerById(string id, string loginBranch, string balanceFlag, string operId, string tradeType, bool isArea, string areaNo, out CustomerDTO custDTO, out string msg)
        {
            custDTO = null;
            msg = "";
            id = (id ?? "").Trim();
            if (id == "")
            {
                return 0;
            }
            var list = Repository.Query<t_bd_supcust_info, string>(CustomerWhere("", "", operId, loginBranch, isArea, areaNo), e => e.supcust_no, true)
                .Where(e => e.supcust_no == id).ToList();
            if (list.Count == 0)
            {
                msg = string.Format("客户【{0}】不存在！", id);
                return 0;
            }
            if (list.Count > 1)
            {
                return list.Count;
            }
            var c = list[0];
            if (_cusSrv.CheckIsFrozenBussiness(c))
            {
                msg = string.Format("客户【{0}】已被冻结业务，禁止发生任何业务！", c.supcust_no);
                return 0;
            }
            if ((balanceFlag ?? "").Trim() != "ALL" && c.pay_flag == "1")
            {
                msg = string.Format("客户【{0}】已被冻结账款，禁止发生任何业务！", c.supcust_no);
                return 0;
            }
            custDTO = ToCustomerDTO(c);
            return 1;
        }
        #endregion

        /// <summary>
        /// 供应商结算可选的机构：总部 branchHeader 及其下属机构，按类别前缀、编号或名称查询
        /// </summary>
        public List<BranchDTO> QueryBranchesForSupplierSettlement(string currentBranchNo, string branchHeader, bool isArea, string clsNo, string query, int? pageIndex, int? pageSize, ref int total, Dictionary<string, JToken> conditions)
        {
            branchHeader = string.IsNullOrEmpty(branchHeader) ? "0000" : branchHeader;
            var wheres = new List<Expression<Func<t_bd_branch_info, bool>>> { b => b.branch_no == branchHeader || b.branch_header == branchHeader };
            clsNo = (clsNo ?? "").Trim();
            query = (query ?? "").Trim();
            if (clsNo != "")
            {
                wheres.Add(b => b.branch_clsno.StartsWith(clsNo));
            }
            if (query != "")
            {
                wheres.Add(b => b.branch_no.Contains(query) || b.branch_name.Contains(query));
            }
            return Repository.Query<t_bd_branch_info, string>(wheres, b => b.branch_no, true, pageIndex, pageSize, out total)
                .ToList().Select(b => Convert(b)).ToList();
        }

        #region 商品
        /// <summary>
        /// 商品编码、名称（按编号、自编码或名称查询）
        /// </summary>
        public List<BaseCodeDTO> QueryCompleteItems(string query, int? pageIndex, int? pageSize, out int total)
        {
            query = (query ?? "").Trim();
            var wheres = new List<Expression<Func<t_bd_item_info, bool>>>();
            if (query != "")
            {
                wheres.Add(i => i.item_no.Contains(query) || i.item_subno.Contains(query) || i.item_name.Contains(query));
            }
            return Repository.Query<t_bd_item_info, string>(wheres, i => i.item_no, true, pageIndex, pageSize, out total)
                .ToList().Select(i => new BaseCodeDTO { id = i.item_no, name = i.item_name }).ToList();
        }

        private IQueryable<ItemBarcodeZMDTO> ItemBarcodes()
        {
            return from b in Repository.t_bd_item_barcode
                   join i in Repository.t_bd_item_info on b.item_no equals i.item_no
                   join c in Repository.t_bd_color_code on b.color_id equals c.color_id into cs
                   from c in cs.DefaultIfEmpty()
                   join s in Repository.t_bd_size_code on b.size_id equals s.size_id into ss
                   from s in ss.DefaultIfEmpty()
                   select new ItemBarcodeZMDTO
                   {
                       id = b.item_barcode,
                       item_no = b.item_no,
                       item_name = i.item_name,
                       item_barcode = b.item_barcode,
                       color_name = c.color_name,
                       size_name = s.size_name
                   };
        }

        /// <summary>
        /// 按子码（条码）查询
        /// </summary>
        public List<ItemBarcodeZMDTO> QueryItemBarcodeById(string id)
        {
            id = (id ?? "").Trim();
            return ItemBarcodes().Where(b => b.item_barcode == id).ToList();
        }

        /// <summary>
        /// 子码列表（按条码、商品编号或名称查询）
        /// </summary>
        public List<ItemBarcodeZMDTO> QueryItemBarcodes(string query, int? pageIndex, int? pageSize, out int total)
        {
            query = (query ?? "").Trim();
            var list = ItemBarcodes();
            if (query != "")
            {
                list = list.Where(b => b.item_barcode.Contains(query) || b.item_no.Contains(query) || b.item_name.Contains(query));
            }
            total = list.Count();
            list = list.OrderBy(b => b.item_barcode);
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                list = list.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return list.ToList();
        }
        #endregion

        /// <summary>
        /// 操作员对单据菜单的操作权限（resultData 为权限的 JSON），没有权限记录时返回 null
        /// </summary>
        public UserRolesDTO GetSystemSheetRole(string operId, string menuId)
        {
            var right = _operGrant.GetOperationRight(menuId, operId, PublicComponent.GlobalContext.Gvar.TradeType);
            if (right == null)
            {
                return null;
            }
            return new UserRolesDTO { success = true, type = "SheetRole", resultData = JsonConvert.SerializeObject(right) };
        }

        #region 盘点单分析的盘点批号
        /// <summary>
        /// 盘点分析可选的盘点批号（含已审核的）：区域登录取区域内门店，总部看全部，分店看本店
        /// </summary>
        public List<CheckNoDTO> RptPDSheetAnalysisQueryCheckNos(bool isArea, string areaNo, string branchNo, string branchTradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            return RptPDSheetAnalysisQueryCheckNos(isArea, areaNo, branchNo, branchTradeType, query, "", pageIndex, pageSize, out total);
        }

        /// <summary>
        /// 同上，typeStatus 非空时只取该审核状态（approve_flag）的批号
        /// </summary>
        public List<CheckNoDTO> RptPDSheetAnalysisQueryCheckNos(bool isArea, string areaNo, string branchNo, string branchTradeType, string query, string typeStatus, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<t_im_check_init> checks = Repository.t_im_check_init;
            if (isArea)
            {
                string area = (areaNo ?? "").Trim();
                var branches = Repository.t_bd_branch_info.Where(b => b.branch_clsno.StartsWith(area)).Select(b => b.branch_no);
                checks = checks.Where(c => branches.Contains(c.branch_no.Substring(0, 4)));
            }
            else if (!string.IsNullOrEmpty(branchNo) && branchNo != "0000")
            {
                checks = checks.Where(c => c.branch_no.StartsWith(branchNo));
            }
            query = (query ?? "").Trim();
            if (query != "")
            {
                checks = checks.Where(c => c.sheet_no.Contains(query));
            }
            typeStatus = (typeStatus ?? "").Trim();
            if (typeStatus != "")
            {
                checks = checks.Where(c => c.approve_flag == typeStatus);
            }
            var result = from c in checks
                         join b in Repository.t_bd_branch_info on c.branch_no equals b.branch_no into bs
                         from b in bs.DefaultIfEmpty()
                         orderby c.sheet_no descending
                         select new CheckNoDTO { sheet_no = c.sheet_no, branch_no = c.branch_no, branch_name = b.branch_name, oper_range = c.oper_range, check_cls = c.check_cls };
            total = result.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                result = result.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return result.ToList();
        }
        #endregion
    }
}
