/*
 * Reads the branch list stored on a price-flow document, looked up by its sheet number.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.Common;
namespace EVMETOR.ESHOP5.Application.Phone.Base
{
    public class MPXAppservice : BaseAppService
    {
          /// <summary>
          /// Runs a parameterized query on t_pc_price_flow_master and returns every matching row as
          /// an MPXMasterDTO. The list is empty when no row has that sheet number.
          /// </summary>
          public virtual List<MPXMasterDTO> QueryBranchList(string sheetNo)
          {
              SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@sheet_no",SqlDbType.VarChar)
                };
              parms[0].Value = sheetNo;
              var sql = "select sheet_no,branch_list from t_pc_price_flow_master where sheet_no=@sheet_no";
              var list =  Repository.Database.SqlQuery<MPXMasterDTO>(sql,parms);

              var rows = list.ToList();
              return rows;
          }
    }
}
