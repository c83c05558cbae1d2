namespace NotifyCommon
{
    /// <summary>
    /// 指定因依赖属性的值改变而将调用的方法。
    /// </summary>
    /// <param name="newValue"></param>
    /// <param name="oldValue"></param>
    public delegate void VmPropertyChangedCallback<T>(T newValue, T oldValue);
}
