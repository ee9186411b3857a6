/*
 * Holds the data for one row of the two owner-drawn list boxes, which read its images, colour,
 * title, EventType, IsNew, Num and Time while painting.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Common
{
    public class ListBoxItem
    {

        #region 类的字段
        private int _ScanCode;
        private int _EventType;
        private int _Time;
        private byte _KeyValue;
        /// <summary>
        /// Starts empty, and the setter calls ToString on the value, so assigning null throws
        /// NullReferenceException and Title never becomes null.
        /// </summary>
        private string _Title = string.Empty;
        private int _X;
        private System.Drawing.Image _image;
        private System.Drawing.Color _color;
        private bool _IsNew = false;
        private System.Drawing.Image _NewSmallImage;
        private System.Drawing.Image _IconImage;
        private string _Num;
        private int _Y;


        /// <summary>
        /// Unlike _Title it has no initial value, so Description is null until set; its setter also
        /// throws on null.
        /// </summary>
        private string _Description;
        /// <summary>
        /// Separate from _image: ListBoxEx draws Iamge as the row background and ItemImage only on
        /// selected rows.
        /// </summary>
        private Image _ItemImage;


        #endregion
        public int ScanCode
        {
            get { return _ScanCode; }
            set { this._ScanCode = value; }
        }

        /// <summary>
        /// In ListBoxMacroNameEx a true value replaces the byte count and background with a large
        /// plus sign.
        /// </summary>
        public bool IsNew
        {
            get { return _IsNew; }
            set { _IsNew = value; }
        }

        /// <summary>
        /// ListBoxEx draws this as a 14 by 14 marker at the row's left edge.
        /// </summary>
        public System.Drawing.Image NewSmallImage
        {
            get { return _NewSmallImage; }
            set
            {
                _NewSmallImage = value;
            }
        }

        /// <summary>
        /// Brush colour for the titles, numbers and plus signs in both list boxes.
        /// </summary>
        public System.Drawing.Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
            }
        }

        public System.Drawing.Image Iamge
        {
            get { return _image; }
            set
            {
                _image = value;
            }
        }

        /// <summary>
        /// 图标图片
        /// </summary>
        public System.Drawing.Image IconImage
        {
            // ListBoxEx draws this at 35 by 35, offset 65 pixels into the row.
            get { return _IconImage; }
            set { _IconImage = value; }
        }

        /// <summary>
        /// ListBoxMacroNameEx prints this followed by " bytes" on rows where IsNew is false.
        /// </summary>
        public string Num
        {
            get { return _Num; }
            set { _Num = value; }
        }

        public int X
        {
            get { return _X; }
            set { _X = value; }
        }

        public int Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        public byte KeyValue
        {
            get { return _KeyValue; }
            set { this._KeyValue = value; }
        }

        /// <summary>
        /// ListBoxMacroNameEx maps 1, 2 and 3 to small badge images and draws no badge for other
        /// values.
        /// </summary>
        public int Time
        {
            get { return _Time; }
            set
            {
                _Time = value;
            }
        }

        /// <summary>
        /// The list boxes only compare this with zero: a non-zero value shows a padded row number
        /// and a left-aligned title.
        /// </summary>
        public int EventType
        {
            get { return _EventType; }
            set
            {
                _EventType = value;
            }
        }

        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value.ToString();
            }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value.ToString(); }
        }

        public Image ItemImage
        {
            get
            {
                return _ItemImage;
            }
            set { this._ItemImage = value; }
        } 


 

  
    }
}
