/*
 * Partial report row type derived from BasePhoneReportDTO that carries a supcust_name string
 * column.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    #region using

    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    #endregion using

    public partial class RptStockQueryForItemDTO : BasePhoneReportDTO
    {
        public string supcust_name { get; set; }

    }
}
