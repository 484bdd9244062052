namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Wrapper holding enum BranchCls.
    /// </summary>
    public class EnumDataSet
    {
        /// <summary>
        /// 仓位分类（字典表：37）：1全部仓位、2门店仓位、3盘点仓位
        /// </summary>
        public enum BranchCls
        {
            /// <summary>
            /// No 0 entry in the dictionary's 1-3 list; 1 covers every location, so 0 and 1 are
            /// distinct values.
            /// </summary>
            All = 0,
            /// <summary>
            /// 全部仓位
            /// </summary>
            AllBranch = 1,
            /// <summary>
            /// 门店仓位
            /// </summary>
            Branch = 2,
            /// <summary>
            /// 盘点仓位
            /// </summary>
            AllStoreHouse = 3
        }
    }
}
