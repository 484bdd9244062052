/*
 * Part of the item licence report service: the constructor creates its own operator service, and
 * rows are ordered by branch_no, then sheet_no, then item_no.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptItemLicenceAppService : BaseReportAppService<RptItemLicenceDTO>
    {
        private IOperService _operSrv;

        /// <summary>
        /// Static, so one value is shared by every instance of the service.
        /// </summary>
        public static string flagGetLicen;

        public RptItemLicenceAppService()
        {
            _operSrv = new Domain.Admin.Implement.OperService();
        }



        protected override string GetSumSqlString()
        {


            return "";


        }


        protected override string GetDefaultSort()
        {
            return "branch_no,sheet_no,item_no";
        }


    }
}
