/*
 * Finds the two HID devices this program drives, a keyboard and a mouse, and runs one background
 * reader thread for each. It matches them by vendor and product IDs taken from the app config. A
 * scan walks every present HID interface through SetupAPI and keeps the first whose attributes
 * match and whose path contains "mi_01". It then picks a second matching path for output,
 * registers for device-change notices and opens read and write handles. Each reader thread polls
 * its device with overlapped reads and decodes replies by command byte. It stores values in public
 * fields, raises events and posts window messages to frmMainHandle. The endthread flags are the
 * only signal that stops a reader. OnDeviceChange rescans on arrival and marks a device gone on
 * removal. SendToDevice64 writes 65-byte commands back to either device.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
namespace Common
{
    /// <summary>
    /// The reader threads write plain fields such as DataAccess, FLASHSize and the DPI values, and
    /// other code reads them, with no lock around them. The endthread and endthreadMouse flags are
    /// the only stop signal the threads check, and they check it once per loop pass.
    /// </summary>
    public class HIDCommonClass
    {
        #region 表示设备是否存在
        public Boolean isHaveDevice = false;        //键盘设备是否存在
        /// <summary>
        /// True means no keyboard reader should be running. FindTheHid sets it false just before it
        /// starts the reader. The reader loop checks it on each pass, and a pass waits at most 200
        /// ms. ExitfindMyDevice also reads it to decide whether to try the next keyboard model, so
        /// it doubles as a "reader started" marker.
        /// </summary>
        public Boolean endthread = true;            //是否结束读取键盘设备的进程
        /// <summary>
        /// The same stop and "reader started" role as endthread, for the mouse reader started by
        /// FindTheHidMouse.
        /// </summary>
        public Boolean endthreadMouse = true;        //是否结束读取鼠标设备的进程
        #endregion

        #region 类对象
        public DeviceManagement MyDeviceManagement = new DeviceManagement();
        public Hid MyHid = new Hid();
        /// <summary>
        /// Holds intvp items with vid and pid members. GetVendorAndProductIDCompare casts each item
        /// to intvp, so any other element type makes that check fail.
        /// </summary>
        public System.Collections.ArrayList IntVidPid = new System.Collections.ArrayList();
        #endregion
        //存储有效的设备路径
        private List<string> devicePathNameList = new List<string>();
        //线程对像
        public Thread myThread;
        /// <summary>
        /// Created anew by each successful mouse scan. ExitfindMyDeviceMouse joins the previous one
        /// before rescanning.
        /// </summary>
        public Thread myMouseThread;
        //存储全局数据
        public byte[] GlobalDataBuffer = new byte[65];
        #region Vid和Pid号
        public int KeyBoardVID;
        public int KeyBoardPID;
        public int MouseVID;
        public int MousePID;
        #endregion

        //是否开启对键盘的管理
        public Boolean isKeyboardManage;
        //建立关联数据列表
        public ArrayList RelationDataList = new ArrayList();
        //关联的PR值
        public int MousRPdata = 1;
        //用于判断是否枪匹
        public bool IsDPIaction = false;
        /// <summary>
        /// Taken from byte 2 of each keyboard 0x06 reply. USBRFDefault sends it back as byte 2 of
        /// its mode commands.
        /// </summary>
        public int KeyBoardMode = 0x00;
        /// <summary>
        /// Big-endian value from bytes 4 and 5 of a keyboard 0x01 reply. Power_event is raised
        /// after it is stored, so handlers can read it.
        /// </summary>
        public int DataAccess = 0;
        /// <summary>
        /// Big-endian value from bytes 2 and 3 of a keyboard 0x05 reply. SIZERead_event is raised
        /// once it is stored.
        /// </summary>
        public int FLASHSize = 0;
        public int MouseFLASHSize = 0;
        //使用用于标识设备是否存在
        public bool myDeviceDetected;
        /// <summary>
        /// True once a mouse scan has found both an input path and an output path. OnDeviceChange
        /// only rescans the mouse while this is false. A removal notice or a reader exception
        /// clears it.
        /// </summary>
        public bool myDeviceDetectedMouse;
        //存储匹配的设备路径名
        public string myDevicePathName;
        /// <summary>
        /// The input-path name of the matched mouse interface. OnDeviceChange compares removal
        /// notices against it.
        /// </summary>
        public string myDevicePathMouseName;

        /// <summary>
        /// Limits the re-registration at wParam 537 to once. It is reset when the keyboard is
        /// removed.
        /// </summary>
        private bool isCount = false;

        //标记句柄
        private Microsoft.Win32.SafeHandles.SafeFileHandle hidHandle;
        private Microsoft.Win32.SafeHandles.SafeFileHandle hidHandleMouse;
        /// <summary>
        /// Found in a second pass over devicePathNameList after the input interface matched.
        /// writeHandle is opened on this path.
        /// </summary>
        private string myDevicePathOutput;     //匹配的设备输出路径名鼠标键盘同一个
        private string myDevicePathOutputMouse; //匹配的设备输出路径名鼠标键盘同一个
        /// <summary>
        /// Set from MyHid.GetHidUsage after a successful scan.
        /// </summary>
        private string hidUsage;

        /// <summary>
        /// The reader threads issue overlapped ReadFile calls on these, and SendToDevice64 writes
        /// synchronously on the write handles. A new scan replaces each pair.
        /// </summary>
        SafeFileHandle readHandle = null;       //读取数据句柄
        SafeFileHandle writeHandle = null;      //写出数据的句柄
        SafeFileHandle readHandleMouse = null;       //读取数据句柄
        SafeFileHandle writeHandleMouse = null;      //写出数据的句柄
        /// <summary>
        /// One field for all registrations. Each call to RegisterForDeviceNotifications overwrites
        /// it, so only the last handle stays here.
        /// </summary>
        IntPtr deviceNotificationHandle;       //设备通知句柄

        public int DataAccessMouse = 0;
        /// <summary>
        /// Big-endian value from bytes 3 and 4 of a mouse 0x02 reply.
        /// </summary>
        public int LastAccessMouse = 0;
        /// <summary>
        /// Gates Mousedown_event. The event fires on a mouse 0x02 reply only while this is true.
        /// </summary>
        public bool MouseEnd = false;
        /// <summary>
        /// Shared buffer that toConvertList empties and refills on every call.
        /// </summary>
        public StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Grows by one text line per mouse 0x07/0x03 reply. Nothing in this class clears it.
        /// </summary>
        public ArrayList _showCmdList = new ArrayList();
        public ArrayList RelationKeyboardList = new ArrayList();
        public int DPIvalueX;
        public int DPIvalueY;
        /// <summary>
        /// 0 after a wired keyboard match and 1 after a wireless one. USBRFDefault sends its second
        /// mode command only when it is 1.
        /// </summary>
        public int DeviceTag = 0;
        public bool CanSet400Ahegiht=false;
        /// <summary>
        /// Cleared after USBRFDefault runs in response to a finished keyboard info read while
        /// isKeyboardManage is set.
        /// </summary>
        public bool MacroSend = true;
        /// <summary>
        /// USBState and RFState hold bytes 2 and 3 of the last mouse 0x0d reply.
        /// </summary>
        public int USBState = 1;
        public int RFState = 1;
        public int KeyBoardType = 0;
        /// <summary>
        /// The window that receives device-change notices and every message these methods post with
        /// message number 1125. It must be set before any scan, since registration and the posts
        /// use it.
        /// </summary>
        public IntPtr frmMainHandle
        {
            get;
            set;
        }
        public IntPtr frmMouseHandle
        {
            get;
            set;
        }
        #region HID读取方式出去的消息
        //发送上一个包或者鼠标恢复出厂设置
        public delegate void MouseMacroDown();
        /// <summary>
        /// These events are raised on the keyboard or mouse reader thread, not the UI thread. A
        /// handler that throws ends that reader through its catch block.
        /// </summary>
        public event MouseMacroDown Mousedown_event;
        //读取鼠标宏名称数据返回消息
        public delegate void MouseMacroNameRead();
        public event MouseMacroNameRead MouseReadMacro_event;
        //读取键盘设置数据返回消息
        public delegate void KeyBordRead();
        public event KeyBordRead KeyRead_event;
        //进入超频成功消息
        public delegate void MacroDown();
        public event MacroDown down_event;
        //发送上一个包或者恢复出厂设置
        public delegate void MacroGet(byte[] byteinput);
        public event MacroGet Get_event;
        //读取宏名称数据返回消息
        public delegate void MacroNameRead();
        public event MacroNameRead ReadMacro_event;
        //设置模式返回消息
        public delegate void SetModeData();
        public event SetModeData Mode_event;
        //读取宏 SIZE 数据返回消息
        public delegate void MacroSIZERead();
        public event MacroSIZERead SIZERead_event;
        //读取鼠标宏 SIZE 数据返回消息
        public delegate void MouseMacroSIZERead();
        public event MouseMacroSIZERead MouseSIZERead_event;
        public delegate void GetPower();
        public event GetPower Power_event;
        public delegate void GetMousePower();
        public event GetMousePower MousePower_event;
        #endregion
        //判断与鼠标设备连接的类型

        public enum MouseType
        {
            //MG400有线
            MG400,
            //MG400无线
            MG400A,
            //没有找到设备
            NoDecive,
        }
        /// <summary>
        /// NoDecive at the start of every mouse rescan. It becomes MG400 or MG400A only when the
        /// matching probe returns true.
        /// </summary>
        public MouseType mouseType= MouseType.NoDecive;
        public enum DeviceType
        {
            //表示有线设备
            有线,
            //表示无线设备
            无线,
            //表示无设备
            无设备
        }
        private int baoshu = 0;
        //判断与键盘设备连接的类型
        public DeviceType deType = DeviceType.无设备;
        /// <summary>
        /// Raw bytes 3 to 6 of a mouse 0x0e reply with sub-type 0x05. A sub-type 0x06 reply updates
        /// only the two Minheight bytes.
        /// </summary>
        public int MouseAutoheightH = 0;
        public int MouseAutoheightL = 0;
        public int MouseMinheightH = 0;
        public int MouseMinheightL = 0;
        /// <summary>
        /// Chooses how a keyboard 0x02 reply is handled. While true the reply raises down_event;
        /// while false a reply with byte 5 equal to 0 is posted to the main window.
        /// </summary>
        public bool End = false;
        public int LastAccess =0;
        /// <summary>
        /// Target of the message posted on a mouse 0x0e reply with sub-type 0x04. It stays zero
        /// unless other code sets it.
        /// </summary>
        public IntPtr SettingHegHandle= System.IntPtr.Zero;

        public enum ShowForm
        {
            //显示软件界面
            显示=0,
            //不显示软件界面
            不显示=1,
        }
        public ShowForm myShow= ShowForm.不显示;
        /// <summary>
        /// Stops any keyboard reader, then probes four keyboard models in a fixed order: DUX30,
        /// DUX31, DUX50 and DUX51. A later probe runs only while endthread is still true, that is,
        /// while no earlier probe has started a reader. So the first model whose reader starts
        /// wins. The result is the ExistFlag of the last probe that ran.
        /// </summary>
        public Boolean ExitfindMyDevice()
        {
            try
            {

                Boolean ExistFlag = false;   //用于判断线程是否已经退出


                endthread = true;
                // Reset first so that a failed rescan leaves no stale connection type behind.
                deType = DeviceType.无设备;

                if (myThread != null)
                {
                    //如果线程没有退出
                    if (myThread.ThreadState != System.Threading.ThreadState.Stopped)//如果不是运行状态
                    {

                        endthread = true;//让线程退出
                        // The reader loop checks endthread only between waits of up to 200 ms. The
                        // sleep gives it time to see the flag, and Join then blocks until the
                        // thread has freed its event and buffers. Without this, a new reader could
                        // start while the old one still holds readHandle.
                        System.Threading.Thread.Sleep(200);
                        myThread.Join();//等待是吧线程结束掉
                    }


                }


                // At this point endthread is true, since it was set above and no reader runs. The
                // guard matters on the later probes, where FindTheHid sets it false once it has
                // started a reader.
                if (endthread)
                {
                    devicePathNameList.Clear();
                    //如果线程已经退出，调用查找方法
                    KeyBoardVID = Convert.ToInt32(ConfigurationManager.AppSettings["TK-DUX30VID"].ToString(), 16);//将该字符串转换成Int32
                    KeyBoardPID = Convert.ToInt32(ConfigurationManager.AppSettings["TK-DUX30PID"].ToString(), 16);
                    // flag is passed as 1, but FindTheHid does not read it. A true result also
                    // means registration ran and the reader handles were opened, though the reader
                    // itself starts only if the read handle is valid.
                    ExistFlag = this.FindTheHid(KeyBoardVID, KeyBoardPID, 1);//查看是否找到匹配的设备
                    if (ExistFlag)
                    {//如果已经找到匹配的设备
                        // KeyBoardType is 0 for the DUX30 and DUX50 probes and 1 for DUX31 and
                        // DUX51. DeviceTag separates wired, 0, from wireless, 1.
                        KeyBoardType = 0x00;
                        DeviceTag = 0;
                        deType = DeviceType.有线;
                    }

                }

                // Reached only if the DUX30 probe did not start a reader. A match here overwrites
                // the type fields the DUX30 probe may have set.
                if (endthread)
                {
                    devicePathNameList.Clear();
                    //如果线程已经退出，调用查找方法
                    KeyBoardVID = Convert.ToInt32(ConfigurationManager.AppSettings["TK-DUX31VID"].ToString(), 16);//将该字符串转换成Int32
                    KeyBoardPID = Convert.ToInt32(ConfigurationManager.AppSettings["TK-DUX31PID"].ToString(), 16);
                    ExistFlag = this.FindTheHid(KeyBoardVID, KeyBoardPID, 1);//查看是否找到匹配的设备
                    if (ExistFlag)
                    {//如果已经找到匹配的设备
                        KeyBoardType = 0x01;
                        DeviceTag = 0;
                        deType = DeviceType.有线;
                    }

                }



                // The wireless probes set DeviceTag to 1, which makes USBRFDefault send its extra
                // command.
                if (endthread)
                {
                    devicePathNameList.Clear();
                    //如果线程已经退出，调用查找方法
                    KeyBoardVID = Convert.ToInt32(ConfigurationManager.AppSettings["TK-DUX50VID"].ToString(), 16);//将该字符串转换成Int32
                    KeyBoardPID = Convert.ToInt32(ConfigurationManager.AppSettings["TK-DUX50PID"].ToString(), 16);
                    ExistFlag = this.FindTheHid(KeyBoardVID, KeyBoardPID, 1);//查看是否找到匹配的设备
                    if (ExistFlag)
                    {//如果已经找到匹配的设备
                        KeyBoardType = 0x00;
                        DeviceTag = 1;
                        deType = DeviceType.无线;
                    }
                }


                if (endthread)
                {
                    devicePathNameList.Clear();
                    //如果线程已经退出，调用查找方法
                    KeyBoardVID = Convert.ToInt32(ConfigurationManager.AppSettings["TK-DUX51VID"].ToString(), 16);//将该字符串转换成Int32
                    KeyBoardPID = Convert.ToInt32(ConfigurationManager.AppSettings["TK-DUX51PID"].ToString(), 16);
                    ExistFlag = this.FindTheHid(KeyBoardVID, KeyBoardPID, 1);//查看是否找到匹配的设备
                    if (ExistFlag)
                    {//如果已经找到匹配的设备
                        KeyBoardType = 0x01;
                        DeviceTag = 1;
                        deType = DeviceType.无线;
                    }
                }
                // Example: DUX30 is not found, and DUX31 is found with its reader started.
                // endthread is now false, so the last two probes are skipped and true is returned
                // with KeyBoardType 1.
                return ExistFlag;
            }
            catch
            {
                // Config or parse failures anywhere above end here, so callers see only false.
                return false;
            }
        }
        /// <summary>
        /// The mouse counterpart of ExitfindMyDevice, with two models: the wired MG400, then the
        /// MG400A. Each success posts a model-specific code to the main window. A later probe runs
        /// only while endthreadMouse is still true.
        /// </summary>
        public Boolean ExitfindMyDeviceMouse()
        {
            devicePathNameList.Clear();
            // Reset before probing, so the field ends as NoDecive if neither probe succeeds.
            mouseType = MouseType.NoDecive;
            try
            {
                Boolean ExistFlag = false;   //用于判断线程是否已经退出


                // The mouse reader loop exits once it sees this flag, which Join below waits for.
                endthreadMouse = true;

                if (myMouseThread != null)
                {
                    //如果线程没有退出
                    if (myMouseThread.ThreadState != System.Threading.ThreadState.Stopped)//如果不是运行状态
                    {
                        System.Threading.Thread.Sleep(200);
                        // Join blocks until MyThreadMouseMethod returns. That keeps the old reader
                        // off readHandleMouse before FindTheHidMouse closes and replaces it.
                        myMouseThread.Join();//等待是吧线程结束掉
                    }


                }
            
                if (endthreadMouse)
                {
                    devicePathNameList.Clear();
                    //如果线程已经退出，调用查找方法
                    MouseVID = Convert.ToInt32(ConfigurationManager.AppSettings["MG400VIDMouse"].ToString(), 16);//将该字符串转换成Int32
                    MousePID = Convert.ToInt32(ConfigurationManager.AppSettings["MG400PIDMouse"].ToString(), 16);
                    ExistFlag = this.FindTheHidMouse(MouseVID, MousePID, 1);//查看是否找到匹配的设备
                    if (ExistFlag)
                    {//如果已经找到匹配的设备
                        mouseType = MouseType.MG400;
                        // The posted code differs between the two models, so the window can tell
                        // which one connected.
                        FileIO.PostMessage(frmMainHandle, 1125, 0xfa0, 0);
                    }      
                }


                if (endthreadMouse)
                {
                    devicePathNameList.Clear();
                    //如果线程已经退出，调用查找方法
                    MouseVID = Convert.ToInt32(ConfigurationManager.AppSettings["MG400AVIDMouse"].ToString(), 16);//将该字符串转换成Int32
                    MousePID = Convert.ToInt32(ConfigurationManager.AppSettings["MG400APIDMouse"].ToString(), 16);
                    // Runs only if the MG400 probe did not start a reader. If both probes fail,
                    // ExistFlag is the MG400A result.
                    ExistFlag = this.FindTheHidMouse(MouseVID, MousePID, 1);//查看是否找到匹配的设备
                    if (ExistFlag)
                    {//如果已经找到匹配的设备
                        mouseType = MouseType.MG400A;
                        FileIO.PostMessage( frmMainHandle, 1125, 0xfa1, 0);
                    }
                }



               
                // This is the result of the last probe that ran, not of any probe.
                return ExistFlag;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Walks every present HID interface to find the mouse. It keeps the first interface whose
        /// attributes match the given IDs and whose path contains "mi_01". It then takes the last
        /// listed path with the same IDs and "mi_01" as the output path. On a match it registers
        /// for notices, reads capabilities, opens the read and write handles and starts
        /// MyThreadMouseMethod. The result is myDeviceDetectedMouse.
        /// </summary>
        public Boolean FindTheHidMouse(int myVendorID, int myProductID, int flag)
        {//flag是0表示正在删除设备
            // Relation data and the DPI flag belong to the previous connection, so a scan starts
            // them from scratch.
            IsDPIaction = false;
            Boolean noError = false;

            string devicePathName;

            Guid hidGuid = Guid.Empty;
            Int32 deviceIndex = 0;

            //用于保存设备描述信息
            IntPtr deviceInfoSet = IntPtr.Zero;//接受所有设备信息集的句柄
            Boolean firstDevice = true;//用于表示是不是已经匹配到设备
            Int32 requiredSize = 0;//接受返回的大小
            IntPtr detailDataBuffer = IntPtr.Zero;
            DeviceManagement.SP_DEVICE_INTERFACE_DATA deviceInfoData = new DeviceManagement.SP_DEVICE_INTERFACE_DATA();
            Boolean isSuccess;
            Boolean keepSearching;
            RelationDataList.Clear();
            devicePathNameList.Clear();
            try
            {
                //用于判断是否成功查找设备
                myDeviceDetectedMouse = false;
                Hid.HidD_GetHidGuid(ref hidGuid);//获取Hid的GUID类对象

                //使用GUID实例化所有设备的设备信息集对象deviceInfoSet
                deviceInfoSet = DeviceManagement.SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, 18);

                deviceIndex = 0;
                // SetupDiEnumDeviceInterfaces requires cbSize to hold the struct size, or it
                // fails.
                deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);


                do
                {
                    //用于得到设备接口的详细信息到DeviceInfoData,DeviceInfoSet是前面单步创建的设备信息集，包括所有支持的设备,hidGuid为所匹配的GUID，deviceIndex为设备编号，DeviceInfoData为所匹配的设备


                    isSuccess = DeviceManagement.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref hidGuid, deviceIndex, ref deviceInfoData);
                    // False means the index has run past the last interface. The loop then stops,
                    // because isSuccess stays false.
                    if (isSuccess == false)
                    {//如果已经到达查找的最后一个设备，匹配到设备
                        //退出循环

                        isSuccess = false;

                        // Runs once, at the end of enumeration, and only if an input interface
                        // matched. It sets the detected flag here, because the per-item output
                        // search below fills in the path but does not set the flag. So the mouse
                        // scan always enumerates every interface.
                        if (firstDevice == false)
                        {
                            try
                            {
                                foreach (string deviceName in devicePathNameList)
                                {
                                    //查找输出路径
                                    if (deviceName.IndexOf(Convert.ToString(MousePID, 16)) > -1)
                                    {
                                        // Example: myProductID 0x1A2B gives connUSB "001a2b". A
                                        // path must contain that text and "mi_01" to become the
                                        // output path. The last such path in the list wins.
                                        string connUSB = "00" + Convert.ToString(myProductID, 16);
                                        if (deviceName.IndexOf("mi_01") > -1 && deviceName.IndexOf(connUSB) > -1)
                                        {
                                            myDeviceDetectedMouse = true;
                                            myDevicePathOutputMouse = deviceName;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                WriteInLog("获取设备输出路径异常：" + e.ToString(), 0);
                            }
                        }
                    }
                    else
                    {
                        //返回详细的设备路径，deviceInfoSet当前的设备信息集合指针，deviceInfoData设备结构体指针，NULL，0，设备信息集的大小 返回一个表示操作是否成功（Bool）
                        isSuccess = DeviceManagement.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInfoData, IntPtr.Zero, 0, ref requiredSize, IntPtr.Zero);

                        //OS为32位指定SizeOf(int),为64位指定Int32和Int64
                        detailDataBuffer = Marshal.AllocHGlobal(requiredSize);//申请非托管内存空间

                        //将IntPtr类型的detailDataBuffer非托管内存中写入32位整型集合中的值
                        Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : 8);

                        //deviceInfoSet是一个设备信息集合句柄，deviceInfoData为设备信息集中的特定设备，deviceInfoData中的信息以非托管的格式返回给detailDataBuffer，requiredSize为detailDataBuffer的大小,没有关联的设备信息null
                        isSuccess = DeviceManagement.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInfoData, detailDataBuffer, requiredSize, ref requiredSize, IntPtr.Zero);

                        // The detail buffer starts with a 4-byte cbSize field, so the path text
                        // begins 4 bytes in. The cbSize written above is the size SetupAPI
                        // expects: 4 plus one character on 32-bit, 8 on 64-bit. A wrong value
                        // makes the second call fail.
                        IntPtr pDevicePathName = new IntPtr(detailDataBuffer.ToInt64() + 4);

                        devicePathName = Marshal.PtrToStringAuto(pDevicePathName);//获取设备路径，可以使用此路径获取设备句柄
                        // The buffer is freed right after the path is copied out. Setting it to
                        // zero stops the finally block from freeing it a second time.
                        Marshal.FreeHGlobal(detailDataBuffer);
                        detailDataBuffer = IntPtr.Zero;

                        //将路径添加到设备路径列表
                        devicePathNameList.Add(devicePathName);

                        //判断获取到的设备路径信息
                        if (firstDevice == true)
                        {//匹配到的第一个设备

                            //用匹配到的第一个设备信息路径返回的句柄
                            if (hidHandleMouse != null)
                            {
                                // Each candidate reuses this field. Closing first keeps the handle
                                // from the previous candidate or scan from being left open.
                                hidHandleMouse.Close();
                            }
                            // Win32 CreateFile arguments: read access, shared read and write, open
                            // existing, overlapped. The handle only serves to read attributes
                            // here.
                            hidHandleMouse = FileIO.CreateFile(devicePathName, 0x80000000, 3, IntPtr.Zero, 0x3,0x40000000, 0);

                            if (!hidHandleMouse.IsInvalid)
                            {//判断是否成功

                                // HidD_GetAttributes expects the Size member to be set before the
                                // call.
                                MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);//获取DeviceAttributes结构体的大小

                                //函数从一个HID类设备中获取它的厂商ID，产品ID和设备的版本号。返回是否成功的Boolean及出错码和厂商信息
                                noError = Hid.HidD_GetAttributes(hidHandleMouse, ref MyHid.DeviceAttributes);

                                if (noError)
                                {//判断是否查找是否成功

                                    // All three tests must pass. Example: an interface of the
                                    // right device whose path lacks "mi_01" fails, its handle is
                                    // closed and the next index is tried.
                                    if ((MyHid.DeviceAttributes.VendorID == myVendorID) 
                                        && (MyHid.DeviceAttributes.ProductID == myProductID) && devicePathName.IndexOf("mi_01") > -1)
                                    {//判断返回的设备信息中的VID和PID是否和我们需要匹配的设备相等
                                        //若相等
                                        //将路径保存到全局数据myDevicePathName

                                        myDevicePathMouseName = devicePathName;
                                        // Switches the loop to its second mode. Every later
                                        // interface runs the output-path search instead of the
                                        // attribute check, and hidHandleMouse stays open for
                                        // GetDeviceCapabilities below.
                                        firstDevice = false;                    //此处必须set为false 
                                    }
                                    else
                                    {//没有匹配到设备
                                        //如果设备不匹配，关闭查找到的句柄，并继续匹配下一个设备信息集

                                        myDeviceDetectedMouse = false;
                                        hidHandleMouse.Close();
                                    }

                                }
                                else
                                {//没有匹配到设备

                                    //用于关闭指定句柄函数，句柄成功关闭返回Boolean
                                    myDeviceDetectedMouse = false;
                                    hidHandleMouse.Close();
                                }


                            }
                        }
                        else
                        {//剩余下的设备，主要为获取写入设备

                            try
                            {
                                // The whole list is searched again for each later interface. Each
                                // match overwrites myDevicePathOutputMouse, so the last matching
                                // path in the list is kept.
                                foreach (string deviceName in devicePathNameList)
                                {
                                    //查找输出路径
                                    if (deviceName.IndexOf(Convert.ToString(myVendorID, 16)) > -1)
                                    {
                                        string connUSB = "00" + Convert.ToString(myProductID, 16);
                                        if (deviceName.IndexOf("mi_01") > -1 && deviceName.IndexOf(connUSB) > -1)
                                        {
                                            myDevicePathOutputMouse = deviceName;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                WriteInLog("获取设备输出路径异常：" + e.ToString(), 0);
                            }
                        }
                    }
                    deviceIndex += 1;  //实例的编号自增1

                    // The loop goes on while the mouse is not yet flagged and the last SetupAPI
                    // call succeeded. A failed detail call also ends the scan early.
                    keepSearching = (myDeviceDetectedMouse == false) && (isSuccess == true);
                } while (keepSearching);//当没有找到匹配的设备，并且匹配成功跳出循环

            }
            catch (Exception e)
            {
                WriteInLog("遍历设备异常：" + e.ToString(), 0);
            }
            finally
            {
                // Frees a detail buffer left behind when an exception interrupted an iteration.
                // The info set is destroyed on every path out.
                if (detailDataBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(detailDataBuffer);
                }
                if (deviceInfoSet != IntPtr.Zero)
                {
                    //删除设备信息集
                    DeviceManagement.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }

            //如果找到匹配的设备
            try
            {

                // Reached only when both the input path and the output path were found during
                // enumeration.
                if (myDeviceDetectedMouse)
                {
                    try
                    {
                        //注册设备通知格式，并且注册设备通知返回句柄
                        noError = MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathMouseName, frmMainHandle, hidGuid, ref deviceNotificationHandle);

                    }
                    catch (Exception e)
                    {
                        WriteInLog("注册设备或者设备类型" + e.ToString(), 0);
                    }

                    // MyHid.Capabilities is one field shared with the keyboard scan. Each reader
                    // sizes its buffer from it when the thread starts, so it holds whichever
                    // device was scanned last.
                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandleMouse);

                    // noError is the registration result here. If registration threw, it is still
                    // the last HidD_GetAttributes result. The reader starts only when it is true.
                    if (noError)
                    {
                        hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);

                        GetMouseInputReportBufferSize();

                        // Keeps the flag true until a new reader is ready, so it stays true if the
                        // read handle below fails to open.
                        endthreadMouse = true;


                        // The handles of an earlier scan are closed before they are replaced.
                        if (readHandleMouse != null)
                        {
                            readHandleMouse.Close();
                            writeHandleMouse.Close();
                        }
                        // Opened overlapped, because the reader uses an event and a 200 ms wait
                        // for each read.
                        readHandleMouse = FileIO.CreateFile(myDevicePathMouseName, 0x80000000, 3, IntPtr.Zero, 0x3, 0x40000000, 0);

                        // Read and write access without the overlapped flag, so SendToDevice64
                        // writes on this handle block until they complete. If the output path was
                        // never set, this open fails and SendToDevice64 sends nothing useful.
                        writeHandleMouse = FileIO.CreateFile(myDevicePathOutputMouse, 0xC0000000, 3, IntPtr.Zero, 0x3, 0, 0);

                        if (readHandleMouse.IsInvalid)
                        {
                            endthreadMouse = true;
                        }
                        else
                        {

                            // Discards input reports queued before the reader starts, so the first
                            // reply it decodes belongs to this session.
                            MyHid.FlushQueue(readHandleMouse);//阻止訪問HID輸入設備的隊列
 
                            // The flag must be false before Start, because the loop condition is
                            // checked as soon as the thread runs. The thread is started without an
                            // argument, so its FormHandle parameter is null.
                            endthreadMouse = false;
                            System.Threading.Thread.Sleep(50);
                            myMouseThread = new Thread(MyThreadMouseMethod);
                            myMouseThread.Start();
                            myMouseThread.IsBackground = true;
                        }
                    }

                }
                else
                {
                }
                return myDeviceDetectedMouse;
            }
            catch (Exception)
            {
                // An exception after detection, for example from GetMouseInputReportBufferSize,
                // still returns the detection flag. The reader may then not be running.
                return myDeviceDetectedMouse;
            }
        }


        /// <summary>
        /// 查找VID和PID
        /// </summary>
        /// <param name="vendorID">VID</param>
        /// <param name="productID">PID</param>
        /// <param name="flag">表示输入匹配模式，1用于比对PC端传过来的，0用于比对设备输入的</param>
        /// <returns>返回查找的结构</returns>
        private Boolean FindTheHid(int myVendorID, int myProductID, int flag)
        {//flag是0表示正在删除设备

            Boolean noError = false;

            string devicePathName;

            Guid hidGuid = Guid.Empty;
            Int32 deviceIndex = 0;

            //用于保存设备描述信息
            IntPtr deviceInfoSet = IntPtr.Zero;//接受所有设备信息集的句柄
            // While true, each interface is checked as the input candidate. Once the input
            // interface matches, it turns false and every later interface triggers the output-path
            // search.
            Boolean firstDevice = true;//用于表示是不是已经匹配到设备
            Int32 requiredSize = 0;//接受返回的大小
            IntPtr detailDataBuffer = IntPtr.Zero;
            DeviceManagement.SP_DEVICE_INTERFACE_DATA deviceInfoData = new DeviceManagement.SP_DEVICE_INTERFACE_DATA();
            Boolean isSuccess;
            Boolean keepSearching;


            try
            {
                //用于判断是否成功查找设备
                myDeviceDetected = false;
                Hid.HidD_GetHidGuid(ref hidGuid);//获取Hid的GUID类对象

                //使用GUID实例化所有设备的设备信息集对象deviceInfoSet
                deviceInfoSet = DeviceManagement.SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, 18);

                deviceIndex = 0;
                deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);


                do
                {
                    //用于得到设备接口的详细信息到DeviceInfoData,DeviceInfoSet是前面单步创建的设备信息集，包括所有支持的设备,hidGuid为所匹配的GUID，deviceIndex为设备编号，DeviceInfoData为所匹配的设备


                    isSuccess = DeviceManagement.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref hidGuid, deviceIndex, ref deviceInfoData);
                    if (isSuccess == false)
                    {//如果已经到达查找的最后一个设备，匹配到设备
                        //退出循环

 
                        isSuccess = false;

                        // The final filter uses the KeyBoardPID field, which the caller set just
                        // before the scan, and checks the same PID text twice. Unlike the mouse
                        // check, it has no "00" prefix and no VID test.
                        if (firstDevice == false)
                        {
                            try
                            {
                                foreach (string deviceName in devicePathNameList)
                                {
                                    //查找输出路径
                                    if (deviceName.IndexOf(Convert.ToString(KeyBoardPID, 16)) > -1)
                                    {
                                        if (deviceName.IndexOf("mi_01") > -1 && deviceName.IndexOf(Convert.ToString(KeyBoardPID, 16)) > -1)
                                        {
                                            myDeviceDetected = true;
                                            myDevicePathOutput = deviceName;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                WriteInLog("获取设备输出路径异常：" + e.ToString(), 0);
                            }
                        }
                    }
                    else
                    {
                        //返回详细的设备路径，deviceInfoSet当前的设备信息集合指针，deviceInfoData设备结构体指针，NULL，0，设备信息集的大小 返回一个表示操作是否成功（Bool）
                        isSuccess = DeviceManagement.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInfoData, IntPtr.Zero, 0, ref requiredSize, IntPtr.Zero);

                        //OS为32位指定SizeOf(int),为64位指定Int32和Int64
                        detailDataBuffer = Marshal.AllocHGlobal(requiredSize);//申请非托管内存空间

                        //将IntPtr类型的detailDataBuffer非托管内存中写入32位整型集合中的值
                        Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : 8);

                        //deviceInfoSet是一个设备信息集合句柄，deviceInfoData为设备信息集中的特定设备，deviceInfoData中的信息以非托管的格式返回给detailDataBuffer，requiredSize为detailDataBuffer的大小,没有关联的设备信息null
                        isSuccess = DeviceManagement.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInfoData, detailDataBuffer, requiredSize, ref requiredSize, IntPtr.Zero);

                        IntPtr pDevicePathName = new IntPtr(detailDataBuffer.ToInt64() + 4);

                        devicePathName = Marshal.PtrToStringAuto(pDevicePathName);//获取设备路径，可以使用此路径获取设备句柄
                        Marshal.FreeHGlobal(detailDataBuffer);
                        detailDataBuffer = IntPtr.Zero;

                        //将路径添加到设备路径列表
                        devicePathNameList.Add(devicePathName);


                        //判断获取到的设备路径信息
                        if (firstDevice == true)
                        {//匹配到的第一个设备

                            //用匹配到的第一个设备信息路径返回的句柄
                            if (hidHandle != null)
                            {
                                hidHandle.Close();
                            }
                            // Same flags as the mouse scan: read-only and overlapped, used only to
                            // read attributes and, once matched, capabilities.
                            hidHandle = FileIO.CreateFile(devicePathName, 0x80000000, 3, IntPtr.Zero, 0x3, 0x40000000, 0);

                            if (!hidHandle.IsInvalid)
                            {//判断是否成功

                                MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);//获取DeviceAttributes结构体的大小

                                //函数从一个HID类设备中获取它的厂商ID，产品ID和设备的版本号。返回是否成功的Boolean及出错码和厂商信息
                                noError = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);

                                if (noError)
                                {//判断是否查找是否成功

                                    // Example: an interface with matching IDs but without "mi_01"
                                    // in its path is rejected. Only one interface of a composite
                                    // keyboard passes.
                                    if ((MyHid.DeviceAttributes.VendorID == myVendorID) 
                                        && (MyHid.DeviceAttributes.ProductID == myProductID) && devicePathName.IndexOf("mi_01") > -1)
                                    {//判断返回的设备信息中的VID和PID是否和我们需要匹配的设备相等

                                        //若相等
                                        //将路径保存到全局数据myDevicePathName

                                        myDevicePathName = devicePathName;
                                        firstDevice = false;                    //此处必须set为false 

                                    }
                                    else
                                    {//没有匹配到设备

                                        //如果设备不匹配，关闭查找到的句柄，并继续匹配下一个设备信息集
                                        myDeviceDetected = false;
                                        hidHandle.Close();
                                    }

                                }
                                else
                                {//没有匹配到设备
                                    //用于关闭指定句柄函数，句柄成功关闭返回Boolean
                                    myDeviceDetected = false;
                                    hidHandle.Close();
                                }


                            }
                        }
                        else
                        {//剩余下的设备，主要为获取写入设备

                            try
                            {
                                // A path passes when it contains both the PID and the VID as
                                // lower-case hex plus "mi_01". Setting myDeviceDetected ends the
                                // loop at the check below. The last such path in the current list
                                // becomes the output path.
                                foreach (string deviceName in devicePathNameList)
                                {
                                    //查找输出路径
                                    if (deviceName.IndexOf(Convert.ToString(myProductID, 16)) > -1)
                                    {
                                        if (deviceName.IndexOf("mi_01") > -1 && deviceName.IndexOf(Convert.ToString(myVendorID, 16)) > -1)
                                        {
                                            myDeviceDetected = true;
                                            myDevicePathOutput = deviceName;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                WriteInLog("获取设备输出路径异常：" + e.ToString(), 0);
                            }
                        }
                    }
                    deviceIndex += 1;  //实例的编号自增1

                    // Stops as soon as an output path is found, or when enumeration or a detail
                    // call fails.
                    keepSearching = (myDeviceDetected == false) && (isSuccess == true);
                } while (keepSearching);//当没有找到匹配的设备，并且匹配成功跳出循环

            }
            catch (Exception e)
            {
                WriteInLog("遍历设备异常：" + e.ToString(), 0);
            }
            finally
            {
                if (detailDataBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(detailDataBuffer);
                }
                if (deviceInfoSet != IntPtr.Zero)
                {
                    //删除设备信息集
                    DeviceManagement.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }

            //如果找到匹配的设备
            try
            {

                if (myDeviceDetected)
                {
                    try
                    {
                        //注册设备通知格式，并且注册设备通知返回句柄
                        noError = MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathName, frmMainHandle, hidGuid, ref deviceNotificationHandle);

                    }
                    catch (Exception e)
                    {
                        WriteInLog("注册设备或者设备类型" + e.ToString(), 0);
                    }

                    // Read from hidHandle, which stays open after the match. That happens before
                    // GetInputReportBufferSize also uses the handle.
                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);

                    if (noError)
                    {
                        hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);

                        // An exception here is rethrown, skips the reader startup and reaches the
                        // catch below, which shows a message box.
                        GetInputReportBufferSize();
                        // The handles of an earlier scan are closed before they are replaced.
                        if (readHandle != null)
                        {
                            readHandle.Close();
                            writeHandle.Close();
                        }
                        readHandle = FileIO.CreateFile(myDevicePathName, 0x80000000, 3, IntPtr.Zero, 0x3, 0x40000000, 0);

                        // Synchronous read and write handle on the output path, used by
                        // SendToDevice64 with tag 0.
                        writeHandle = FileIO.CreateFile(myDevicePathOutput, 0xC0000000, 3, IntPtr.Zero, 0x3, 0, 0);

                        // If the read handle is invalid, endthread stays true. ExitfindMyDevice
                        // then goes on to the next keyboard model.
                        if (readHandle.IsInvalid)
                        {
                            endthread = true;
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine("\r\n" + myDevicePathName);
                            // Discards reports queued before the reader starts.
                            MyHid.FlushQueue(readHandle);//阻止訪問HID輸入設備的隊列

                            endthread = false;
                            System.Threading.Thread.Sleep(50);
                            myThread = new Thread(MyThreadMethod);
                            // The thread is not marked as background, so it keeps running until
                            // endthread is set or an exception ends it.
                            myThread.Start();
                        }
                    }

                }
                else
                {
                }
                return myDeviceDetected;
            }
            catch (Exception)
            {
                // Runs on the thread that called the scan, for example the UI thread handling a
                // device notice.
                System.Windows.Forms.MessageBox.Show("发现设备尝试读取数据异常");
                return myDeviceDetected;
            }
        }
        /// <summary>
        /// 比较VID和PID是否相等
        /// </summary>
        /// <param name="vendorID"></param>
        /// <param name="productID"></param>
        /// <returns></returns>
        private Boolean GetVendorAndProductIDCompare(int myVendorID, int myProductID)
        {
            try
            {
                //核对VID和PID的有效性
                intvp tempv;
                foreach (var item in IntVidPid)
                {
                    tempv = (intvp)item;
                    if (tempv.vid == myVendorID && tempv.pid == myProductID)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ee)
            {
                WriteInLog("比对VID和PID异常" + ee.ToString(), 0);
                return false;
            }
        }
        /// <summary>
        /// 获取设备输入的字节数
        /// </summary>
        private void GetInputReportBufferSize()
        {
            int numberOfInputBuffers = 0;

            try
            {
                //获取HID驱动程序在其内部环形缓存中保持的输入报告的数目
                MyHid.GetNumberOfInputBuffers(hidHandle, ref numberOfInputBuffers);
            }
            catch (Exception e)
            {
                WriteInLog("获取 HID设备驱动中的buffer大小异常:" + e.ToString(), 0);
                throw;
            }
        }
        /// <summary>
        /// 获取设备输入的字节数
        /// </summary>
        private void GetMouseInputReportBufferSize()
        {
            int numberOfInputBuffers = 0;

            try
            {
                //获取HID驱动程序在其内部环形缓存中保持的输入报告的数目
                MyHid.GetNumberOfInputBuffers(hidHandleMouse, ref numberOfInputBuffers);
            }
            catch (Exception e)
            {
                WriteInLog("获取 HID设备驱动中的buffer大小异常:" + e.ToString(), 0);
                throw;
            }
        }


        /// <summary>
        /// 线程类
        /// </summary>
        /// <param name="FormHandle"></param>
        private void MyThreadMethod(object FormHandle)
        {
            // Keyboard reader loop. Each pass issues an overlapped read into unmanaged memory and
            // waits up to 200 ms on an event. A completed report is copied into tempInputReport
            // and dispatched on byte 1, the command code. Replies update fields, raise events,
            // post messages or send follow-up commands. Idle or failed waits cancel the pending
            // read so the next pass can start a new one.
            IntPtr MyEvent = System.IntPtr.Zero;
            System.Threading.NativeOverlapped myNativeOverlapped = new System.Threading.NativeOverlapped();
            IntPtr pMyBuffer = System.IntPtr.Zero;
            IntPtr myOverlapped = System.IntPtr.Zero;
            int ByteReturn = 0;
            int ReturnValue = 0;
            bool noError;
            byte[] tempInputReport = null;
            int nNumInputBuffers = 0;

            // Everything below, including the event handlers raised here, runs on this thread, not
            // the UI thread. Any exception, such as an index past a short report or a throwing
            // handler, lands in the catch at the end, which logs it and ends the reader as if the
            // keyboard were removed, so the next device notice scans for it again.
            try
            {
                // The report buffer uses the input length from the shared capabilities. It is
                // sized once, so a later rescan of the other device does not resize it.
                tempInputReport = new byte[MyHid.Capabilities.InputReportByteLength];
                Hid.HidD_GetNumInputBuffers(readHandle, ref nNumInputBuffers);
                // Auto-reset, initially unsignaled. Each completed read signals it once, and
                // WaitForSingleObject clears it.
                MyEvent = FileIO.CreateEvent(IntPtr.Zero, false, false, "");
                myNativeOverlapped.OffsetLow = 0;
                myNativeOverlapped.OffsetHigh = 0;
                myNativeOverlapped.EventHandle = MyEvent;
                //申请非托管内存空间
                pMyBuffer = Marshal.AllocHGlobal(tempInputReport.Length);
                //申请非托管内存空间
                myOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(myNativeOverlapped));

                // The OS writes completion data into this unmanaged copy of the overlapped struct
                // while a read is pending. It must stay allocated until the loop ends, which is
                // why it is freed only in finally.
                Marshal.StructureToPtr(myNativeOverlapped, myOverlapped, false);
                while (!endthread)
                {
                    if (readHandle != null || (!readHandle.IsInvalid))
                    {
                        // With an overlapped handle this usually returns false with a pending
                        // status. The error codes are fetched into point but do not change the
                        // flow. The wait below decides what happens.
                        noError = FileIO.ReadFile(readHandle, pMyBuffer, tempInputReport.Length, ref ByteReturn, myOverlapped);

                        int point = 0;
                        if (!noError)
                        {
                            point = Hid.GetLastError();
                            point = Marshal.GetLastWin32Error();
                        }


                        // WAIT_OBJECT_0 (0) means the read completed. WAIT_TIMEOUT (258) means no
                        // report arrived within 200 ms. Every other result is treated like a
                        // timeout.
                        ReturnValue = FileIO.WaitForSingleObject(MyEvent, 200);

                        switch (ReturnValue)
                        {
                            case 0:
                                {
                                    // Fetches the real number of bytes read. The buffer is cleared
                                    // first, so bytes past a short report read as zero.
                                    FileIO.GetOverlappedResult(readHandle, myOverlapped, ref ByteReturn, false);
                                    Array.Clear(tempInputReport, 0, tempInputReport.Length);
                                    Marshal.Copy(pMyBuffer, tempInputReport, 0, ByteReturn);


                                    switch (tempInputReport[1])
                                    {
                                        case 0x01:
                                            {//进入超频返回数据结果
                                                // Example: bytes 4 and 5 of 0x12 and 0x34 give
                                                // 0x1234, which is 4660.
                                                DataAccess = ((tempInputReport[4]) << 8) + (tempInputReport[5]);
                                                  if (Power_event != null)
                                                  {
                                                      Power_event();
                                                  }
                                                break;
                                            }
                                        case 0x02:
                                            {//下载返回的数据结果
                                                LastAccess= ((tempInputReport[3]) << 8) + (tempInputReport[4]);

                                                // The gate on End separates an ongoing download from
                                                // its last stage. With End false, only a reply whose
                                                // byte 5 is 0 is posted, and byte 5 is sent as the
                                                // message's last argument.
                                                if (down_event != null&& End)
                                                {
                                                    down_event();
                                                }
                                                if(!End)
                                                {
                                                    if(tempInputReport[5]==0)
                                                    {
                                                        FileIO.PostMessage(frmMainHandle, 1125, 0x834, tempInputReport[5]);
                                                    }
                                                }
                                              
                                                break;
                                            }
                                        case 0x03:
                                            {//当返回头部返回值配置数据为1时操作

                                                // A non-zero byte 2 is answered at once from this
                                                // thread with command 0x05 to the keyboard: report
                                                // ID 0, byte 1 set to 0x05, all other bytes zero.
                                                if (tempInputReport[2] != 0)//表示已经准备准备退出当前状态
                                                {
                                                    byte[] tempS = new byte[65];
                                                    tempS[0] = 0x00;
                                                    tempS[1] = 0x05;
                                                    
                                                    SendToDevice64(tempS,false,0);
                                                }

                                                break;
                                            }
                                        case 0x04:
                                            {//选择模式返回数据结果//发送下载数据包成功
                                              
                                                break;
                                            }
                                        case 0x05:
                                            {//读取配置数据大小
                                                   // Example: bytes 2 and 3 of 0x01 and 0x00 give 256.
                                                   FLASHSize = tempInputReport[2] << 8;
                                                   FLASHSize = FLASHSize|tempInputReport[3];
                                                  if (SIZERead_event != null)
                                                  {
                                                      SIZERead_event();
                                                  }
                                                break;
                                            }
                                        case 0x06:
                                            {//选择模式返回数据结果
                                                KeyBoardMode = tempInputReport[2];
                                                  // Mode_event fires only when it has a subscriber and
                                                  // byte 4 is 0. Any other case, including byte 4 of 0
                                                  // with no subscriber, posts byte 2 to the main
                                                  // window instead.
                                                  if(Mode_event != null&& tempInputReport[4]==0x00)
                                                  {
                                                       Mode_event();
                                                  }
                                                  else
                                                  {
                                                      FileIO.PostMessage(frmMainHandle, 1125, 0x44b, tempInputReport[2]);//USBRF切换成功
                                                  }
                                                 
                                                break;
                                            }
                                        case 0x07:
                                            {//下载后信息读宏
                                                // Byte 2 picks the macro sub-command: 0x01 streams
                                                // macro data, 0x02 lists macro names and 0x03
                                                // streams info data. Other values are ignored.
                                                switch (tempInputReport[2])
                                                {
                                                    case 0x01:
                                                        {
                                                            if (tempInputReport[4] != 0)//判断跟随值是否大于0，大于0继续读取
                                                            {
                                                                // Byte 4 is the number of data bytes, which start at
                                                                // byte 5. Example: byte 4 of 3 appends bytes 5, 6
                                                                // and 7. A report with byte 4 of 0 marks the end of
                                                                // the stream.
                                                                int readNum = tempInputReport[4];
                                                                for (int i = 0; i < readNum; i++)
                                                                {
                                                                    MacroNameList.myMacroData.Add(tempInputReport[(i + 5)]);
                                                                }
                                                            }
                                                            else//===0读取完成
                                                            {
                                                                Debug.WriteLine(MacroNameList.myMacroData.Count.ToString());
                                                                
                                                                if (ReadMacro_event != null)
                                                                {
                                                                    ReadMacro_event();
                                                                }
                                                              
                                                            }

                                                            break;
                                                        }
                                                    case 0x02:
                                                        {
                                                            // Byte 3 is the macro ID, and 0 ends the name list.
                                                            // Byte 4 becomes PowerType, and bytes 35 and 36 are
                                                            // the big-endian size. Example: 0x02 and 0x10 give
                                                            // 528.
                                                            if (tempInputReport[3] != 0)
                                                            {
                                                                byte[] nameBytes = new byte[65];
                                                                // The name is the 30 bytes from byte 5, read by
                                                                // ByteTOWore as 15 two-byte characters. The
                                                                // remaining zero bytes of nameBytes are dropped there.
                                                                Array.Copy(tempInputReport, 5, nameBytes, 0, 30);

                                                                MacroNameStruct macroName = new MacroNameStruct();
                                                                macroName.Size = tempInputReport[35] << 8;
                                                                macroName.Size = macroName.Size | tempInputReport[36];
                                                                macroName.MacroID = tempInputReport[3];
                                                                macroName.PowerType = tempInputReport[4];
                                                                macroName.Name = ByteTOWore(nameBytes);
                                                                MacroNameList.myMacroName.Add(macroName);
                                                            }
                                                            else
                                                            {
                                                                // The end of the name list starts the info read. The
                                                                // 07 03 request sent here makes the keyboard answer
                                                                // with the sub-type 0x03 reports handled below.
                                                                GetInfoData();
                                                            }

                                                      
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {//读取宏信息数据

                                                            // The info data is gathered in
                                                            // MacroNameList.myInfoData the same way as the macro
                                                            // data: a count in byte 4, followed by that many
                                                            // bytes.
                                                            if (tempInputReport[4] != 0)//判断跟随值是否大于0，大于0继续读取
                                                            {

                                                                int readNum = tempInputReport[4];
                                                                for (int i = 0; i < readNum; i++)
                                                                {
                                                                    MacroNameList.myInfoData.Add(tempInputReport[(i + 5)]);
                                                                }

                                                            }
                                                            else//===0读取完成  消息发布数据处理完成，转换为时间线
                                                            {
                                                                // Completion is reported only when the low nibble of
                                                                // byte 3 is 5. Example: 0x15 and 0x05 pass, 0x04
                                                                // does not. The keyboard mode is restored only
                                                                // inside this branch, so it needs a KeyRead_event
                                                                // subscriber.
                                                                if ((KeyRead_event != null) && ((tempInputReport[3] & 0x0f) == 0x05))
                                                                {
                                                                    KeyRead_event();
                                                                    if (isKeyboardManage)
                                                                    {
                                                                        // Runs on this reader thread and sleeps 100 ms, or
                                                                        // 150 ms for a wireless keyboard. No reports are
                                                                        // read during that time.
                                                                        USBRFDefault();
                                                                        MacroSend = false;
                                                                        isKeyboardManage = false;
                                                                    }
                                                                        
                                                                }
                                                            }
                                                   
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                    }
                                    break;

                                }

                            case 258:
                                {
                                    //也是超时  是空闲了，取消掉阻塞的读取
                                    if (!readHandle.IsClosed)
                                    {
                                        // Cancelling the pending read stops a later completion
                                        // from writing into the buffer or signaling the event
                                        // after the next ReadFile starts. IsClosed avoids
                                        // cancelling on a handle another scan has already closed.
                                        FileIO.CancelIo(readHandle);
                                    }
                                    break;
                                }

                            default:
                                {
                                    //也是空闲了，取消掉阻塞的读取
                                    if (!readHandle.IsClosed)
                                    {
                                        FileIO.CancelIo(readHandle);
                                    }
                                    break;
                                }
                        }
                    }
                    else
                    {
                        endthread = true;
       
                    }
                }
            }
            catch (Exception e)
            {
                // Marking the keyboard as not detected lets the next arrival or node-change notice
                // in OnDeviceChange rescan it.
                WriteInLog("读取键盘数据异常：" + e.ToString(), 0);
                endthread = true;
                myDeviceDetected = false;
            }
            finally
            {
                // Runs however the loop ends. The event and both unmanaged blocks belong to this
                // thread alone.
                FileIO.CloseHandle(MyEvent);
                Marshal.FreeHGlobal(pMyBuffer);
                Marshal.FreeHGlobal(myOverlapped);
            }
        }
        
		/// <summary>
		/// Sends command 0x06 with the current KeyBoardMode and byte 3 set to 0x01. For a wireless
		/// keyboard (DeviceTag 1) it then sends the same command with byte 3 set to 0x10. The
		/// buffer is reused, so only byte 3 differs between the two writes.
		/// </summary>
		public void USBRFDefault()
        {
            byte[] outputBuffer = new byte[65];

            System.Threading.Thread.Sleep(100);

            outputBuffer[1] = 0x06;
            outputBuffer[2] = (byte)KeyBoardMode;
            outputBuffer[3] = 0x01;
            SendToDevice64(outputBuffer, false, 0);




            if (DeviceTag == 0x01)
            {
                System.Threading.Thread.Sleep(50);
                outputBuffer[1] = 0x06;
                outputBuffer[2] = (byte)KeyBoardMode;
                outputBuffer[3] = 0x10;
                SendToDevice64(outputBuffer, false, 0);
            }
		}
        /// <summary>
        /// Asks the keyboard for its info data. The replies arrive as 0x07 sub-type 0x03 reports in
        /// MyThreadMethod.
        /// </summary>
        private void GetInfoData()
        {
            //生成数据格式，获取信息
            //输出格式
            //00 07 03 00 00 00 00 00 00 00 00 00 00 00 00 00 . . . . . . .
            byte[] outputBuffer = new byte[65];

            outputBuffer[0] = 0x00;
            outputBuffer[1] = 0x07;
            outputBuffer[2] = 0x03;


            SendToDevice64(outputBuffer, false, 0);
        }





        #region 鼠标线程

        /// <summary>
        /// Mouse reader loop with the same read, wait and cancel cycle as MyThreadMethod, on
        /// readHandleMouse. It stops on endthreadMouse. Follow-up commands go to the mouse through
        /// tag 1. Most replies are passed to the main window as posted messages rather than events.
        /// </summary>
        private void MyThreadMouseMethod(object FormHandle)
        {
            IntPtr MyEvent = System.IntPtr.Zero;
            System.Threading.NativeOverlapped myNativeOverlapped = new System.Threading.NativeOverlapped();
            IntPtr pMyBuffer = System.IntPtr.Zero;
            IntPtr myOverlapped = System.IntPtr.Zero;
            int ByteReturn = 0;
            int ReturnValue = 0;
            bool noError;
            byte[] tempInputReport = null;
            int nNumInputBuffers = 0;
            try
            {
                // The report buffer is sized from the shared MyHid.Capabilities, so it relies on
                // the mouse having been the last device scanned before this thread started.
                tempInputReport = new byte[MyHid.Capabilities.InputReportByteLength];
                Hid.HidD_GetNumInputBuffers(readHandleMouse, ref nNumInputBuffers);
                MyEvent = FileIO.CreateEvent(IntPtr.Zero, false, false, "");
                myNativeOverlapped.OffsetLow = 0;
                myNativeOverlapped.OffsetHigh = 0;
                myNativeOverlapped.EventHandle = MyEvent;
                //申请非托管内存空间
                pMyBuffer = Marshal.AllocHGlobal(tempInputReport.Length);
                //申请非托管内存空间
                myOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(myNativeOverlapped));

                Marshal.StructureToPtr(myNativeOverlapped, myOverlapped, false);

                while (!endthreadMouse)
                {
                    if (readHandleMouse != null || (!readHandleMouse.IsInvalid))
                    {
                        noError = FileIO.ReadFile(readHandleMouse, pMyBuffer, tempInputReport.Length, ref ByteReturn, myOverlapped);

                        int point = 0;
                        if (!noError)
                        {
                            point= Hid.GetLastError();
                            point = Marshal.GetLastWin32Error();
                        }
                       

                        ReturnValue = FileIO.WaitForSingleObject(MyEvent, 200);

                        switch (ReturnValue)
                        {
                            case 0:
                                {
                                    FileIO.GetOverlappedResult(readHandleMouse, myOverlapped, ref ByteReturn, false);
                                    Array.Clear(tempInputReport, 0, tempInputReport.Length);
                                    Marshal.Copy(pMyBuffer, tempInputReport, 0, ByteReturn);


                                    switch (tempInputReport[1])
                                    {
                                        case 0x01:
                                            {//进入超频返回数据结果
                                                DataAccessMouse = ((tempInputReport[4]) << 8) + (tempInputReport[5]);
                                                // A value of 0xffff, that is bytes 4 and 5 both
                                                // 0xff, posts a message before MousePower_event is
                                                // raised.
                                                if (DataAccessMouse == 0xffff)
                                                {
                                                    FileIO.PostMessage(frmMainHandle, 1125, 0x3fc, 0);
                                                }
                                                if (MousePower_event != null)
                                                {
                                                    MousePower_event();
                                                }
                                                
                                                break;
                                            }
                                        case 0x02:
                                            {//下载返回的数据结果
                                                LastAccessMouse =((tempInputReport[3]) << 8)+ (tempInputReport[4]);
                                                if (Mousedown_event != null&&MouseEnd==true)
                                                {
                                                    Mousedown_event();
                                                }
                                                break;
                                            }
                                        case 0x03:
                                            {//当返回头部返回值配置数据为1时操作

                                                if (tempInputReport[2] != 0)//表示已经准备准备退出当前状态
                                                {
                                                   
                                                    byte[] tempS = new byte[65];
                                                    tempS[0] = 0x00;
                                                    tempS[1] = 0x05;
                                                    // Tag 1 routes this 0x05 reply to the mouse write
                                                    // handle.
                                                    SendToDevice64(tempS, false, 1);
                                                }

                                                break;
                                            }
                                        case 0x04:
                                            {//选择模式返回数据结果//发送下载数据包成功
                                              
                                                break;
                                            }
                                        case 0x05:
                                            {//读取配置数据大小
                                                MouseFLASHSize = tempInputReport[2] << 8;
                                                MouseFLASHSize = MouseFLASHSize | tempInputReport[3];
                                                if (MouseSIZERead_event != null)
                                                {
                                                    MouseSIZERead_event();
                                                }
                                                break;
                                            }
                                        case 0x06:
                                            {//选择模式返回数据结果
                                                
                                                // Sleeps 200 ms on the reader thread before posting
                                                // the mode in byte 2, so no reports are read in that
                                                // time.
                                                System.Threading.Thread.Sleep(200);
                                                FileIO.PostMessage(frmMainHandle, 1125, 0x3ee, tempInputReport[2]);
                                                break;
                                            }
                                        case 0x07:
                                            {//下载后信息读宏
                   
                                                // The same sub-type layout as the keyboard's 0x07
                                                // reply. The data goes to the mouse lists in
                                                // MacroNameList, and sub-type 0x03 is only logged as
                                                // text.
                                                switch (tempInputReport[2])
                                                {
                                                    case 0x01:
                                                        {
                                                            if (tempInputReport[4] != 0)//判断跟随值是否大于0，大于0继续读取
                                                            {
                                                                int readNum = tempInputReport[4];
                                                                for (int i = 0; i < readNum; i++)
                                                                {
                                                                    MacroNameList.myMouseMacroData.Add(tempInputReport[(i + 5)]);
                                                                }

                                                            }
                                                            else//===0读取完成
                                                            {
                                                            
                                                                if (MouseReadMacro_event!= null)
                                                                {
                                                                    MouseReadMacro_event();
                                                                }
                                                            }

                                                            break;
                                                        }
                                                    case 0x02:
                                                        {
                                                            // A non-zero macro ID in byte 3 adds one name entry,
                                                            // and a zero ID ends the list. The zero case sends
                                                            // command 0x0b, which starts the relation transfer
                                                            // handled under 0x0b below.
                                                            if (tempInputReport[3] != 0)
                                                            {
                                                                
                                                                byte[] nameBytes = new byte[65];
                                                                Array.Copy(tempInputReport, 5, nameBytes, 0, 30);
                                                                MacroNameStruct macroName = new MacroNameStruct();
                                                                macroName.Size = tempInputReport[35]<<8;
                                                                macroName.Size = macroName.Size | tempInputReport[36];
                                                                macroName.MacroID = tempInputReport[3];
                                                                macroName.PowerType = tempInputReport[4];
                                                                macroName.Name = ByteTOWore(nameBytes);
                                                                MacroNameList.myMouseMacroName.Add(macroName);
                                                            }
                                                            if (tempInputReport[3] == 0)
                                                            {
                                                                GetInfoInmouse();
                                                            }
                                                     
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {//读取宏信息数据

                                                      
                                                            // Each info report is stored whole as decimal text
                                                            // in _showCmdList. No end marker is checked.
                                                            toConvertList(tempInputReport);
                                                       
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        case 0x09:
                                            {
                                                
                                                // Byte 2 selects the sub-type. Values 0x01, 0x02 and
                                                // 0x03 are checked separately, and other values do
                                                // nothing.
                                                if(tempInputReport[2]== 0x01)
                                                {//画线模式
                                                    FileIO.PostMessage(frmMainHandle, 1125, 0x446, tempInputReport[3]);
                                                }

                                                if(tempInputReport[2] == 0x03)
                                                {//上下档状态返回
                                                    
                                                   // Only a state of 0 is posted. A state of 1 just
                                                   // sets IsDPIaction, and other values change nothing.
                                                   if(tempInputReport[3]==0x00)
                                                   {
                                                       IsDPIaction = false;
                                                       FileIO.PostMessage(frmMainHandle, 1125, 0x445, tempInputReport[3]);
                                                   }
                                                   if(tempInputReport[3] == 0x01)
                                                   {
                                                       IsDPIaction = true;
                                                   }

                                                }
                                                if (tempInputReport[2] == 0x02)
                                                {//电竞档位数据返回
                                                    // Bytes 4 and 5 are stored as the X and Y values
                                                    // before byte 3 is posted, so a window handling the
                                                    // message can read them.
                                                    DPIvalueX=tempInputReport[4];
                                                    DPIvalueY=tempInputReport[5];
                                                     FileIO.PostMessage(frmMainHandle, 1125, 0x3f1, tempInputReport[3]);
                                                }
                                                break;
                                            }
                                        case 0x0a:
                                            {//鼠标回报率
                                                FileIO.PostMessage(frmMainHandle, 1125, 0x3f2, tempInputReport[2]);
                                                MousRPdata = tempInputReport[2];
                                           
                                                break;
                                            }
                                        case 0x0b:
                                            {
                                                //关联设置数据类型返回
                                  
                                                if (tempInputReport[2] == 0x01)
                                                {
                                                    RelationDataList.Clear();
                                                    
                                                    System.Array.Copy(tempInputReport, GlobalDataBuffer, 65);

                                                    FileIO.PostMessage(frmMainHandle, 1125, 0x3f3, tempInputReport[16]);
                                                }
                                                if (tempInputReport[2] == 0x02)
                                                { //连续接受数据
                                                    // Byte 5 holds the chunk length, and the chunk
                                                    // starts at byte 6. Example: byte 5 of 10 appends
                                                    // bytes 6 to 15. A length that runs past the end of
                                                    // the report throws.
                                                    byte[] chunk = new byte[tempInputReport[5]];

                                                    System.Array.Copy(tempInputReport, 6, chunk, 0, tempInputReport[5]);

                                                    for (int i = 0; i < chunk.Length; i++)
                                                    {
                                                        RelationDataList.Add(chunk[i]); //读取返回的数据
                                                    }

                                                    //接收完成
                                                    if ((RelationDataList.Count == 750) && (tempInputReport[3] == tempInputReport[4]))
                                                    {//如果数据数等于关联数据总数，可以判定接收完成，显示接收完成
                                                        // Completion needs exactly 750 collected bytes and
                                                        // bytes 3 and 4 equal. If the list passes 750, it
                                                        // stays incomplete until the next 0x01 reply clears
                                                        // it.
                                                        FileIO.PostMessage(frmMainHandle, 1125, 0x3f4, tempInputReport[3]);
                                                        IsDPIaction = true;
                                                    }
                                                }
                                                break;
                                            }
                                        case 0x0d:
                                            {//数据处理
                                                
                                                    // Both bytes are stored, but only byte 3 is posted.
                                                    USBState = tempInputReport[2];
                                                    RFState = tempInputReport[3];
                                                FileIO.PostMessage(frmMainHandle, 1125, 0x3f5, tempInputReport[3]);
                                               
                                                break;
                                            }
                                        case 0x0e:
                                            {//电竞类型数据返回

                                                // Each sub-type is checked on its own. 0x04 posts to
                                                // SettingHegHandle, 0x05 stores all four height
                                                // bytes, 0x06 updates only the two minimum bytes,
                                                // and 0x07 sets CanSet400Ahegiht.
                                                if (tempInputReport[2] == 0x04)
                                                {
                                                    FileIO.PostMessage(SettingHegHandle, 1125, 1, 1);
                                                }
                                                if (tempInputReport[2] == 0x05)
                                                {
                                                    MouseMinheightH= tempInputReport[3];
                                                    MouseMinheightL=tempInputReport[4];
                                                    MouseAutoheightH=tempInputReport[5];
                                                    MouseAutoheightL= tempInputReport[6];
                                                }
                                                if (tempInputReport[2] == 0x06)
                                                {//读取轨迹高度，最小轨迹高度发生改变

                                                    //执行对设备的重新扫描，获取值
                                                    MouseMinheightH = tempInputReport[3];
                                                    MouseMinheightL = tempInputReport[4];

                                                }

                                                if (tempInputReport[2] == 0x07)
                                                {//读取轨迹高度，最小轨迹高度发生改变

                                                    //执行对设备的重新扫描，获取值
                                                    CanSet400Ahegiht = true;

                                                }

                                                    break;
                                            }
                                        case 0x0f:
                                            {//当前模式数据返回
                                                // Posts the same code as the keyboard's USB/RF
                                                // switch reply, with the mode in byte 2.
                                                FileIO.PostMessage(frmMainHandle, 1125, 0x44b, tempInputReport[2]);
                                                break;
                                            }
                                    }

                                    break;

                                }

                            case 258:
                                {
                                    //也是超时  是空闲了，取消掉阻塞的读取
                                    if (!readHandleMouse.IsClosed)
                                    {
                                        // Cancels the idle read so that the next pass can issue a
                                        // new one without a stale completion.
                                        FileIO.CancelIo(readHandleMouse);
                                    }
                                    break;
                                }

                            default:
                                {
                                    //也是空闲了，取消掉阻塞的读取
                                    if (!readHandleMouse.IsClosed)
                                    {
                                        FileIO.CancelIo(readHandleMouse);
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Clearing the detection flag lets the next arrival or node-change notice rescan
                // the mouse.
                WriteInLog("读取鼠标数据异常：" + e.ToString(), 0);
                endthreadMouse = true;
                myDeviceDetectedMouse = false;
            }
            finally
            {
                FileIO.CloseHandle(MyEvent);
                Marshal.FreeHGlobal(pMyBuffer);
                Marshal.FreeHGlobal(myOverlapped);
            }
        }

        /// <summary>
        /// 将位转化成整型
        /// </summary>
        /// <param name="input"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetBitValue(byte input, int index)
        {
            // Returns bit index-1 of input, so index 1 is the lowest bit. Example: input
            // 0b00000100 with index 3 shifts right by 2 and gives 1. An index of 0 or less also
            // returns the lowest bit.
            int result = index > 0 ? (input >> (index - 1)) : input;
            result = result & 0x01;
            return result;
        }
        #endregion
        /// <summary>
        /// Sends command 0x0b to the mouse. The reply comes back as 0x0b reports in
        /// MyThreadMouseMethod.
        /// </summary>
        public void GetInfoInmouse()
        {
            byte[] outputBuffer = new byte[65];
            outputBuffer[0] = 0x00;
            outputBuffer[1] = 0x0b;

            SendToDevice64(outputBuffer, false, 1);
        }
        /// <summary>
        /// 读取键盘设备并且获取通知消息的关键部分
        /// </summary>
        /// <param name="m"></param>
        public void OnDeviceChange(Message m)
        {
            try
            {
                // Must be fed the WM_DEVICECHANGE messages of frmMainHandle. wParam 0x8000, device
                // arrival, and 7, device nodes changed, trigger rescans. 0x8004, removal complete,
                // is matched against the stored input paths. Exceptions are swallowed, so a failed
                // rescan shows only as missing posts.
                Debug.WriteLine(m.WParam.ToString());
                if (m.WParam.ToInt32() == 18)
                {
                    RegisteDeviceNotification();
                }
                // Re-registers at most once until the keyboard is removed, because removal resets
                // isCount.
                if (m.WParam.ToInt32() == 537 && isCount == false)
                {
                    RegisteDeviceNotification();
                    isCount = true;
                }


                if (m.WParam.ToInt32() == 0x8000 || m.WParam.ToInt32() == 7)
                {

                    // Only a device not yet detected is rescanned. A working reader is not stopped
                    // by an unrelated arrival.
                    if (myDeviceDetected == false)
                    {
                        ExitfindMyDevice();

                        // endthread is false only if some keyboard probe started a reader. Only
                        // then is code 1 posted with 0.
                        if (!endthread)
                        {
                            FileIO.PostMessage(frmMainHandle, 1125, 1, 0);
                        }
                    }
                  
                    if (myDeviceDetectedMouse == false)
                    {
                        ExitfindMyDeviceMouse();

                        if (!endthreadMouse)
                        {
                            // The first request is sent to a newly found mouse right away, so the
                            // relation data starts arriving on the new reader.
                            GetInfoInmouse();
                            FileIO.PostMessage(frmMainHandle, 1125, 2, 0);
                        }
                    }
                }
                else if (m.WParam.ToInt32() == 0x8004)
                {

                    // DeviceNameMatch compares the removed device with the stored input path.
                    // Setting the flag stops the reader within one wait, and code 1 with 1 tells
                    // the window the keyboard is gone.
                    if (MyDeviceManagement.DeviceNameMatch(m, myDevicePathName))
                    {
                        isCount = false;
                        endthread = true;
                        myDeviceDetected = false;
                        if (endthread)
                        {
                            FileIO.PostMessage(frmMainHandle, 1125, 1, 1);
                        }
                    }

                    // The same removal handling for the mouse, posting code 2 with 1.
                    if (MyDeviceManagement.DeviceNameMatch(m, myDevicePathMouseName))
                    {
                        endthreadMouse = true;
                        myDeviceDetectedMouse = false;
                        if (endthreadMouse)
                        {
                            FileIO.PostMessage(frmMainHandle, 1125, 2, 1);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public void RegisteDeviceNotification()
        {

            //设备存在后的操作，在移除设备时无效
            //设备存在后，重新建立设备监听

            Guid hidGuid = System.Guid.Empty;


            //调用动态连接库获取Hid的hidGuid类
            Hid.HidD_GetHidGuid(ref hidGuid);

            //建立设备新监听
            MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathName, frmMainHandle, hidGuid, ref deviceNotificationHandle);
            // Registers with the keyboard input path and the mouse output path. Both calls write
            // into deviceNotificationHandle, so it holds the handle of this second registration.
            MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathOutputMouse, frmMainHandle, hidGuid, ref deviceNotificationHandle);

        }

		 /// <summary>
        /// 向设备发送数据封装
        /// </summary>
        /// <returns></returns>
        public bool SendToDevice64(byte[] outputBuffer, bool isWrite,int tag)
        {
            // Writes the whole buffer to the keyboard (tag 0) or the mouse (tag 1). Any other tag,
            // a null handle or a failed write returns false. The write handles are synchronous, so
            // the call blocks the calling thread until the write finishes. Exceptions are logged
            // and reported as false.
            bool success = false;
            try
            {

                int numBytesWritten = 0;
                switch(tag)
                {
                    case 0:
                        {
                            if (writeHandle != null)
                            {
                                // The buffers built in this class are 65 bytes long. Byte 0 is the
                                // report ID, 0, and byte 1 is the command code.
                                success = FileIO.WriteFile(writeHandle, outputBuffer, outputBuffer.Length, ref numBytesWritten, IntPtr.Zero);//将outputBuffer输出到设备
                            }
                            break;
                        }
                    case 1:
                        {
                            if (writeHandleMouse != null)
                            {
                                success = FileIO.WriteFile(writeHandleMouse, outputBuffer, outputBuffer.Length, ref numBytesWritten, IntPtr.Zero);//将outputBuffer输出到设备
                            }
                            break;
                        }
                }
            }

            catch (Exception e)
            {
                WriteInLog("发送数据到设备异常：" + e.ToString(), 0);
            }
            return success;
        }


        /// <summary>
        /// Appends the content, after the time, as one line to log.txt beside the program. The
        /// reader threads and the UI thread may log at once, so the thread lock guards the file.
        /// </summary>
        public static void WriteInLog(string content, int flag)
        {
            // logLock is static, so writes from every instance and every thread go through the
            // file one at a time.
            lock (logLock)
            {
                System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + content + Environment.NewLine);
            }
        }



        /// <summary>
        /// 将字节转为宏名
        /// </summary>
        /// <param name="namebyte">字符的hex值</param>
        /// <returns></returns>
        public string ByteTOWore(byte[] namebyte)
        {
            // Reads each byte pair as one big-endian UTF-16 code unit and skips zero pairs
            // wherever they occur. Example: 0x00 0x41 0x00 0x00 0x00 0x42 gives "AB". With an odd
            // length the last byte is not read, so a 65-byte array yields at most 32 characters.
            ArrayList nameHexArr = new ArrayList();
            string temp = "";
            //遍历字节值，改值为写入设备的值
            for (int j = 0; j < namebyte.Length / 2; j++)
            {
                // Format "x" gives lower-case hex without padding. The padding below makes each
                // pair exactly four digits before parsing.
                string byteOne = namebyte[j * 2].ToString("x");
                string byteSec = namebyte[j * 2 + 1].ToString("x");

                if (byteSec.Length == 1)
                {
                    byteSec = "0" + byteSec;
                }
                if (byteOne.Length == 1)
                {
                    byteOne = "0" + byteOne;
                }

                string over = byteOne + byteSec;
                // Only a pair in which both bytes are zero is dropped. A pair such as 0x00 0x01 is
                // kept and becomes a control character.
                if (over != "0000")
                {
                    nameHexArr.Add(over);
                }

            }
            //遍历值，转换是字符并添加到字符中

            for (int i = 0; i < nameHexArr.Count; i++)
            {
                // Parsing the four hex digits gives the same value as (first << 8) | second. Each
                // value is cast straight to one char.
                temp = temp + ((char)(int.Parse(nameHexArr[i].ToString(), System.Globalization.NumberStyles.HexNumber)));

            }

            return temp;
        }

        //将返回的数据转换成列表
        public void toConvertList(byte[] Input)
        {
    
            // Formats a report as decimal byte values, each followed by a space. For example,
            // bytes 0, 7, 3 become "0 7 3 ". sb is emptied first, so each call starts from
            // nothing, and the list keeps the text, not sb itself, so earlier entries stay.
            sb.Remove(0, sb.Length);
        
            foreach (byte item in Input)
            {
                sb.Append(item + " ");

            }
        
            // _showCmdList grows by one entry for each report passed in. This method never removes
            // entries.
            _showCmdList.Add(sb.ToString());
        }
        #region 线程同步处理
        //线程锁
        private static object logLock = new object();
        #endregion
    }
}
