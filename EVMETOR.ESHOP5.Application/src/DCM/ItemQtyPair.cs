using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 商品编号与其数量的一对；两对的编号与数量都相同时相等(用于 Except 比较调出、调入明细)
    /// </summary>
    public class ItemQtyPair<TItemNo, TQty>
    {
        public ItemQtyPair(TItemNo itemNo, TQty qty)
        {
            item_no = itemNo;
            this.qty = qty;
        }

        public TItemNo item_no { get; set; }
        public TQty qty { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ItemQtyPair<TItemNo, TQty>;
            return other != null && EqualityComparer<TItemNo>.Default.Equals(item_no, other.item_no)
                && EqualityComparer<TQty>.Default.Equals(qty, other.qty);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<TItemNo>.Default.GetHashCode(item_no) * 31 + EqualityComparer<TQty>.Default.GetHashCode(qty);
        }
    }
}
