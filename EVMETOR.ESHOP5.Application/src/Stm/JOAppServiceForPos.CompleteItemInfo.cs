/*
 * Defines an equality comparer that treats two detail lines as the same when their flow_id values
 * match. Also fills a detail line from its item record: tax, size and a quantity in purchase
 * units. If no item record is found, the line is left unchanged.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public class JODetailsDTOComparer : IEqualityComparer<JODetailDTO>
    {
        public bool Equals(JODetailDTO x, JODetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(JODetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }

    public partial class JOAppServiceForPos : JOAppService
    {
        public void CompleteItemInfo(JODetailDTO item)
        {
            string item_no = item.item_no;
            t_bd_item_info info = Repository.t_bd_item_info.Find(item_no);
            if (info != null)
            {
                item.tax = info.purchase_tax;
                item.item_size = info.item_size;
                // Real quantity divided by the purchase spec, with a zero or null spec read as 1
                // and a null quantity as 0. For example, 24 units with spec 12 give 2.
                item.large_qty = (item.real_qty ?? 0) / ((info.purchase_spec == 0 && info.purchase_spec != null) ? 1 : info.purchase_spec ?? 1);
                item.product_area = item.product_area;
            }
        }

    }
}
