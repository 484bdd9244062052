/*
 * Declares an empty application service that has only a parameterless constructor and no other
 * members.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
	public class MRptAnalysisAppservice: BaseAppService
	{
  public MRptAnalysisAppservice()
        {
 
        }

    }
}
