// Stand-in for the third-party control LM.CLibrary.Controls.LMVScrollBar, which can't be had
// here. ListBoxMacroNameEx only declares a field of this type and calls none of its members, so
// the stand-in is a plain control with no members of its own.
namespace LM.CLibrary.Controls
{
    public class LMVScrollBar : System.Windows.Forms.Control
    {
    }
}
