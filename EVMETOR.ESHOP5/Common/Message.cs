namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 提示信息文本（用于 string.Format 的格式串）
    /// </summary>
    public static class Message
    {
        /// <summary>参数{0}不能为空</summary>
        public const string ArgNull = "参数{0}不能为空";
        /// <summary>参数取值超出范围，应{0}</summary>
        public const string ArgOutOfRange = "参数取值超出范围，应{0}";
        /// <summary>导入文件类型无效</summary>
        public const string InvalidImportedFileType = "导入的文件类型无效，只支持：{0}";
        /// <summary>无可打印数据</summary>
        public const string NotDataPrintAlert = "没有可打印的数据";
        /// <summary>单据不存在</summary>
        public const string SheetNoNotExist = "单据{0}不存在";
        /// <summary>单据已审核或已停用</summary>
        public const string SheetNoIsOkDisable = "单据{0}已审核或已终止，不能操作";
        /// <summary>实体校验错误</summary>
        public const string DbEntityValidationErrorMessage = "字段{0}校验失败：{1}";
    }
}
