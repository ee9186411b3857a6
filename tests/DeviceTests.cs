using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Common;
using Xunit;

namespace Common.Tests
{
    [CollectionDefinition("stub", DisableParallelization = true)]
    public class StubCollection { }

    /// <summary>
    /// A fresh HIDSTUB_DIR for the Windows stand-in, listing the given interfaces, and one
    /// HIDCommonClass whose readers are ended at the end.
    /// </summary>
    public sealed class Stub : IDisposable
    {
        public const string Guid = "#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        public const string Kbd31 = @"kbd 1a2b 3c41 \\?\hid#vid_1a2b&pid_3c41&mi_01#7&1&0&0000" + Guid;
        public const string Kbd50 = @"kbd 1a2b 3c50 \\?\hid#vid_1a2b&pid_3c50&mi_01#7&1&0&0000" + Guid;
        public const string Mouse = @"mouse 1a2b 00a2 \\?\hid#vid_1a2b&pid_00a2&mi_01#7&2&0&0000" + Guid;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "hidstub-" + System.Guid.NewGuid().ToString("N"));
        public readonly HIDCommonClass Hid = new HIDCommonClass();

        public Stub(params string[] devices)
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("HIDSTUB_DIR", Dir);
            File.WriteAllLines(Path.Combine(Dir, "devices"), devices);
            MacroNameList.myMacroName.Clear();
            MacroNameList.myInfoData.Clear();
        }

        public void Send(string device, params string[] reports)
        {
            File.AppendAllLines(Path.Combine(Dir, device + ".in"), reports);
        }

        public string[] Lines(string file)
        {
            string path = Path.Combine(Dir, file);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        public bool Posted(string line)
        {
            return Lines("posted").Contains("0 465 " + line);
        }

        public static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 250 && !done(); i++) Thread.Sleep(20);
            Assert.True(done());
        }

        public void Dispose()
        {
            Hid.endthread = true;
            Hid.endthreadMouse = true;
            Hid.myThread?.Join();
            Hid.myMouseThread?.Join();
            Directory.Delete(Dir, true);
        }
    }

    [Collection("stub")]
    public class DeviceTests
    {
        static string Report(params byte[] bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("x2")));
        }

        [Fact]
        public void ExitfindMyDevice_FindsTheMi01KeyboardByConfiguredIds()
        {
            using (var stub = new Stub(Stub.Kbd31.Replace("mi_01", "mi_00").Replace("kbd ", "kbd0 "), Stub.Kbd31))
            {
                Assert.True(stub.Hid.ExitfindMyDevice());
                Assert.Equal(1, stub.Hid.KeyBoardType);
                Assert.Equal(0, stub.Hid.DeviceTag);
                Assert.Equal(HIDCommonClass.DeviceType.有线, stub.Hid.deType);
                Assert.Contains("mi_01", stub.Hid.myDevicePathName);
                Assert.False(stub.Hid.endthread);
                Assert.True(stub.Hid.myThread.IsAlive);
            }
            using (var stub = new Stub(Stub.Kbd50))
            {
                Assert.True(stub.Hid.ExitfindMyDevice());
                Assert.Equal(0, stub.Hid.KeyBoardType);
                Assert.Equal(1, stub.Hid.DeviceTag);
                Assert.Equal(HIDCommonClass.DeviceType.无线, stub.Hid.deType);
            }
            using (var stub = new Stub(Stub.Mouse))
            {
                Assert.False(stub.Hid.ExitfindMyDevice());
                Assert.Equal(HIDCommonClass.DeviceType.无设备, stub.Hid.deType);
                Assert.True(stub.Hid.endthread);
            }
        }

        [Fact]
        public void ExitfindMyDeviceMouse_FindsMG400AAndPostsIt()
        {
            using (var stub = new Stub(Stub.Kbd31, Stub.Mouse))
            {
                Assert.True(stub.Hid.ExitfindMyDeviceMouse());
                Assert.Equal(HIDCommonClass.MouseType.MG400A, stub.Hid.mouseType);
                Assert.True(stub.Posted("fa1 0"));
                Assert.False(stub.Posted("fa0 0"));
                Assert.True(stub.Hid.myMouseThread.IsAlive);
            }
        }

        [Fact]
        public void KeyboardReader_DispatchesReplies()
        {
            using (var stub = new Stub(Stub.Kbd31))
            {
                HIDCommonClass hid = stub.Hid;
                int sizeRead = 0, modeSet = 0, keyRead = 0;
                hid.SIZERead_event += () => sizeRead++;
                hid.KeyRead_event += () => keyRead++;
                stub.Send("kbd", "00 05 00 00");   // sent before the reader starts: flushed
                Assert.True(hid.ExitfindMyDevice());

                stub.Send("kbd", "00 05 04 00");
                Stub.WaitFor(() => sizeRead == 1);
                Assert.Equal(1024, hid.FLASHSize);

                // 06: no Mode_event handler, so the mode is posted as 0x44b.
                stub.Send("kbd", "00 06 02 00 00");
                Stub.WaitFor(() => stub.Posted("44b 2"));
                Assert.Equal(2, hid.KeyBoardMode);
                hid.Mode_event += () => modeSet++;
                stub.Send("kbd", "00 06 03 00 00", "00 06 01 00 01");
                Stub.WaitFor(() => stub.Posted("44b 1"));
                Assert.Equal(1, modeSet);
                Assert.False(stub.Posted("44b 3"));

                // 07 02: a name record (id 1, power type 2, "AB", 0x0120 bytes), then id 0 asks for 07 03.
                var record = new byte[37];
                record[1] = 0x07; record[2] = 0x02; record[3] = 1; record[4] = 2;
                record[6] = 0x41; record[8] = 0x42; record[35] = 0x01; record[36] = 0x20;
                stub.Send("kbd", Report(record), "00 07 02 00");
                Stub.WaitFor(() => stub.Lines("kbd.out").Any(l => l.StartsWith("00 07 03 00")));
                MacroNameStruct name = MacroNameList.myMacroName.Single();
                Assert.Equal("AB", name.Name);
                Assert.Equal(288, name.Size);
                Assert.Equal(1, name.MacroID);
                Assert.Equal(2, name.PowerType);

                // 07 03: data, then its end; with isKeyboardManage the mode is sent once.
                hid.isKeyboardManage = true;
                stub.Send("kbd", "00 07 03 00 02 aa bb", "00 07 03 04 00", "00 07 03 15 00");
                Stub.WaitFor(() => keyRead == 1);
                Assert.Equal(new byte[] { 0xaa, 0xbb }, MacroNameList.myInfoData);
                Stub.WaitFor(() => stub.Lines("kbd.out").Any(l => l.StartsWith("00 06 01 01")));
                Assert.False(hid.isKeyboardManage);

                // 03 with byte 2 set is answered with 05; 02 with End false and byte 5 zero posts 0x834.
                stub.Send("kbd", "00 03 00", "00 03 01", "00 02 00 00 10 00");
                Stub.WaitFor(() => stub.Posted("834 0"));
                Assert.Equal(16, hid.LastAccess);
                Assert.Single(stub.Lines("kbd.out"), l => l.StartsWith("00 05 00"));

                // A count past the report's end ends the reader as a removal, so code 7 scans again.
                stub.Send("kbd", "00 07 03 00 ff");
                Stub.WaitFor(() => hid.endthread);
                Assert.False(hid.myDeviceDetected);
                hid.OnDeviceChange(Message.Create(IntPtr.Zero, 0x219, new IntPtr(7), IntPtr.Zero));
                Assert.False(hid.endthread);
                Assert.True(stub.Posted("1 0"));
            }
        }

        [Fact]
        public void MouseReader_DispatchesReplies()
        {
            using (var stub = new Stub(Stub.Mouse))
            {
                HIDCommonClass hid = stub.Hid;
                Assert.True(hid.ExitfindMyDeviceMouse());

                stub.Send("mouse", "00 09 02 05 10 20", "00 09 03 01");
                Stub.WaitFor(() => stub.Posted("3f1 5") && hid.IsDPIaction);
                Assert.Equal(0x10, hid.DPIvalueX);
                Assert.Equal(0x20, hid.DPIvalueY);
                stub.Send("mouse", "00 09 03 00", "00 09 01 07", "00 0a 04");
                Stub.WaitFor(() => stub.Posted("3f2 4"));
                Assert.True(stub.Posted("445 0") && stub.Posted("446 7"));
                Assert.False(hid.IsDPIaction);
                Assert.Equal(4, hid.MousRPdata);

                // 0b: a header, then 50-byte packets; complete at 750 bytes with bytes 3 and 4 equal.
                var header = new byte[65];
                header[1] = 0x0b; header[2] = 0x01; header[16] = 0x0f;
                stub.Send("mouse", Report(header));
                for (int i = 1; i <= 14; i++)
                    stub.Send("mouse", "00 0b 02 " + i.ToString("x2") + " 0f 32 " + Report(Enumerable.Repeat((byte)i, 50).ToArray()));
                Stub.WaitFor(() => hid.RelationDataList.Count == 700);
                Assert.True(stub.Posted("3f3 f"));
                Assert.Equal(0x0f, hid.GlobalDataBuffer[16]);
                Assert.False(stub.Posted("3f4 f"));
                stub.Send("mouse", "00 0b 02 0f 0f 32 " + Report(new byte[50]));
                Stub.WaitFor(() => stub.Posted("3f4 f"));
                Assert.Equal((byte)14, hid.RelationDataList[699]);

                stub.Send("mouse", "00 0d 01 02", "00 0e 05 01 02 03 04", "00 0f 03", "00 07 03 01 02", "00 07 02 00", "00 01 00 00 ff ff");
                Stub.WaitFor(() => stub.Posted("3fc 0"));
                Assert.True(stub.Posted("3f5 2") && stub.Posted("44b 3"));
                Assert.Equal(1, hid.USBState);
                Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { hid.MouseMinheightH, hid.MouseMinheightL, hid.MouseAutoheightH, hid.MouseAutoheightL });
                Assert.StartsWith("0 7 3 1 2 0 ", hid._showCmdList.Cast<object>().Last().ToString());
                Assert.StartsWith("00 0b 00", stub.Lines("mouse.out").Single());

                stub.Send("mouse", "00 0b 02 01 0f ff");
                Stub.WaitFor(() => hid.endthreadMouse);
                Assert.False(hid.myDeviceDetectedMouse);
            }
        }

        [Fact]
        public void Commands_GoToTheTaggedDevice()
        {
            using (var stub = new Stub(Stub.Kbd50, Stub.Mouse))
            {
                HIDCommonClass hid = stub.Hid;
                Assert.True(hid.ExitfindMyDevice());
                Assert.True(hid.ExitfindMyDeviceMouse());
                var command = new byte[65];
                command[1] = 0x0c;
                Assert.True(hid.SendToDevice64(command, false, 0));
                command[1] = 0x0d;
                Assert.True(hid.SendToDevice64(command, false, 1));
                Assert.False(hid.SendToDevice64(command, false, 2));
                Assert.Equal(new[] { "00 0c 00" }, stub.Lines("kbd.out").Select(l => l.Substring(0, 8)));
                Assert.Equal(new[] { "00 0d 00" }, stub.Lines("mouse.out").Select(l => l.Substring(0, 8)));
                Assert.Equal(65, stub.Lines("kbd.out")[0].Split(' ').Length);

                // DeviceTag 1 (wireless) sends the mode twice, for USB then RF.
                hid.KeyBoardMode = 2;
                hid.USBRFDefault();
                Assert.Equal(new[] { "00 0c 00 00", "00 06 02 01", "00 06 02 10" }, stub.Lines("kbd.out").Select(l => l.Substring(0, 11)));

                // A failed send is logged beside the program.
                string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
                int logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
                Assert.False(hid.SendToDevice64(null, false, 0));
                Assert.Contains("发送数据到设备异常", File.ReadAllText(log).Substring(logged));
            }
        }

        [Fact]
        public void OnDeviceChange_StopsTheNamedDeviceAndFindsNewOnes()
        {
            using (var stub = new Stub(Stub.Kbd31))
            {
                HIDCommonClass hid = stub.Hid;
                Assert.True(hid.ExitfindMyDevice());

                hid.OnDeviceChange(Removal(hid.myDevicePathName.Replace("3c41", "3c99")));
                Assert.False(hid.endthread);
                Assert.Empty(stub.Lines("posted"));

                hid.OnDeviceChange(Removal(hid.myDevicePathName.ToUpperInvariant()));
                Assert.True(hid.endthread);
                Assert.True(stub.Posted("1 1"));
                Assert.True(hid.myThread.Join(2000));

                // Plugging a mouse in: 0x8000 rescans, asks it for its 0b data and posts (2, 0).
                File.AppendAllLines(Path.Combine(stub.Dir, "devices"), new[] { Stub.Mouse });
                hid.OnDeviceChange(Message.Create(IntPtr.Zero, 0x219, new IntPtr(0x8000), IntPtr.Zero));
                Assert.Equal(HIDCommonClass.MouseType.MG400A, hid.mouseType);
                Assert.StartsWith("00 0b 00", stub.Lines("mouse.out").Single());
                Assert.True(stub.Posted("2 0"));
            }
        }

        // WM_DEVICECHANGE with DBT_DEVICEREMOVECOMPLETE, and the DEV_BROADCAST_DEVICEINTERFACE_W
        // that Windows sends with it: size, type 5, reserved, class GUID, then the path in UTF-16.
        static Message Removal(string path)
        {
            byte[] name = System.Text.Encoding.Unicode.GetBytes(path + "\0");
            IntPtr data = Marshal.AllocHGlobal(28 + name.Length);
            Marshal.WriteInt32(data, 0, 28 + name.Length);
            Marshal.WriteInt32(data, 4, 5);
            Marshal.WriteInt32(data, 8, 0);
            Marshal.Copy(new Guid("4d1e55b2-f16f-11cf-88cb-001111000030").ToByteArray(), 0, data + 12, 16);
            Marshal.Copy(name, 0, data + 28, name.Length);
            return Message.Create(IntPtr.Zero, 0x219, new IntPtr(0x8004), data);
        }
    }
}
