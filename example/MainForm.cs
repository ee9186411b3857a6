using System;
using System.Drawing;
using System.Windows.Forms;
using Common;

namespace Example
{
    /// <summary>
    /// The host program's part: both list boxes, one HIDCommonClass fed the form's handle and its
    /// WM_DEVICECHANGE, the keyboard's macro names shown once they are read.
    /// </summary>
    public class MainForm : Form
    {
        private const int WM_DEVICECHANGE = 0x219;
        private readonly HIDCommonClass hid = new HIDCommonClass();
        private readonly ListBoxMacroNameEx macroNames = new ListBoxMacroNameEx();
        private readonly ListBoxEx events = new ListBoxEx();

        public MainForm()
        {
            ClientSize = new Size(480, 440);
            macroNames.SetBounds(10, 10, 460, 190);
            events.SetBounds(10, 210, 460, 220);
            macroNames.BackColor = events.BackColor = Color.FromArgb(40, 40, 48);
            macroNames.Items.Add(new ListBoxItem { Title = "Macro 1", Num = "288", Time = 1, Color = Color.White });
            macroNames.Items.Add(new ListBoxItem { IsNew = true, Color = Color.White });
            events.Items.Add(new ListBoxItem { Title = "Key down A", EventType = 1, Color = Color.LightGreen });
            events.Items.Add(new ListBoxItem { Title = "Delay 50 ms", EventType = 0, Color = Color.Gold });
            events.Items.Add(new ListBoxItem { Title = "Key up A", EventType = 2, Color = Color.LightGreen });
            events.mSelectIndexs.Add(2);
            Controls.Add(macroNames);
            Controls.Add(events);
            // Raised on the keyboard's reader thread.
            hid.KeyRead_event += () => BeginInvoke(new MethodInvoker(ShowMacroNames));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            hid.frmMainHandle = Handle;
            hid.ExitfindMyDevice();
            hid.ExitfindMyDeviceMouse();
            ShowDevices();
        }

        private void ShowDevices()
        {
            Text = "Keyboard: " + hid.deType + "  Mouse: " + hid.mouseType;
        }

        private void ShowMacroNames()
        {
            macroNames.Items.Clear();
            foreach (MacroNameStruct name in MacroNameList.myMacroName)
            {
                macroNames.Items.Add(new ListBoxItem { Title = name.Name, Num = name.Size.ToString(), Color = Color.White });
            }
            macroNames.Items.Add(new ListBoxItem { IsNew = true, Color = Color.White });
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                hid.OnDeviceChange(m);
                ShowDevices();
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            hid.endthread = true;
            hid.endthreadMouse = true;
            base.OnFormClosed(e);
        }

        [STAThread]
        private static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
