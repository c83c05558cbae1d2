using Uninstall.Models;

namespace Uninstall.ViewModels
{
    /// <summary>
    /// 卸载的上下文对象。
    /// </summary>
    public class UninstallContext
    {
        #region 上下文属性

        /// <summary>
        /// 当前产品信息的对象。
        /// </summary>
        public ProductInfo ProductInfo { get; set; }

        /// <summary>
        /// 当前产品的产品代码。
        /// </summary>
        public string ProductCode { get; set; }
        #endregion
    }
}
