/*
 * Holds the branch-level columns of the item-back report rows. The property names match the SELECT
 * aliases branch_no, state, status, main_supcust and change_price.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    // 门店滞销商品明细报表dto
    public partial class RptItemBackQueryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string state { get; set; }

        public string status { get; set; }

        public string main_supcust { get; set; }

        public string change_price { get; set; }

    }
}
