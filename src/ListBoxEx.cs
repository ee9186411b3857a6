/*
 * Draws a list of ListBoxItem rows entirely in OnPaint, without using the base owner-draw events.
 * Each paint first resolves default colours and rebuilds the brushes in PaintInitialize. It then
 * walks every item, computes the row rectangle from TopIndex and ItemHeight, and passes it to
 * DrawSelectItems when the index is in mSelectIndexs or to DrawNormalItems otherwise. Both paths
 * draw, at fixed pixel offsets, a background image, an icon, a four-digit row number from Format,
 * the title and a small marker image. Mouse wheel messages are dropped in WndProc, so the list
 * never scrolls by wheel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// 宏列表框实现
    /// </summary>
    public class ListBoxEx : ListBox
    {
        /// <summary>
        /// Colour fields start as Color.Empty and keep that value until PaintInitialize swaps in a
        /// default on the first paint.
        /// </summary>
        private System.Drawing.Color _TitleColor;  //表示标题的
        private System.Drawing.Color _DescriptionColor;
        private System.Drawing.Color _BodyColor;
        private System.Drawing.Color _SelectedColor;
        private static int numCS = 0;

        /// <summary>
        /// The pen and these brushes are rebuilt by PaintInitialize from the four colour fields at
        /// the start of every paint.
        /// </summary>
        private System.Drawing.Pen BorderPens;
        private System.Drawing.Brush TitleBrush;
        private System.Drawing.Brush DescriptionBrush;
        private System.Drawing.Brush SelectedBrush;

        /// <summary>
        /// Reused for each row in OnPaint; all four fields are overwritten before each draw call,
        /// so it carries nothing from one row to the next.
        /// </summary>
        private Rectangle ItemRec;

        public bool canDoubleClick { get; set; }

        /// <summary>
        /// OnPaint chooses the selected style by membership in this list, not by the ListBox
        /// SelectedIndex, so after changing it the control must be repainted for the change to
        /// show.
        /// </summary>
        public List<int> mSelectIndexs = new List<int>();

       

        /// <summary>
        /// 设置列表框主题误
        /// </summary>
        public Color TitleColor
        {
            get
            {
                return _TitleColor;
            }
            // Stores the value as given; Color.Empty stays until PaintInitialize turns it into
            // black on the next paint.
            set
            {
                try
                {
                    _TitleColor = value;
                }
                catch (Exception)
                {
                }
            }
        }

        public Color DescriptionColor
        {
            get
            {
                return _DescriptionColor;
            }
            // Color.Empty is replaced with black by PaintInitialize on the next paint.
            set
            {
                try
                {
                    _DescriptionColor = value;
                }
                catch (Exception)
                {
                }
            }
        }

        public Color BodyColor
        {
            get
            {
                return _BodyColor;
            }
            // Color.Empty is replaced with LightSteelBlue by PaintInitialize, which uses this
            // colour for the border pen.
            set
            {
                try
                {
                    _BodyColor = value;
                }
                catch (Exception)
                {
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
            // Color.Empty is replaced with white by PaintInitialize, which builds SelectedBrush
            // from it.
            set
            {
                try
                {
                    _SelectedColor = value;
                }
                catch (Exception)
                {
                }
            }
        }


         /// <summary>
         /// A single white brush, created once per control and shared by every paint, used for row
         /// numbers on selected rows and for the extra title pass in DrawSelectItems.
         /// </summary>
         Brush oWhiteBrush = new SolidBrush(Color.FromArgb(255, 255, 255));

        private TextBox txtEdit=new TextBox();

        /// <summary>
        /// Scratch buffer for Format, cleared at the start of each call so padding from one call
        /// never carries into the next.
        /// </summary>
        private StringBuilder sb = new StringBuilder();

        public ListBoxEx()
        {
            // Owner draw together with UserPaint hands the whole surface to OnPaint, which lays
            // rows out from ItemHeight instead of relying on per-item measure and draw events.
            this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.SetStyle(ControlStyles.DoubleBuffer, true);  //双缓冲设置为T
            this.SetStyle(ControlStyles.UserPaint, true);  //用户自定义绘制
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);  //在windows消息中绘制保持绘制
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);  //优化双缓冲
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);  //控件背景色是透明的
            // Applies the style bits set above to the window.
            this.UpdateStyles();
            // Row stride used by OnPaint: row i is placed at (i - TopIndex) * 41 pixels, and each
            // row rectangle is 2 pixels shorter than this.
            base.ItemHeight = 41;
        }

        /// <summary>
        /// 绘制宏列表框
        /// </summary>
        /// <param name="pe">绘图类</param>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {

            // Must run before any row is drawn, so that Empty colours already have defaults and
            // the brush fields are fresh.
            PaintInitialize();  //初始化颜色
            // One-based running row count passed on as the displayed number; it always equals i +
            // 1, whatever TopIndex is.
            int myNum=0;

            //宏列表框的绘制

            for (int i = 0; i < Items.Count; i++)  //遍历每一项
            {
                myNum = myNum + 1;
                ItemRec.X = 1;
                // Rows above TopIndex get a negative Y and fall outside the visible area; e.g.
                // TopIndex 2, i 5 and ItemHeight 41 give Y = (5 - 2) * 41 = 123.
                ItemRec.Y = (-this.TopIndex + i) * this.ItemHeight;
                // Leaves 20 pixels on the right, but the drawing methods use fixed widths such as
                // 446 for backgrounds and do not read this width.
                ItemRec.Width = this.Width - 20;
                ItemRec.Height = this.ItemHeight - 2;


                // Count is never negative, so each item reaches one of the two branches below.
                if (!(mSelectIndexs.Count < 0))  //需要绘制的列表项大于0的
                {
                    // The membership test scans mSelectIndexs once for every item on every paint.
                    if (mSelectIndexs.Contains(i))  //如果选择要绘制的列表项
                    {

                        DrawSelectItems(pe, i, ItemRec, myNum);

                    }
                    else   //绘制一般项
                    {
                        DrawNormalItems(pe, i, ItemRec, myNum);
                    }
                }

            }
            // Runs after the rows are drawn, so anything the base class paints lands on top of
            // them.
            base.OnPaint(pe);  //基类继续绘制
        }

        /// <summary>
        /// 绘制选择的列表项
        /// </summary>
        /// <param name="pe">绘图类</param>
        /// <param name="Index">绘制项的下标</param>
        /// <param name="rec">矩形</param>
        private void DrawSelectItems(PaintEventArgs pe, int Index, Rectangle rec,int myNum)
        {
            // Every item must be a ListBoxItem, otherwise the casts throw InvalidCastException.
            // Iamge is drawn first as the base layer, and DrawSelect then draws ItemImage and the
            // text over it in the same fixed 446 by 40 box.
            Rectangle rec2 = new Rectangle(rec.X, rec.Y, 446 , 40) ;

            if (((ListBoxItem)Items[Index]).Iamge != null)
            {
                pe.Graphics.DrawImage(((ListBoxItem)Items[Index]).Iamge, rec2);
            }
            
            DrawSelect(pe,Index,ref rec,myNum);
            // For rows with a non-zero EventType the title is drawn a second time in white at x
            // 110, over the coloured title that DrawSelect just drew.
            if (((ListBoxItem)Items[Index]).EventType!=0)  //要绘制的文本信息不为空
            {
                using (TitleBrush = new SolidBrush(TitleColor))
                {
                    pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Title, this.Font, oWhiteBrush, 110, rec.Y + 15);
                }
            }
        }

        /// <summary>
        /// 绘制普通的列表项
        /// </summary>
        /// <param name="pe">绘图类</param>
        /// <param name="Index">下标</param>
        /// <param name="rec">绘图区域</param>
        private void DrawNormalItems(PaintEventArgs pe, int Index, Rectangle rec,int myNum)
        {
            // Normal rows use DrawButtonImage's layout; unlike selected rows, they get no
            // ItemImage layer and no white title pass.
            DrawButtonImage(pe, Index, ref rec, myNum);  //先绘制矩形框
        }


        /// <summary>
        /// 绘制选择按钮项的函数
        /// </summary>
        /// <param name="pe">绘图类</param>
        /// <param name="Index">下标</param>
        /// <param name="rec">绘图区域</param>
        private void DrawSelect(System.Windows.Forms.PaintEventArgs pe, int Index, ref Rectangle rec,int myNum)
        {
            // These quality settings stay on the shared Graphics for the rest of the paint, so
            // later rows and base.OnPaint inherit them.
            pe.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;//此属性指定和控件一起绘制的图像的主题
            pe.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;//此属性指定是对齐到像素还是对齐到消除锯齿边缘的坐标空间
            pe.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;//  设置TextContrast为以其他方式绘制文本时采用的灰度校正值  此属性指定和控件一起绘制的文本的主题  文本显示方式“抗锯齿(字边缘光滑)”
            Rectangle rec3 = new Rectangle(rec.X, rec.Y, 446, 40) ;
            // The icon is inside this branch, so on a selected row it appears only when ItemImage
            // is set.
            if (((ListBoxItem)Items[Index]).ItemImage != null)
            {
                pe.Graphics.DrawImage(((ListBoxItem)Items[Index]).ItemImage, rec3);
                Rectangle rec2 = new Rectangle(rec.X + 65, rec.Y + 3, 35, 35) ;
                if (((ListBoxItem)Items[Index]).IconImage != null)
                {
                    pe.Graphics.DrawImage(((ListBoxItem)Items[Index]).IconImage, rec2);
                }
            }
            else
            {


            }
            // EventType picks the layout. A non-zero value shows the padded row number at x 25 and
            // the title at x 110. Zero shows only the title, moved toward the middle at Width / 2
            // - 30 and two pixels higher.
            if (((ListBoxItem)Items[Index]).EventType != 0)
            {
                using (TitleBrush = new SolidBrush(((ListBoxItem)Items[Index]).Color))
                {
                    // The row number is drawn with the shared white brush, not in the item colour;
                    // e.g. myNum 7 prints 0007.
                    pe.Graphics.DrawString(Format(myNum.ToString()), this.Font, oWhiteBrush, 25, rec.Y + 15);
                }
                using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
                {
                    pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Title, this.Font,sb, 110, rec.Y + 15);
                }

            }


            else
            {
                using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
                {
                    pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Title, this.Font, sb, this.Width / 2-30, rec.Y + 13);
                }
            }
            // NewSmallImage is a 14 by 14 marker at the row's left edge, drawn last so that it
            // sits above the background and the text.
            Rectangle recs = new Rectangle(rec.X + 5, rec.Y + 16, 14, 14);
            if (((ListBoxItem)Items[Index]).NewSmallImage != null)
            {
                pe.Graphics.DrawImage(((ListBoxItem)Items[Index]).NewSmallImage, recs);
            }
        }

        /// <summary>
        /// 绘制按钮的位图
        /// </summary>
        /// <param name="pe">绘图类</param>
        /// <param name="Index">下标</param>
        /// <param name="rec">绘图区域</param>
        private void DrawButtonImage(PaintEventArgs pe, int Index, ref Rectangle rec,int myNum)
        {
            pe.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            pe.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            pe.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            Rectangle rec3 = new Rectangle(rec.X, rec.Y, 446, 40);
            // Here the icon is drawn whether or not a background image exists, unlike in
            // DrawSelect.
            if (((ListBoxItem)Items[Index]).Iamge != null)
            {
                pe.Graphics.DrawImage(((ListBoxItem)Items[Index]).Iamge, rec3);
              
            }
            
            Rectangle rec2 = new Rectangle(rec.X + 65, rec.Y + 3, 35, 35) ;  //点击的图片
            if (((ListBoxItem)Items[Index]).IconImage != null)
            {
                //绘制点击的图片
                pe.Graphics.DrawImage(((ListBoxItem)Items[Index]).IconImage, rec2);
            }
            if (((ListBoxItem)Items[Index]).EventType != 0)
            {
                using (TitleBrush = new SolidBrush(((ListBoxItem)Items[Index]).Color))
                {
                    // On normal rows the number uses the item colour instead of white.
                    pe.Graphics.DrawString(Format(myNum.ToString()), this.Font, TitleBrush, 25, rec.Y + 15);
                }
                using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
                {
                    pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Title, this.Font,sb, 110, rec.Y + 15);
                }

            }


            else
            {
                using (SolidBrush sb = new SolidBrush(((ListBoxItem)Items[Index]).Color))
                {
                    pe.Graphics.DrawString(((ListBoxItem)Items[Index]).Title, this.Font, sb, this.Width / 2 -30, rec.Y + 13);
                }
            }
            Rectangle rect = new Rectangle(rec.X + 5, rec.Y + 16, 14, 14);
            if (((ListBoxItem)Items[Index]).NewSmallImage != null)
            {
                pe.Graphics.DrawImage(((ListBoxItem)Items[Index]).NewSmallImage, rect);
            }
        }

        /// <summary>
        /// Left-pads a number string with zeros to four characters: 7 gives 0007, 42 gives 0042 and
        /// 123 gives 0123, while 1234 or anything longer is returned unchanged. A null argument
        /// throws on the Length check.
        /// </summary>
        public string Format(string _Num)
        {
            sb.Remove(0,sb.Length);
            if (_Num.Length < 2)   //长度为1返回new "000"
            {
                return sb.Append("000").Append(_Num).ToString();
            }
            else if (_Num.Length >= 2 && _Num.Length < 3)
            {
                return sb.Append("00").Append(_Num).ToString();
            }
            else if (_Num.Length >= 3 && _Num.Length < 4)
            {
                return sb.Append("0").Append(_Num).ToString();
            }
            else if (_Num.Length >= 4)
            {
                return _Num;
            }

            return sb.Append("0").ToString();
        }

        /// <summary>
        /// 绘制禁止的列表项
        /// </summary>
        /// <param name="pe">绘图类</param>
        /// <param name="Index">下标</param>
        private void DrawDisabledItems(PaintEventArgs pe, int Index)
        { }

        /// <summary>
        /// 矩形框鼠标点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClick(object sender, EventArgs e)
        {
            // Refresh invalidates and repaints at once, so OnPaint has run before this returns.
            this.Refresh();
        }

        /// <summary>
        /// 鼠标滚轮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Because base is not called, MouseDoubleClick handlers attached to this control are not
        /// raised.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
          
        }

        /// <summary>
        /// 绘制时的背景颜色初始化
        /// </summary>
        private void PaintInitialize()
        {
            // Defaults are written back into the fields, so a property that was never set reports
            // Black, Black, LightSteelBlue or White after the first paint.
            _TitleColor = _TitleColor == System.Drawing.Color.Empty ? System.Drawing.Color.Black : _TitleColor;
            _DescriptionColor=_DescriptionColor == System.Drawing.Color.Empty ? System.Drawing.Color.Black : _DescriptionColor;
            _BodyColor=_BodyColor == System.Drawing.Color.Empty ? System.Drawing.Color.LightSteelBlue : _BodyColor;
            _SelectedColor=_SelectedColor == System.Drawing.Color.Empty ? System.Drawing.Color.White : _SelectedColor;
            // The brushes and pen of the previous paint are released before new ones are made.
            if (TitleBrush != null) TitleBrush.Dispose();
            if (DescriptionBrush != null) DescriptionBrush.Dispose();
            if (BorderPens != null) BorderPens.Dispose();
            if (SelectedBrush != null) SelectedBrush.Dispose();
            // Built through the properties, which by now return the defaulted field values.
            TitleBrush = new System.Drawing.SolidBrush(TitleColor);
            DescriptionBrush = new SolidBrush(DescriptionColor);
            BorderPens = new Pen(BodyColor);
            SelectedBrush = new SolidBrush(SelectedColor);
        }

        #region 屏蔽鼠标滚轮
        /// <summary>
        /// The message constant is shared with ListBoxMacroNameEx; every other message goes on to
        /// the base list box.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Dropping the mouse wheel keeps it from scrolling the list.
            if (m.Msg == ListBoxMacroNameEx.WM_MOUSEWHEEL)
            { }
            else
                base.WndProc(ref m);
        }

        #endregion
    }
}
