using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// Values are lower-case names, so the member name itself is what gets written out wherever the
    /// name is used as text.
    /// </summary>
    public enum ColumnDataType
    {
        /// <summary>
        /// number
        /// </summary>
        number, 
        
        /// <summary>
        /// text
        /// </summary>
        text, 
        
        /// <summary>
        /// date
        /// </summary>
        date
    }
}
