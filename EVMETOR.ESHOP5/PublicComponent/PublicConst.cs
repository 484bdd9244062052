namespace EVMETOR.ESHOP5.PublicComponent
{
    /// <summary>
    /// 公共常量
    /// </summary>
    public static class PublicConst
    {
        /// <summary>总经理（超级操作员）编码</summary>
        public const string SPECIAL_OPER_ID = "1001";

        /// <summary>总部机构编码</summary>
        public const string BASE_BRANCH_NO = "0000";

        /// <summary>机构类型：不参与门店数据权限的机构（trade_type 5）</summary>
        public const string TRADE_TYPE_BR = "5";

        /// <summary>机构类型：加盟（trade_type 1）</summary>
        public const string TRADE_TYPE_MODEL = "1";

        /// <summary>单据审核标志：已审核</summary>
        public const string SHEET_NOR = "1";
    }

    /// <summary>
    /// 单据类型（trans_no）
    /// </summary>
    public static class TransNoConst
    {
        /// <summary>AO 单</summary>
        public const string AO = "AO";
    }
}
