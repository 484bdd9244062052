/*
 * Carries one row of the item licence report as strings. branch_no, sheet_no and item_no are the
 * columns RptItemLicenceAppService names as its default sort, and each code comes with its name
 * field.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemLicenceDTO : BaseReportDTO
    {


        public string branch_no { get; set; }
        public string branch_name { get; set; }

        public string sheet_no { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }
        public string item_subno { get; set; }

        public string item_barcode { get; set; }
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string licence { get; set; }




    }
}
