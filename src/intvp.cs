namespace Common
{
    /// <summary>
    /// 一对 VID 和 PID，IntVidPid 列表的元素
    /// </summary>
    public struct intvp
    {
        public int vid;
        public int pid;
    }
}
