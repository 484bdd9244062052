namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 处理结果的状态（其余名称为调用方使用的同义名）
    /// </summary>
    public enum StateCode
    {
        Success = 0,
        Failure = 1,
        Error = 2,
        InvalidParameter = 3,
        ExceptionState = 4,
        ValidState = Success,
        EXCEPTION = ExceptionState
    }

    /// <summary>
    /// 处理结果：状态与消息
    /// </summary>
    public class Result
    {
        public Result()
        {
            StateCode = StateCode.Success;
        }

        public Result(StateCode stateCode, string message)
        {
            StateCode = stateCode;
            Message = message;
        }

        public StateCode StateCode { get; set; }

        public string Message { get; set; }

        public bool Success { get { return StateCode == StateCode.Success; } }
    }

    /// <summary>
    /// 带数据的处理结果
    /// </summary>
    public class Result<T> : Result
    {
        public Result()
        {
        }

        public Result(StateCode stateCode, string message)
            : base(stateCode, message)
        {
        }

        public T Data { get; set; }
    }

    public static class StateCodeExtensions
    {
        /// <summary>成功为 Success，否则 Failure</summary>
        public static StateCode ToStateCode(this bool success)
        {
            return success ? StateCode.Success : StateCode.Failure;
        }
    }
}
