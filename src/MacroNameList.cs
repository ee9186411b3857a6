using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// 设备读回的宏数据，由 HIDCommonClass 的读取线程填充，界面读取。
    /// </summary>
    public class MacroNameList
    {
        //键盘 07 01 返回的宏数据
        public static List<byte> myMacroData = new List<byte>();
        //键盘 07 02 返回的宏名称
        public static List<MacroNameStruct> myMacroName = new List<MacroNameStruct>();
        //键盘 07 03 返回的信息数据
        public static List<byte> myInfoData = new List<byte>();
        //鼠标 07 01 返回的宏数据
        public static List<byte> myMouseMacroData = new List<byte>();
        //鼠标 07 02 返回的宏名称
        public static List<MacroNameStruct> myMouseMacroName = new List<MacroNameStruct>();
    }

    /// <summary>
    /// 一条宏名称记录
    /// </summary>
    public struct MacroNameStruct
    {
        //宏数据大小（字节）
        public int Size;
        public int MacroID;
        public int PowerType;
        public string Name;
    }
}
