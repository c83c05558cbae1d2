namespace Uninstall.ViewModels
{
    /// <summary>
    /// 卸载的状态。
    /// </summary>
    public enum UninstallState
    {
        /// <summary>
        /// 未开始卸载。
        /// </summary>
        None,

        /// <summary>
        /// 正在卸载。
        /// </summary>
        Uninstalling,

        /// <summary>
        /// 卸载完成。
        /// </summary>
        Uninstalled,
    }

    /// <summary>
    /// 卸载时在后台线程按顺序调用的动作。
    /// </summary>
    public delegate void UninstallAction(UninstallContext context);
}
