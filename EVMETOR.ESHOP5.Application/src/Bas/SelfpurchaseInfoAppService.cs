/*
 * Lists the items a branch has switched to self-purchase, with the supplier and rate on their
 * branch price rows, and lets an operator assign a new supplier to such items or revert them.
 * LoadData runs one SQL query for the branch, then filters, counts, orders and pages the rows in
 * memory through CreateEntityDTO, OrderByExpression and Page. Update and Recover both parse a
 * "details" array from the request and validate inside a database transaction. They then run one
 * SQL batch per detail and commit only after every batch succeeds, turning any exception into the
 * error text. QuerySupplyById resolves a supplier number to a single usable supplier for the
 * caller.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Common;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using System.Net.Http;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 商品自采信息
    /// </summary>
    public class SelfpurchaseInfoAppService:BaseAppService
    {
        /// <summary>
        /// The domain services are created in the constructor and kept for the lifetime of this
        /// instance.
        /// </summary>
        private ISupplyService _supSrv;
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// 报表最大查询日期天数
        /// </summary>
        private int _queryDayRange;
        private IOperService _operSrv;

        private IBaseCodeService _bcSrv;



        /// <summary>
        /// 构造
        /// </summary>
        public SelfpurchaseInfoAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
            // The day range is read once, here, which is why _sysSetSrv is created first; later
            // changes to the setting are not seen by an existing instance.
            _queryDayRange = _sysSetSrv.ReportQueryDayRange();
            _supSrv = new SupplyService();
            _operSrv = new OperService(); 
            _bcSrv = new BaseCodeService();

        }


        /// <summary>
        /// 报表最大查询日期天数
        /// </summary>
        public int QueryDayRange
        {
            get { return _queryDayRange; }
        }


        /// <summary>
        /// Gives LoadData its sort direction when the caller passes no asc value; it is virtual, so
        /// a derived service can switch the default to descending.
        /// </summary>
        protected virtual bool IsAscOrderBy()
        {
            return true;
        }

        /// <summary>
        /// 门店(条件 branch_no)启用自采(t_bd_item_self.status 为 1)的商品，及其门店价格上的自采供应商与扣率；
        /// where 为前台条件，total 为符合条件的总数，page 从 1 起
        /// </summary>
        public List<SelfpurchaseInfoDTO> LoadData(Dictionary<string, JToken> queryParam, List<System.Linq.Expressions.Expression<Func<SelfpurchaseInfoDTO, bool>>> where,
            int? page, int? rows, System.Linq.Expressions.Expression<Func<SelfpurchaseInfoDTO, object>> orderBy, bool? asc, out int total)
        {
            // The inner join on t_bd_item_self keeps only items with a status '1' row for the same
            // branch. Supplier, sale-way name, class and brand are left joins, so a price row with
            // no matching supplier still appears, with null names. sale_wayname comes from base
            // codes of type 'SW' matched on the supplier's sale_way.
            string sql = @"select pc.branch_no, b.branch_name, pc.item_no, i.item_subno, i.item_name, i.item_rem, i.unit_no, pc.supcust_no, s.sup_name as supcust_name,
                sw.code_name as sale_wayname, pc.sup_rate, i.item_clsno, cls.item_clsname, i.item_brand, brand.item_brandname
                from t_pc_branch_price as pc
                inner join t_bd_item_self as si on si.status = '1' and si.item_no = pc.item_no and si.branch_no = pc.branch_no
                inner join t_bd_branch_info as b on b.branch_no = pc.branch_no
                inner join t_bd_item_info as i on i.item_no = pc.item_no
                left join t_bd_supcust_info as s on s.supcust_no = pc.supcust_no
                left join (select code_id, code_name from t_bd_base_code where type_no = 'SW') as sw on sw.code_id = s.sale_way
                left join t_bd_item_cls as cls on cls.item_clsno = i.item_clsno
                left join t_bd_item_brand as brand on brand.item_brand = i.item_brand
                where pc.branch_no = @branch_no";
            // A missing branch_no key is sent as an empty string rather than failing.
            string branchNo = queryParam.ContainsKey("branch_no") ? queryParam["branch_no"].ToObject<string>() : string.Empty;
            // The whole branch result is loaded here, so the where expressions, ordering and
            // paging below run in memory on this list, not in SQL.
            var all = Repository.Database.SqlQuery<SelfpurchaseInfoDTO>(sql, new SqlParameter("@branch_no", branchNo ?? string.Empty)).ToList();
            IQueryable<SelfpurchaseInfoDTO> dtos = CreateEntityDTO(all.AsQueryable(), where ?? new List<System.Linq.Expressions.Expression<Func<SelfpurchaseInfoDTO, bool>>>());
            // total counts the filtered rows before paging, so it reflects every match, not just
            // the rows of the returned page.
            total = dtos.Count();
            // With no order expression the rows sort by item_no; with no asc value the direction
            // comes from IsAscOrderBy.
            dtos = OrderByExpression(dtos, orderBy ?? (e => e.item_no), asc ?? IsAscOrderBy());
            return Page(dtos, page, rows).ToList();
        }

        /// <summary>
        /// Applies each expression as a further Where, so the conditions combine with AND; an empty
        /// list returns the input unchanged.
        /// </summary>
        protected IQueryable<SelfpurchaseInfoDTO> CreateEntityDTO(IQueryable<SelfpurchaseInfoDTO> baseDto, List<System.Linq.Expressions.Expression<Func<SelfpurchaseInfoDTO, bool>>> exps)
        {
            IQueryable<SelfpurchaseInfoDTO> ret = baseDto;

            foreach (var exp in exps)
            {
                ret = ret.Where(exp);
            }
            return ret;
        }


        /// <summary>
        /// 通过未编号得到供应商DTO 传递null表示查询全部
        /// </summary>
        /// <param name="id"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int QuerySupplyById(string id, string currentBranchNo, out SupplyDTO supDTO, ref string msg)
        {
            // The method returns 0 with msg set when no usable supplier is found, and a blank id
            // returns 0 with msg untouched. It returns 1 with supDTO filled, or the count of
            // usable suppliers when several remain and none has exactly the given number. supDTO
            // stays null whenever 0 is returned and is an empty SupplyDTO in the last case.
            supDTO = null;
            // A null id is passed on to query all suppliers; an empty or blank id returns 0.
            if (id != null && string.IsNullOrEmpty(id.Trim())) return 0;

            var supList = _supSrv.GetSupplies(id);
            if (supList == null || supList.Count == 0)
            {
                msg = string.Format("供应商【{0}】不存在！", id);
                return 0;
               
            }
            else
            {
                new CommonAppService().branchIsSupVisible(currentBranchNo);

                // With exactly one supplier found, the frozen and joint-venture checks run first,
                // so the caller gets a message naming that supplier instead of the generic one
                // below.
                if (supList.Count == 1)
                {
                    var sup = supList.First();
                    //供应商被冻结业务
                    if (_supSrv.CheckIsFrozenBussiness(sup))
                    {
                        msg = string.Format("供应商【{0}】已被冻结业务，禁止发生任何业务！", sup.supcust_no);
                        return 0;
                    }

                    //供应商为联营类型禁止采购
                    if (_supSrv.CheckIsJointVenture(sup))
                    {
                        msg = string.Format("供应商【{0}】属于联营类型，禁止发生采购业务！", sup.supcust_no);
                        return 0;
                    }
                }



                // Usable suppliers are those that are neither joint-venture nor frozen. Example:
                // three suppliers come back, one is frozen and none has the number id exactly;
                // samples then holds two, no match is found below, and the method returns 2.
                var samples = supList.Where(e => !_supSrv.CheckIsJointVenture(e) && !_supSrv.CheckIsFrozenBussiness(e)).ToList();
                if (samples.Count == 0)
                {
                    msg = "没有符合条件的供应商！";
                    return 0;
                }


                supDTO = new SupplyDTO();
                if (samples.Count == 1)
                {
                    var it = samples.First();
                    supDTO.id = it.supcust_no;
                    supDTO.name = it.sup_name;
                    supDTO.pay_flag = it.pay_flag;
                    supDTO.check_out_flag = it.check_out_flag;
                    supDTO.check_out_date = it.check_out_date;
                    supDTO.check_out_day = it.check_out_day;
                    DealRelativeSupplyInfo(it, supDTO);
                    return 1;
                }
                else//当前记录>1
                {
                    // When several usable suppliers remain, an exact number match wins; otherwise
                    // the count is returned so the caller can let the user choose.
                    var matchSup = samples.FirstOrDefault(p => p.supcust_no == id);
                    if (matchSup != null)
                    {
                        //若存在编号匹配，选择编号匹配的第一条记录
                        supDTO.id = matchSup.supcust_no;
                        supDTO.name = matchSup.sup_name;
                        supDTO.pay_flag = matchSup.pay_flag;
                        supDTO.check_out_flag = matchSup.check_out_flag;
                        supDTO.check_out_date = matchSup.check_out_date;
                        supDTO.check_out_day = matchSup.check_out_day;
                        DealRelativeSupplyInfo(matchSup, supDTO);
                        return 1;
                    }
                    else return samples.Count;
                }
            }
        }

        /// <summary>
        /// Adds the supplier's salesman and distribution-mode name to supDTO. Each is left unset
        /// when the source is blank, when the operator is blocked, or when no code matches.
        /// </summary>
        private void DealRelativeSupplyInfo(t_bd_supcust_info sup, SupplyDTO supDTO)
        {
            if ((sup.oper_id != null) &&(!string.IsNullOrEmpty(sup.oper_id.Trim())))
            {
                var oper = _operSrv.GetOperator(sup.oper_id);
                //业务员被停用,不返回
                if (!_operSrv.CheckIsBlockUp(oper))
                {
                    supDTO.oper_id = oper.oper_id;
                    supDTO.oper_name = oper.oper_name;
                }
            }
            //配送方式
            if (!string.IsNullOrEmpty(sup.sale_way))
            {
                supDTO.sale_way = sup.sale_way;
                var list = _bcSrv.GetSupplyDistModes();
                // Base code ids are trimmed before the comparison but sup.sale_way is not, so a
                // sale_way with trailing spaces finds no name.
                var dist = list.FirstOrDefault(e => e.code_id.Trim() == sup.sale_way);
                if (dist != null)
                {
                    supDTO.sale_way_name = dist.code_name;
                }
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public bool Update(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // A missing supcust_no or details key throws here, and the catch below reports it
                // through error.
                string supcust_no = data["supcust_no"].ToObject<string>(); 
                List<SelfpurchaseInfoDTO> details = data["details"].ToObject<List<SelfpurchaseInfoDTO>>();

                // The returned list holds the request's own DTO objects with supcust_no
                // overwritten by the header value, so every detail is assigned the same supplier.
                var newDetails = CreateEntityForUpdate(details, supcust_no);

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    // Validation runs before any SQL, so a rejected supplier rolls back a
                    // transaction that has changed nothing.
                    if (!this.ValidateBeforeUpdate(newDetails, supcust_no, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }


                    foreach (var d in newDetails)
                    {
                        // Each detail runs the same batch with its own item_no. All batches share
                        // one transaction, and an exception in any of them skips Commit and lands
                        // in the catch.
                        var sql = GetUpdateSelfpurSql(d, branchNo);
                        Repository.Database.ExecuteSqlCommand(sql,
                            new SqlParameter("@p_branch_no", branchNo ?? string.Empty),
                            new SqlParameter("@p_supcust_no", d.supcust_no ?? string.Empty),
                            new SqlParameter("@p_item_no", d.item_no ?? string.Empty));
                    }

                    //事务提交
                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Copies the header supplier number into each detail. dtos must not be null, because
        /// ForEach is called on it.
        /// </summary>
        protected List<SelfpurchaseInfoDTO> CreateEntityForUpdate(List<SelfpurchaseInfoDTO> dtos, string supcust_no)
        {
            List<SelfpurchaseInfoDTO> lst = new List<SelfpurchaseInfoDTO>();

            dtos.ForEach(v =>
            {
                SelfpurchaseInfoDTO dto = new SelfpurchaseInfoDTO();
                dto = v;
                dto.supcust_no = supcust_no;

                lst.Add(dto);
            });
            return lst;
        }

        protected bool ValidateBeforeUpdate(List<SelfpurchaseInfoDTO> masters, string supcust_no, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // The only rule applied before an update is the supplier check in IsExistsSupcust.
            if (!IsExistsSupcust(supcust_no, operId, branchNo, ref message)) return false;

            return true;
        }

        /// <summary>
        /// 对供应商的验证
        /// </summary>
        /// <param name="supplyNo"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool IsExistsSupcust(string supplyNo, string operId, string branchNo, ref string msg)
        {
            // A blank supplier number is rejected with a message before any lookup.
            if (string.IsNullOrEmpty(supplyNo.Trim()))
            {
                msg = "供应商编号为空!";
                return false;
            }

            //验证供应商
            var supcust = _supSrv.GetSupply(supplyNo.Trim());
            if (supcust == null)
            {
                msg = string.Format("供应商[{0}]不存在!", supplyNo.Trim());
                return false;
            }
            else
            {
                //选择的供应商必须是当前机构下的供应商 或者是总机构操作员

                if(operId != "1001"  && supcust.branch_grant != branchNo)
                {
                    msg = string.Format("供应商[{0}]不属于当前机构，不能进行自采操作!", supplyNo.Trim());
                    return false;
                }

               
            }

            return true;
        }
       
        protected virtual string GetUpdateSelfpurSql(SelfpurchaseInfoDTO dto, string branchNo)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"
				declare @sup_rate numeric(16,4);
				select @sup_rate = 0.00;
				select @sup_rate = s.discount from t_bd_supcust_info as s where s.supcust_flag = 'S' and s.supcust_no = @p_supcust_no;

				update b set 
					b.supcust_no = @p_supcust_no, b.sup_rate = @sup_rate  
				from (select branch_no from t_bd_branch_info where (branch_header = @p_branch_no or branch_no = @p_branch_no)) as a 
				inner join t_pc_branch_price as b on b.branch_no = a.branch_no 
				where b.item_no = @p_item_no;				
			");

            return sb.ToString();
        }



        /// <summary>
        /// 恢复
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public bool Recover(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // Only the details array is read; each entry needs item_no, and no supplier is
                // taken from the request.
                List<SelfpurchaseInfoDTO> details = data["details"].ToObject<List<SelfpurchaseInfoDTO>>();

                var newDetails = CreateEntityForRecover(details);

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    // ValidateBeforeRecover accepts every request, so the transaction always goes
                    // on to the SQL step.
                    if (!this.ValidateBeforeRecover(newDetails, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }


                    foreach (var d in newDetails)
                    {
                        // As in Update, every batch shares the transaction, and any exception
                        // skips Commit.
                        var sql = GetRecoverSelfpurSql(d, branchNo, operId);
                        Repository.Database.ExecuteSqlCommand(sql,
                            new SqlParameter("@p_oper_id", operId ?? string.Empty),
                            new SqlParameter("@p_branch_no", branchNo ?? string.Empty),
                            new SqlParameter("@p_item_no", d.item_no ?? string.Empty));
                    }

                    //事务提交
                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns a new list that holds the same DTO objects as dtos, unchanged.
        /// </summary>
        protected List<SelfpurchaseInfoDTO> CreateEntityForRecover(List<SelfpurchaseInfoDTO> dtos)
        {
            List<SelfpurchaseInfoDTO> lst = new List<SelfpurchaseInfoDTO>();

            dtos.ForEach(v =>
            {
                SelfpurchaseInfoDTO dto = new SelfpurchaseInfoDTO();
                dto = v;

                lst.Add(dto);
            });
            return lst;
        }

        /// <summary>
        /// Makes no checks and returns true for any input.
        /// </summary>
        protected bool ValidateBeforeRecover(List<SelfpurchaseInfoDTO> masters, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return true;
        }


        /// <summary>
        /// Sets each price row back to the item's main_supcust and that supplier's discount, for
        /// branchNo and for the branches it heads. If the main supplier has no flag 'S' row, the
        /// inner join finds nothing and the defaults '' and 0 are written. The batch then sets
        /// t_bd_item_self status to 0, with the current time and operator, for branchNo alone,
        /// which drops the item from LoadData's status '1' join.
        /// </summary>
        protected virtual string GetRecoverSelfpurSql(SelfpurchaseInfoDTO dto, string branchNo, string operId)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"
				declare @supcust_no varchar(8), @sup_rate numeric(16,4);
				declare @oper_id varchar(6), @oper_date datetime;
				select @supcust_no = '', @sup_rate = 0.00;
				select @oper_id = @p_oper_id, @oper_date = getdate();
				select @supcust_no = main_supcust, @sup_rate = s.discount 
				from t_bd_item_info as a 
				inner join t_bd_supcust_info as s on s.supcust_flag = 'S' and s.supcust_no = a.main_supcust where item_no = @p_item_no;

				update b set 
					b.supcust_no = @supcust_no, b.sup_rate = @sup_rate   
				from (select branch_no from t_bd_branch_info where (branch_header = @p_branch_no or branch_no = @p_branch_no)) as a 
				inner join t_pc_branch_price as b on b.branch_no = a.branch_no 
				where b.item_no = @p_item_no ;

				update s 
				set s.status = 0, s.oper_date = @oper_date, s.oper_id = @oper_id 
				from t_bd_item_self as s 
				where s.branch_no = @p_branch_no and s.item_no = @p_item_no ;	
			");

            return sb.ToString();
        }
    }
}
