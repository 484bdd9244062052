using System;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.SendBack.Implement
{
    /// <summary>
    /// 单据装箱：每箱一行记在 t_im_sheet_box(表结构见 t_im_sheet_box.sql)
    /// </summary>
    public class BoxService
    {
        /// <summary>
        /// 记下单据 sheetNo 的第 boxId 箱(箱内容 box)；失败时返回 false，error 为原因
        /// </summary>
        public bool CreateSheetBox(string sheetNo, int boxId, string box, string operId, string branchNo, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(sheetNo))
            {
                error = "单据编号不能为空";
                return false;
            }
            try
            {
                using (EvmetorRepository rep = new EvmetorRepository())
                {
                    rep.Database.ExecuteSqlCommand(
                        "insert into t_im_sheet_box (sheet_no, box_id, box, oper_id, branch_no, oper_date) values (@sheet_no, @box_id, @box, @oper_id, @branch_no, getdate())",
                        new SqlParameter("@sheet_no", sheetNo), new SqlParameter("@box_id", boxId),
                        new SqlParameter("@box", (object)box ?? DBNull.Value), new SqlParameter("@oper_id", (object)operId ?? DBNull.Value),
                        new SqlParameter("@branch_no", (object)branchNo ?? DBNull.Value));
                }
                return true;
            }
            catch (SqlException ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
