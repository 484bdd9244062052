/*
 * Looks up salesmen and cashiers and turns entity rows into DTOs with trimmed names. Salesmen go
 * through a paged repository query built from a list of filter expressions. Cashiers are read
 * directly from the operator set, filtered by id fragment, cashier flag and branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
	public partial class CommonAppService : BaseAppService
	{
		public List<SaleManDTO> QuerySaleMans(string query,string status,int? pageIndex,int? pageSize,out int total)
		{
			var list =new List<Expression<Func<t_rm_saleman,bool>>>();
			// With no status, rows whose sale_status is "1" are excluded; any non-empty status
			// skips this filter.
			if(status==null||string.IsNullOrEmpty(status))
				list.Add(e=>e.sale_status!="1");
			// Trim runs before the emptiness test, so a null query throws, while a blank one adds
			// no filter.
			if (!string.IsNullOrEmpty(query.Trim()))
			{
				list.Add(e => e.sale_id.Contains(query.Trim())
				|| e.sale_name.Contains(query.Trim()));
			}
			var datas= Repository.Query(list, e => e.sale_id, true, pageIndex, pageSize, out total)
				.Select(e => new SaleManDTO()
				{
					id =e.sale_id,
					name =e.sale_name.Trim(),
					branch_no =e.branch_no.Trim()
				});
			return datas.ToList();
		}

		public List<CashierDTO> QueryCashierById(string id,string branchNo)
		{
			// A blank id or branch returns null rather than an empty list.
			if (string.IsNullOrEmpty(id.Trim()))
				return null;
			if (string.IsNullOrEmpty(branchNo.Trim()))
				return null;
			// The id is trimmed and matched as a substring, but branchNo is compared untrimmed.
			var rs = Repository.t_sys_operator.Where(o => o.oper_id.Contains(id.Trim()) 
			&& o.cashier_flag == "1"&& o.branch_no== branchNo).OrderBy(o => o.oper_id)
				.Select(o => new CashierDTO()
				{
					id = o.oper_id,
					name = o.oper_name.Trim()
				});
			return rs.ToList();
		}


		public List<CashierDTO> QueryCashierById(string id, string branchNo,string status)
		{
			if (string.IsNullOrEmpty(id.Trim()))
				return null;
			if (string.IsNullOrEmpty(branchNo.Trim()))
				return null;
			// With a status, oper_status must contain it; otherwise the query is the same as the
			// two-argument overload.
			if (!string.IsNullOrEmpty(status))
			{
				var rs = Repository.t_sys_operator.Where(o=>o.oper_id.Contains(id.Trim())
				&& o.cashier_flag == "1" && o.branch_no == branchNo && o.oper_status.Contains(status)).OrderBy(o => o.oper_id)
					.Select(o => new CashierDTO()
					{
						id = o.oper_id,
						name = o.oper_name.Trim()
					});
				return rs.ToList();
			}
			else
			{
				var rs = Repository.t_sys_operator.Where(o => o.oper_id.Contains(id.Trim())
				&& o.cashier_flag == "1" && o.branch_no == branchNo).OrderBy(o => o.oper_id)
					.Select(o => new CashierDTO()
					{
						id = o.oper_id,
						name = o.oper_name.Trim()
					});
				return rs.ToList();
			}
		}
	}
}
