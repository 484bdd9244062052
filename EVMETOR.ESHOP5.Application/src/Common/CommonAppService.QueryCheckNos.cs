/*
 * Lists check sheets from t_im_check_init whose approve_flag is "0", optionally narrowed by branch
 * and by sheet-number text, and joins them to branch rows of trade_type "5" or "6" to add the
 * branch name. The two overloads differ only in how they match branches. Each builds its
 * IQueryable step by step, so nothing runs until Count or ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService:BaseAppService
    {
        /// <summary>
        /// 获取未审核的盘点单
        /// </summary>
        /// <returns></returns>
        public List<CheckNoDTO> QueryCheckNos(string branchNo,string query, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<t_im_check_init> c_result;

            // Every later filter narrows this base query, so the approval test always applies.
            c_result = Repository.t_im_check_init.Where(e => e.approve_flag == "0");

            // A null, empty or whitespace branchNo adds no filter; otherwise the trimmed value is
            // a prefix, so " 01" matches "01" and "0105".
            if (branchNo != null && branchNo != "" && !string.IsNullOrEmpty(branchNo.Trim()))
                c_result = c_result.Where(s =>
                                            s.branch_no.StartsWith(branchNo.Trim()));

            // A sheet matches when its sheet_no contains the trimmed text anywhere.
            if (query != null && query != "" && !string.IsNullOrEmpty(query.Trim()))
                c_result = c_result.Where(s => s.sheet_no.Contains(query.Trim()));

            // The paired from clauses act as an inner join: a check row without a matching branch
            // of trade_type "5" or "6" is dropped, and several matching branch rows give one DTO
            // each.
            IQueryable<CheckNoDTO> result = from c in c_result
                                            from b in Repository.t_bd_branch_info
                                            where (b.trade_type == "5"
                                            || b.trade_type == "6")
                                            && c.branch_no == b.branch_no
                                            select new CheckNoDTO
                                            {
                                                branch_no = c.branch_no,
                                                branch_name = b.branch_name,
                                                sheet_no = c.sheet_no,
                                                oper_range = c.oper_range,
                                                check_cls = c.check_cls,
                                            };

            total = 0;
            // If either value is null, total stays 0 and every matching row is returned.
            if (pageIndex != null && pageSize != null)
            {
                // Counted before Skip and Take, so total is the full match count.
                total = result.Count();
                // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                result = result.Skip((System.Convert.ToInt32(pageIndex) - 1) * System.Convert.ToInt32(pageSize)).Take(System.Convert.ToInt32(pageSize));
            }

            return result.ToList();
        }

        public List<CheckNoDTO> QueryCheckNos(List<string> branchNos,string query, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<t_im_check_init> c_result;

            c_result = Repository.t_im_check_init.Where(e => e.approve_flag == "0");

            // A null or empty list adds no filter; otherwise the first four characters of
            // branch_no must equal an entry, so "0105" matches "010523" but "01" matches nothing.
            if (branchNos != null && branchNos.Count() > 0)
                c_result = c_result.Where(s =>
                                            branchNos.Contains(s.branch_no.Substring(0, 4)));

            if (query != null && query != "" && !string.IsNullOrEmpty(query.Trim()))
                c_result = c_result.Where(s => s.sheet_no.Contains(query.Trim()));

            IQueryable<CheckNoDTO> result = from c in c_result
                                            from b in Repository.t_bd_branch_info
                                            where (b.trade_type == "5"
                                            || b.trade_type == "6")
                                            && c.branch_no == b.branch_no
                                            select new CheckNoDTO
                                            {
                                                branch_no = c.branch_no,
                                                branch_name = b.branch_name,
                                                sheet_no = c.sheet_no,
                                                oper_range = c.oper_range,
                                                check_cls = c.check_cls,
                                            };
            total = 0;
            if (pageIndex != null && pageSize != null)
            {
                total = result.Count();
                result = result.Skip((System.Convert.ToInt32(pageIndex) - 1) * System.Convert.ToInt32(pageSize)).Take(System.Convert.ToInt32(pageSize));
            }

            return result.ToList();
        }
    }
}
