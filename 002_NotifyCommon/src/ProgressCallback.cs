namespace NotifyCommon
{
    /// <summary>
    /// 下载进度回调
    /// </summary>
    /// <param name="receivedBytes">已下载的字节数</param>
    /// <param name="totalBytes">总字节数，未知时为 -1</param>
    public delegate void ProgressCallback(long receivedBytes, long totalBytes);
}
