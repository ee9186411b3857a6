using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Common
{
    /// <summary>
    /// hid.dll 的函数与结构：设备属性（VID、PID）、设备能力（报告长度）、输入缓冲区数目和清空输入队列。
    /// </summary>
    public sealed class Hid
    {
        //HidP_GetCaps 成功时的返回值
        private const Int32 HIDP_STATUS_SUCCESS = 0x110000;

        [StructLayout(LayoutKind.Sequential)]
        public struct HIDD_ATTRIBUTES
        {
            public Int32 Size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HIDP_CAPS
        {
            public Int16 Usage;
            public Int16 UsagePage;
            public Int16 InputReportByteLength;
            public Int16 OutputReportByteLength;
            public Int16 FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public Int16[] Reserved;
            public Int16 NumberLinkCollectionNodes;
            public Int16 NumberInputButtonCaps;
            public Int16 NumberInputValueCaps;
            public Int16 NumberInputDataIndices;
            public Int16 NumberOutputButtonCaps;
            public Int16 NumberOutputValueCaps;
            public Int16 NumberOutputDataIndices;
            public Int16 NumberFeatureButtonCaps;
            public Int16 NumberFeatureValueCaps;
            public Int16 NumberFeatureDataIndices;
        }

        //最近一次查找到的设备的属性和能力
        public HIDD_ATTRIBUTES DeviceAttributes;
        public HIDP_CAPS Capabilities;

        [DllImport("hid.dll", SetLastError = true)]
        public static extern void HidD_GetHidGuid(ref Guid HidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern Boolean HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern Boolean HidD_GetNumInputBuffers(SafeFileHandle HidDeviceObject, ref Int32 NumberBuffers);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern Boolean HidD_FlushQueue(SafeFileHandle HidDeviceObject);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern Boolean HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern Boolean HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern Int32 HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        [DllImport("kernel32.dll")]
        public static extern Int32 GetLastError();

        /// <summary>
        /// 读取设备能力，读取失败时返回的结构全为 0。
        /// </summary>
        public HIDP_CAPS GetDeviceCapabilities(SafeFileHandle hidHandle)
        {
            IntPtr preparsedData = IntPtr.Zero;
            HIDP_CAPS caps = new HIDP_CAPS();
            if (HidD_GetPreparsedData(hidHandle, ref preparsedData))
            {
                if (HidP_GetCaps(preparsedData, ref caps) != HIDP_STATUS_SUCCESS)
                {
                    caps = new HIDP_CAPS();
                }
                HidD_FreePreparsedData(preparsedData);
            }
            return caps;
        }

        /// <summary>
        /// 由 UsagePage 和 Usage 得出设备用途：通用桌面页（1）上 2 为鼠标，6 为键盘，其余以十六进制表示。
        /// </summary>
        public String GetHidUsage(HIDP_CAPS MyCapabilities)
        {
            Int32 usage = (UInt16)MyCapabilities.UsagePage * 256 + (UInt16)MyCapabilities.Usage;
            if (usage == 0x102)
            {
                return "mouse";
            }
            if (usage == 0x106)
            {
                return "keyboard";
            }
            return usage.ToString("X");
        }

        public Boolean GetNumberOfInputBuffers(SafeFileHandle hidDeviceObject, ref Int32 numberOfInputBuffers)
        {
            return HidD_GetNumInputBuffers(hidDeviceObject, ref numberOfInputBuffers);
        }

        /// <summary>
        /// 丢弃设备输入队列中尚未读取的报告。
        /// </summary>
        public Boolean FlushQueue(SafeFileHandle hidHandle)
        {
            return HidD_FlushQueue(hidHandle);
        }
    }
}
