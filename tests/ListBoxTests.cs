/*
 * Renders the two owner-drawn list boxes onto bitmaps and checks where each row's number, title,
 * byte count and background land, by counting pixels of one colour inside fixed rectangles.
 * Protected members are reached by reflection: WndProc and OnMouseDoubleClick are invoked directly
 * to show no handler runs, and CreateParams is read for the scroll-bar style bit.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Common;
using Xunit;

namespace Common.Tests
{
    public class ListBoxTests
    {
        /// <summary>
        /// These are loose colour ranges rather than exact values, so blended edge pixels of drawn
        /// text still match; the tests then ask only for more than 20 matching pixels.
        /// </summary>
        static readonly Func<Color, bool> Red = c => c.R > 150 && c.G < 90 && c.B < 90;
        static readonly Func<Color, bool> Green = c => c.G > 90 && c.R < 60 && c.B < 60;
        static readonly Func<Color, bool> Blue = c => c.B > 150 && c.R < 90 && c.G < 90;
        static readonly Func<Color, bool> White = c => c.R > 200 && c.G > 200 && c.B > 200;

        // Shows the box on a form, as a program does, and takes what it paints.
        static Bitmap Paint(ListBox box)
        {
            // A black background matches none of the four predicates, so only drawn text and
            // images are counted.
            box.SetBounds(0, 0, 460, 200);
            box.BackColor = Color.Black;
            box.Font = new Font(FontFamily.GenericSansSerif, 12f);
            var form = new Form { Width = 500, Height = 260 };
            form.Controls.Add(box);
            form.Show();
            // The bitmap has the box's size, so every Count rectangle must fit inside 460 by 200
            // or GetPixel throws.
            var bitmap = new Bitmap(box.Width, box.Height);
            box.DrawToBitmap(bitmap, new Rectangle(0, 0, box.Width, box.Height));
            form.Close();
            return bitmap;
        }

        static Bitmap Solid(Color color)
        {
            // A single-colour image, so any pixel sampled from a row that draws it reads back
            // exactly the given colour.
            var bitmap = new Bitmap(446, 40);
            using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(color);
            return bitmap;
        }

        static int Count(Bitmap bitmap, int x, int y, int width, int height, Func<Color, bool> match)
        {
            int n = 0;
            // The ranges are half-open: Count(b, 0, 82, 460, 39, Red) scans columns 0 to 459 and
            // rows 82 to 120.
            for (int i = x; i < x + width; i++)
                for (int j = y; j < y + height; j++)
                    if (match(bitmap.GetPixel(i, j))) n++;
            return n;
        }

        static void Call(Control control, string method, params object[] args)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
        }

        [Fact]
        public void ListBoxEx_PaintsNumberedTitledCentredAndSelectedRows()
        {
            Color background = Color.FromArgb(0, 0, 100), selected = Color.FromArgb(90, 90, 90);
            var box = new ListBoxEx();
            box.Items.Add(new ListBoxItem { Title = "Down A", EventType = 1, Color = Color.Red, Iamge = Solid(background) });
            box.Items.Add(new ListBoxItem { Title = "Delay", EventType = 0, Color = Color.Blue });
            box.Items.Add(new ListBoxItem { Title = "Up A", EventType = 2, Color = Color.Red, Iamge = Solid(background), ItemImage = Solid(selected) });
            box.mSelectIndexs.Add(2);
            Bitmap b = Paint(box);

            // Iamge is the row's background; a selected row has ItemImage drawn over it.
            Assert.Equal(background.ToArgb(), b.GetPixel(400, 20).ToArgb());
            // With a pitch of 41, row 2 spans y 82 to 122, so y 100 falls inside it, while y 20
            // lies in row 0; x 400 is clear of text.
            Assert.Equal(selected.ToArgb(), b.GetPixel(400, 100).ToArgb());

            // Row pitch 41: number at x 25, title at x 110, both in the item's colour.
            Assert.True(Count(b, 20, 10, 60, 25, Red) > 20);
            Assert.True(Count(b, 105, 10, 80, 25, Red) > 20);
            // EventType 0: no number, the title from the middle less 30.
            Assert.Equal(0, Count(b, 0, 41, 190, 39, Blue));
            Assert.True(Count(b, 190, 51, 80, 25, Blue) > 20);
            // Selected row: number and title white, no item colour left.
            Assert.True(Count(b, 20, 92, 60, 25, White) > 20);
            Assert.True(Count(b, 105, 92, 80, 25, White) > 20);
            Assert.Equal(0, Count(b, 0, 82, 460, 39, Red));
        }

        [Fact]
        public void ListBoxEx_FormatPadsToFourDigitsAndSwallowsWheelAndDoubleClick()
        {
            var box = new ListBoxEx();
            // These cases pin the padding: one to three digits grow to four, five digits stay as
            // they are, and an empty string gives three zeros.
            Assert.Equal("0007", box.Format("7"));
            Assert.Equal("0042", box.Format("42"));
            Assert.Equal("0123", box.Format("123"));
            Assert.Equal("12345", box.Format("12345"));
            Assert.Equal("000", box.Format(""));

            bool raised = false;
            box.MouseWheel += (s, e) => raised = true;
            box.MouseDoubleClick += (s, e) => raised = true;
            // 0x020A is WM_MOUSEWHEEL, and the high word of wParam carries 120, one wheel notch.
            var wheel = Message.Create(box.Handle, 0x020A, new IntPtr(120 << 16), IntPtr.Zero);
            Call(box, "WndProc", wheel);
            Call(box, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            // Still false means neither handler ran, for the wheel message or for the
            // double-click.
            Assert.False(raised);
        }

        [Fact]
        public void ListBoxMacroNameEx_PaintsTitlesBytesAndNewRow()
        {
            var box = new ListBoxMacroNameEx();
            box.Items.Add(new ListBoxItem { Title = "Macro1", Num = "288", Time = 1, Color = Color.Red });
            box.Items.Add(new ListBoxItem { Title = "Macro2", Num = "16", Time = 2, Color = Color.Lime });
            box.Items.Add(new ListBoxItem { Title = "", IsNew = true, Time = 3, Color = Color.Blue });
            box.SelectedIndex = 0;
            Bitmap b = Paint(box);

            // Row pitch 45: title at x 35, "<Num> bytes" at x 180, selected or not.
            Assert.True(Count(b, 30, 10, 140, 25, Red) > 20);
            Assert.True(Count(b, 175, 10, 120, 25, Red) > 20);
            // Row 1 starts at y 45, so rows 55 to 79 hold its title and byte count in lime.
            Assert.True(Count(b, 30, 55, 140, 25, Green) > 20);
            Assert.True(Count(b, 175, 55, 120, 25, Green) > 20);
            // A new row shows a "+" from the middle less 13, and no byte count.
            Assert.True(Count(b, 215, 90, 40, 40, Blue) > 20);
            Assert.Equal(0, Count(b, 0, 90, 200, 40, Blue));
            Assert.Equal(0, Count(b, 260, 90, 200, 40, Blue));
        }

        [Fact]
        public void ListBoxMacroNameEx_VerticalScrollbarSetsStyleAndWheelIsSwallowed()
        {
            const int WS_VSCROLL = 0x200000;
            // CreateParams is protected, so it is read by reflection; masking with WS_VSCROLL
            // keeps only the vertical scroll-bar bit.
            PropertyInfo createParams = typeof(Control).GetProperty("CreateParams", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<Control, int> scrollStyle = c => ((CreateParams)createParams.GetValue(c)).Style & WS_VSCROLL;
            var box = new ListBoxMacroNameEx();
            // false drops the list's own scroll bar; true keeps what ListBox asks for.
            Assert.Equal(0, scrollStyle(box));
            IntPtr handle = box.Handle;
            box.VerticalScrollbar = false;
            // Setting false while the bar is already off keeps the same window handle.
            Assert.Equal(handle, box.Handle);
            box.VerticalScrollbar = true;
            // A new handle shows the control was recreated with the changed style.
            Assert.NotEqual(handle, box.Handle);
            Assert.Equal(scrollStyle(new ListBox()), scrollStyle(box));

            bool raised = false;
            box.MouseWheel += (s, e) => raised = true;
            Call(box, "WndProc", Message.Create(box.Handle, 0x020A, new IntPtr(120 << 16), IntPtr.Zero));
            Assert.False(raised);
        }
    }
}
