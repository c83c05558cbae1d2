namespace Uninstall.Models
{
    /// <summary>
    /// 已安装产品的信息。
    /// </summary>
    public class ProductInfo
    {
        /// <summary>
        /// 产品的安装目录。
        /// </summary>
        public string InstallLocation { get; set; }
    }
}
