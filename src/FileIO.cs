using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Common
{
    /// <summary>
    /// kernel32.dll 与 user32.dll 的文件读写、事件等待和消息投递函数，HIDCommonClass 用它们打开设备、
    /// 读取输入报告、发送 65 字节命令并把结果投递给窗体。
    /// </summary>
    public sealed class FileIO
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(String lpFileName, UInt32 dwDesiredAccess, Int32 dwShareMode, IntPtr lpSecurityAttributes, Int32 dwCreationDisposition, Int32 dwFlagsAndAttributes, Int32 hTemplateFile);

        /// <summary>
        /// 重叠读取：lpOverlapped 指向非托管的 OVERLAPPED，读取未完成时返回 false，完成时置位其中的事件。
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean ReadFile(SafeFileHandle hFile, IntPtr lpBuffer, Int32 nNumberOfBytesToRead, ref Int32 lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean WriteFile(SafeFileHandle hFile, Byte[] lpBuffer, Int32 nNumberOfBytesToWrite, ref Int32 lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// 返回 0 表示事件已置位，258 表示超时。
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Int32 WaitForSingleObject(IntPtr hHandle, Int32 dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean GetOverlappedResult(SafeFileHandle hFile, IntPtr lpOverlapped, ref Int32 lpNumberOfBytesTransferred, Boolean bWait);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean CancelIo(SafeFileHandle hFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, Boolean bManualReset, Boolean bInitialState, String lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean CloseHandle(IntPtr hObject);

        /// <summary>
        /// 向窗体投递消息，HIDCommonClass 用消息号 1125，wParam 为代码，lParam 为数值。
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern Boolean PostMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);
    }
}
