namespace EVMETOR.ESHOP5.WebApi.Common
{
    /// <summary>
    /// 单据类型（请求的 transNo 按成员名传），商品查询按它筛选
    /// </summary>
    public enum TransType
    {
        /// <summary>称重</summary>
        Scale
    }

    /// <summary>
    /// 上传失败的结果：错误码和提示
    /// </summary>
    public class UploadError<T1, T2>
    {
        public UploadError(T1 code, T2 message)
        {
            this.code = code;
            this.message = message;
        }

        public T1 code { get; set; }

        public T2 message { get; set; }
    }

    /// <summary>
    /// 上传成功的结果：0 和保存的路径
    /// </summary>
    public class UploadSuccess<T1, T2>
    {
        public UploadSuccess(T1 code, T2 path)
        {
            this.code = code;
            this.path = path;
        }

        public T1 code { get; set; }

        public T2 path { get; set; }
    }
}
