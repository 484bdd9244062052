using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 服务结果：成功标志、消息、分页行、合计行与附加数据
    /// </summary>
    public class ResultResponse<T>
    {
        public ResultResponse()
        {
            IsSuccess = true;
            Message = string.Empty;
            Rows = new List<T>();
            AttachData = new Dictionary<string, object>();
        }

        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        /// <summary>本页数据</summary>
        public List<T> Rows { get; set; }

        /// <summary>符合条件的总行数</summary>
        public int Total { get; set; }

        /// <summary>合计行</summary>
        public T Summary { get; set; }

        /// <summary>附加数据（键值）</summary>
        public Dictionary<string, object> AttachData { get; set; }

        /// <summary>
        /// 附加一项数据（同键覆盖）
        /// </summary>
        public ResultResponse<T> Attach(string key, object value)
        {
            AttachData[key] = value;
            return this;
        }

        /// <summary>
        /// 置为业务错误
        /// </summary>
        public ResultResponse<T> SetError(string message)
        {
            IsSuccess = false;
            Message = message;
            return this;
        }

        /// <summary>
        /// 置为系统错误（异常）
        /// </summary>
        public ResultResponse<T> SetSysError(string message)
        {
            IsSuccess = false;
            Message = "系统错误：" + message;
            return this;
        }
    }

    /// <summary>
    /// 下拉框项
    /// </summary>
    public class ComboxModel
    {
        public string id { get; set; }

        public string name { get; set; }
    }
}
