/*
 * Draws a list of ListBoxItem rows in OnPaint and highlights only the row at the ListBox
 * SelectedIndex. Each paint resolves default colours and brushes in PaintInitialize, then places
 * every item at (i - TopIndex) * ItemHeight. Each row gets its title, a byte count unless IsNew, a
 * badge chosen by Time, and a large plus sign for IsNew rows. Clicks and double clicks force a
 * repaint, wheel messages are dropped in WndProc, and CreateParams removes the native vertical
 * scroll bar unless VerticalScrollbar is true.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace Common
{
    /// <summary>
    /// 宏列表框实现
    /// </summary>
    public class ListBoxMacroNameEx : ListBox
    {
        /// <summary>
        /// Window style bit for the native vertical scroll bar; CreateParams clears it while
        /// verticalScrollbar is false.
        /// </summary>
        private const int WS_VSCROLL = 0x200000;
        /// <summary>
        /// WndProc here and in ListBoxEx swallows this message, so the mouse wheel never scrolls
        /// either list.
        /// </summary>
        internal const int WM_MOUSEWHEEL = 0x020A;


        private System.Drawing.Color _TitleColor;  //表示标题的
        private System.Drawing.Color _DescriptionColor;
        private System.Drawing.Color _BodyColor;
        private System.Drawing.Color _SelectedColor;
        private System.Drawing.Pen BorderPens;
        private System.Drawing.Brush TitleBrush;
        private System.Drawing.Brush DescriptionBrush;
        private System.Drawing.Brush SelectedBrush;
        private Rectangle ItemRec;

        private LM.CLibrary.Controls.LMVScrollBar lmvScrollBar1;

        /// <summary>
        /// Starts false, so the control is first created without the native vertical scroll bar.
        /// </summary>
        private bool verticalScrollbar = false;


        public bool canDoubleClick { get; set; }

        /// <summary>
        /// 设置列表框主题误
        /// </summary>
        public Color TitleColor
        {
            get
            {
                return _TitleColor;
            }
            // Any exception is rethrown as a plain Exception that carries only the message, so
            // callers see neither the original type nor its stack trace.
            set
            {
                try
                {
                    _TitleColor = value;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        public Color DescriptionColor
        {
            get
            {
                return _DescriptionColor;
            }
            set
            {
                try
                {
                    _DescriptionColor = value;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        public Color BodyColor
        {
            get
            {
                return _BodyColor;
            }
            set
            {
                try
                {
                    _BodyColor = value;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// 设置被选中的颜色
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                return _SelectedColor;
            }
            set
            {
                try
                {
                    _SelectedColor = value;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        private TextBox txtEdit=new TextBox();
        public ListBoxMacroNameEx()
        {
            // Fixed owner draw with a 45 pixel item height; because UserPaint is set, OnPaint
            // still draws every row itself.
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.ItemHeight = 45;
            ItemRec=new Rectangle();
        }

        private void textBox_KeyPress(object sender,KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// 绘制宏列表框
        /// </summary>
        /// <param name="pe">绘图类</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Colours and brushes must be ready before the row loop uses the item colours.
            PaintInitialize();
            for (int i = 0; i < Items.Count; i++)
            {
                ItemRec.X = 1;
                // Same row placement as ListBoxEx but with a 45 pixel stride: TopIndex 1 and i 3
                // give Y = (3 - 1) * 45 = 90.
                ItemRec.Y = (-this.TopIndex + i) * this.ItemHeight;
                ItemRec.Width = this.Width - 3;
                ItemRec.Height = this.ItemHeight - 2;

                // Only the single ListBox selection is highlighted; with no selection
                // SelectedIndex is -1 and every row takes the normal path.
                if (this.SelectedIndex == i)
                {
                    DrawSelectItems(pe, i, ItemRec);
                }
                else  //未选择的
                {
                    DrawNormalItems(pe, i, ItemRec);
                }
            }
            base.OnPaint(pe);
        }

        /// <summary>
        /// 绘制选择的列表项
        /// </summary>
        /// <param name="pe">绘图类</param>
        /// <param name="Index">绘制项的下标</param>
        /// <param name="rec">矩形</param>
        private void DrawSelectItems(PaintEventArgs pe, int Index, Rectangle rec)
        {
            // The selected background spans Width - 20 by 40 and is drawn before the text, so the
            // title and byte count sit on top of it. Every item must be a ListBoxItem or the cast
            // throws.
            Rectangle rec2= new Rectangle(rec.X, rec.Y, this.Width - 20, 40);
            using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
            {
                pe.Graphics.DrawImage(Resource1.HookDataCheck,rec2);
                // New rows hide the byte count; other rows show Num followed by " bytes" at x 180.
                if (((ListBoxItem)Items[Index]).IsNew == false)  //如果不是是新建会显示多少字节
                    pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Num + " bytes", this.Font, sb, 180, rec.Y + 15);
            }
            using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
            {
                pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Title, this.Font, sb, 35, rec.Y + 15);
            }
          
            // Time picks the badge drawn at (10, 15): 1 draws Resource1._1, 2 draws Resource1._3
            // and 3 draws Resource1._2, each at its own size; any other value draws no badge.
            switch (((ListBoxItem)Items[Index]).Time)
            {
                case 1:
                    Rectangle recImg1 = new Rectangle(rec.X + 10, rec.Y + 15, 16, 14);
                    pe.Graphics.DrawImage(Resource1._1, recImg1);
                    break;
                case 2:
                    Rectangle recImg2 = new Rectangle(rec.X + 10, rec.Y + 15, 16, 17);
                    pe.Graphics.DrawImage(Resource1._3, recImg2);
                    break;
                case 3:
                    Rectangle recImg3 = new Rectangle(rec.X + 10, rec.Y + 15, 17, 15);
                    pe.Graphics.DrawImage(Resource1._2, recImg3);
                    break;
            }
            // New rows get a plus sign at 26.5 points, placed 13 pixels left of the horizontal
            // middle.
            if (((ListBoxItem)Items[Index]).IsNew)
            {
                using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
                {
                    using (Font f = new Font(this.Font.FontFamily, 26.5f))
                    {
                        pe.Graphics.DrawString("+", f, sb, this.Width / 2 - 13, rec.Y + 3);
                    }
                }
            }
        }

        /// <summary>
        /// 绘制普通的列表项
        /// </summary>
        /// <param name="pe">绘图类</param>
        /// <param name="Index">下标</param>
        /// <param name="rec">绘图区域</param>
        private void DrawNormalItems(PaintEventArgs pe, int Index, Rectangle rec)
        {
           // Normal rows use the full control width for their background, 20 pixels wider than a
           // selected row.
           Rectangle rec2 = new Rectangle(rec.X, rec.Y, this.Width, 40);
            using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
            {
                pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Title, this.Font, sb, 35, rec.Y +15);
                if (((ListBoxItem)Items[Index]).IsNew == false)  //如果不是是新建会显示多少字节
                    pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Num +" bytes",this.Font, sb, 180, rec.Y +15);
            }
            // New rows get the plus sign at 27.5 points and no background image; other rows get
            // MacroBoxNoraml drawn after their text.
            if (((ListBoxItem)Items[Index]).IsNew)
            {
                using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
                {
                    using (Font f = new Font(this.Font.FontFamily, 27.5f))
                    {
                        pe.Graphics.DrawString("+", f, sb,this.Width/2-13, rec.Y + 3);
                    }
                }
            }
            else
            {
                 pe.Graphics.DrawImage(Resource1.MacroBoxNoraml,rec2);
            }
            switch (((ListBoxItem)Items[Index]).Time)
            {
                case 1:
                    Rectangle recImg1 = new Rectangle(rec.X + 10, rec.Y + 15, 16, 14);
                    pe.Graphics.DrawImage(Resource1._1, recImg1);
                    break;
                case 2:
                    Rectangle recImg2 = new Rectangle(rec.X + 10, rec.Y + 15, 16, 17);
                    pe.Graphics.DrawImage(Resource1._3, recImg2);
                    break;
                case 3:
                    Rectangle recImg3 = new Rectangle(rec.X + 10, rec.Y + 15, 17, 15);
                    pe.Graphics.DrawImage(Resource1._2, recImg3);
                    break;
            }
           
        }

        /// <summary>
        /// 绘制禁止的列表项
        /// </summary>
        /// <param name="pe">绘图类</param>
        /// <param name="Index">下标</param>
        private void DrawDisabledItems(PaintEventArgs pe, int Index)
        { }


        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Repaints before calling base, so the row picked by the click is drawn highlighted
            // before MouseClick handlers run.
            this.Refresh();
            base.OnMouseClick(e);
        }


        private void OnClick(object sender, EventArgs e)
        {
            // Paints once onto a Graphics obtained from CreateGraphics, then Refresh repaints the
            // whole control through the normal paint message.
            System.Windows.Forms.PaintEventArgs pe = new PaintEventArgs(this.CreateGraphics(), this.ClientRectangle);
            this.OnPaint(pe);
            this.Refresh();
        }

        private bool isnumeric(String itemvalue)
        {
            // Accepts an optional minus sign, digits, any run of dots and at most three trailing
            // digits: -12.5 and 1.234 match, while 1.2345 does not.
            return isregex("^(-?[0-9]*[.]*[0-9]{0,3})$", itemvalue);
        }

        private bool isregex(string regexvalue, String itemvalue)
        {
            try
            {
                // An invalid pattern throws when the Regex is built, and null input throws in
                // IsMatch; both are caught below and reported as no match.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(regexvalue);
                if (regex.IsMatch(itemvalue))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
            }
        }


        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // Same forced double paint as OnClick: a direct OnPaint call, then a full Refresh.
            System.Windows.Forms.PaintEventArgs pe = new PaintEventArgs(this.CreateGraphics(), this.ClientRectangle);
            this.OnPaint(pe);
            this.Refresh();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            System.Windows.Forms.PaintEventArgs pe = new PaintEventArgs(this.CreateGraphics(), this.ClientRectangle);
            this.OnPaint(pe);
            // This Graphics came from CreateGraphics, so it is disposed here once the direct paint
            // is done.
            pe.Graphics.Dispose();
            this.Refresh();
            // Base is called last, so MouseDoubleClick handlers run after both repaints.
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void PaintInitialize()
        {
            // Defaults are written back into the fields, so unset colours read as Black, Black,
            // LightSteelBlue and White after the first paint.
            _TitleColor = _TitleColor == System.Drawing.Color.Empty ? System.Drawing.Color.Black : _TitleColor;
            _DescriptionColor =_DescriptionColor == System.Drawing.Color.Empty ? System.Drawing.Color.Black : _DescriptionColor;
            _BodyColor =_BodyColor == System.Drawing.Color.Empty ? System.Drawing.Color.LightSteelBlue : _BodyColor;
            _SelectedColor =_SelectedColor == System.Drawing.Color.Empty ? System.Drawing.Color.White : _SelectedColor;
            // The brushes and pen of the previous paint are released before new ones are made.
            if (TitleBrush != null) TitleBrush.Dispose();
            if (DescriptionBrush != null) DescriptionBrush.Dispose();
            if (BorderPens != null) BorderPens.Dispose();
            if (SelectedBrush != null) SelectedBrush.Dispose();
            // Built from the fields directly, not through the properties.
            TitleBrush = new SolidBrush(_TitleColor);
            DescriptionBrush = new SolidBrush(_DescriptionColor);
            BorderPens = new Pen(this._BodyColor);
            SelectedBrush = new SolidBrush(_SelectedColor);
        }

        /// <summary>
        /// 屏蔽鼠标滚轮消息
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_MOUSEWHEEL) { } 
            else
                base.WndProc(ref m);
        }


        protected override CreateParams CreateParams
        {
            get
            {
                // Windows Forms reads this whenever the handle is created, so a style change here
                // takes effect only when a new handle is made.
                CreateParams cp = base.CreateParams;
                if (!verticalScrollbar)
                    cp.Style &= ~WS_VSCROLL;
                return cp;
            }
        }
        /// <summary>
        /// 隐藏滚动条
        /// </summary>
        public virtual bool VerticalScrollbar
        {
            get { return verticalScrollbar; }
            set
            {
                // RecreateHandle runs only on a real change, because rebuilding the window is what
                // makes CreateParams apply the new scroll bar style.
                if (verticalScrollbar != value)
                {
                    verticalScrollbar = value;
                    RecreateHandle();
                }
            }
        }
    }
}
