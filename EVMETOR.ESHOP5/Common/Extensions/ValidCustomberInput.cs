using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace EVMETOR.ESHOP5.Common.Extensions
{
    /// <summary>
    /// 校验用户录入的实体：按实体属性上的数据注解（Required、StringLength 等）校验
    /// </summary>
    public static class ValidCustomberInput<T>
    {
        /// <summary>
        /// 校验通过返回 true；不通过时 message 为各项错误，以分号分隔
        /// </summary>
        public static bool ValidateInput<TEntity>(TEntity entity, ref string message)
        {
            if (entity == null)
            {
                message = "录入的数据为空！";
                return false;
            }
            List<ValidationResult> results = new List<ValidationResult>();
            if (Validator.TryValidateObject(entity, new ValidationContext(entity, null, null), results, true))
            {
                return true;
            }
            message = string.Join("；", results.Select(r => r.ErrorMessage));
            return false;
        }
    }
}
