/*
 * Approval and print-detail logic for stock-count sheets. Before approval, lines whose counted
 * quantity is exactly zero are removed, the shortened sheet is validated and saved, and then the
 * base approval check runs. After approval, the returned master DTO gets the confirming operator
 * and the stored work date and time stamp. Detail reads run a custom SQL query under
 * read-uncommitted and page the results in memory. If the custom query is not implemented, they
 * fall back to the base paging. Two helpers run stored procedures that turn bundle or auto-process
 * items on a sheet into their component items.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点单，主子表继承
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 调用存储过程，确保明细中不存在捆绑子码
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_check_master master, List<t_im_check_detail> details, ref string err)
        {
            // Only item numbers are compared, so every detail row takes part, including
            // duplicates.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // 明细商品
            var qry = from i in Repository.t_bd_item_info
                      where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                      select i.item_no;
            // A combine_sta of "1" marks an item for the bundle conversion.
            var list = qry.ToList();
            if (list != null && list.Count > 0)
            {
                string codes = "";
                foreach (string code in list)
                {
                    // For items A01 and B02 this builds "A01,B02,", and the Trim below turns it
                    // into "A01,B02" for the message.
                    codes += code + ",";
                }
                if (!string.IsNullOrEmpty(codes))
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品盘点!", codes.Trim(','));


                SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@trans_no", SqlDbType.VarChar, 2),
                    new SqlParameter("@addsql",SqlDbType.VarChar)
                   };

                // The sheet number is trimmed because the parameter holds at most 20 characters
                // and padded values would not match.
                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                parameters[2].Value = "CR";
                parameters[3].Value = "";

                // The procedure runs against the sheet number in the database, not against the
                // details list in memory.
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parameters);
                return true;
            }

            // If no bundle items are found, nothing is run and err is left as it was.
            return true;
        }


        /// <summary>
        /// 调用存储过程，确保明细中不存在自动加工子码
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_check_master master, List<t_im_check_detail> details, ref string err)
        {
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // 明细商品
            var qry = from i in Repository.t_bd_item_info
                      where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                      select i.item_no;
            // This query uses combine_sta "P" where the bundle helper uses "1". Apart from that
            // and the procedure it calls, the steps are the same.
            var list = qry.ToList();
            if (list != null && list.Count > 0)
            {
                string codes = "";
                foreach (string code in list)
                {
                    codes += code + ",";
                }
                if (!string.IsNullOrEmpty(codes))
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品盘点!", codes.Trim(','));


                SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@trans_no", SqlDbType.VarChar, 2),
                    new SqlParameter("@addsql",SqlDbType.VarChar)
                   };

                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                parameters[2].Value = "CR";
                parameters[3].Value = "";

                // As in the bundle helper, any conversion happens in the database for the whole
                // sheet.
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_autoprocess_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parameters);
                return true;
            }

            return true;
        }


        #region 审核阶段覆盖方法

        protected override void DealApproveReturnMasterDTO(CRMasterDTO mstDTO, t_im_check_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The work date and time stamp come from the entity, so the client receives the values
            // stored by approval.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 审核前操作
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Only rows with an explicit zero are dropped. Rows whose real_qty is null stay on
                // the sheet.
                var files = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                if (files != null && files.Count > 0)
                {
                    foreach (var item in files)
                    {
                        // The rows are removed from the caller's own list, so later approval steps
                        // see the trimmed details.
                        details.Remove(item);
                    }

                    // A sheet made only of zero-count lines cannot be approved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The removed rows are passed as their own argument, both to the validator and
                    // to SaveUpdate, together with the remaining details.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, files, ref err))
                    {
                        return false;
                    }

                    if (!SaveUpdate(master, details, null, files, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                // The base check runs only after the zero rows have been handled, or right away
                // when there were none.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception e)
            {
                // Any exception becomes a failed check with its message in err, instead of
                // escaping from approval.
                err = e.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            // No stock-count-specific work is added after approval.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        #region 单据打印相关

        public List<CRDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize,
            string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            // pageIndex is 1-based. The check only rejects negative values, so 0 passes and would
            // give a negative Skip below.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<CRDetailDTO> list = new List<CRDetailDTO>();
            List<CRDetailDTO> listTemp = new List<CRDetailDTO>();
            total = 0;

            // The defaults must be set before GetDetailsParams, which reads .Value of both; .Value
            // on a null int? throws. Without both paging values (print, load all) every row is returned.
            bool paged = pageIndex.HasValue && pageSize.HasValue;
            pageIndex = pageIndex.HasValue ? pageIndex : 1;
            pageSize = pageSize.HasValue ? pageSize : 60;

            var sqlParamsObj = GetDetailsParams(dicParams, sheetNo, branchNo, pageIndex, pageSize);

            string orderBy = string.Empty;
            orderBy = CreateDetailDTOOrderBy(sort, asc);

            string detailsSql = string.Empty;
            try
            {
                detailsSql = GetDetailsSqlString(dicParams, sheetNo, branchNo, orderBy);
            }
            catch (NotImplementedException)
            {
                // The fallback receives the defaulted paging values, so it gets 1 and 60 even when
                // the caller asked for every row.
                return base.GetDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            }

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParamsObj.ForEach(delegate(SqlParameter r)
            {
                // Each parameter is cloned so the objects built by GetDetailsParams are not the
                // ones attached to this query's command.
                SqlParameter p = (SqlParameter)(r as ICloneable).Clone();
                sqlParams.Add(p);
            });

            listTemp = Repository.QueryReadUncommitted<CRDetailDTO>(detailsSql, sqlParams.ToArray());

            if (listTemp == null)
            {
                // A null query result returns null, with total left at 0.
                return null;
            }

            // total counts every matching row before paging, so the caller can work out the page
            // count.
            total = listTemp.Count;
            // With pageIndex 2 and pageSize 60, this skips 60 rows and takes rows 61 to 120.
            list = paged ? listTemp.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList() : listTemp;

            return list;
        }

        public List<t_im_check_detail> GetDetailBySheetNo(string sheetNo)
        {
            // The sheet number is matched exactly, with no trimming, and the rows are read through
            // the tracked repository set.
            return Repository.t_im_check_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }


        #endregion
    }

}
