/*
 * A RichTextBox subclass that handles window messages so that the control cannot take keyboard
 * focus. On creation it makes itself read-only and disabled. Each focus-gain message is relabelled
 * as a focus loss before the base class processes it.
 */
using System.Windows.Forms;

namespace CircleReaderUpdateTool
{
    //
    // http://stackoverflow.com/questions/6416521/how-do-i-prevent-a-richtextbox-control-from-beeping-when-pressing-enter
    //

    /// <summary>
    /// RichTextBoxクラス
    /// </summary>
    public class MyRichTextBox : RichTextBox
    {
        /// <summary>
        /// These are Win32 message identifiers, compared against Message.Msg in WndProc.
        /// </summary>
        private const int WM_CREATE = 0x0001;
        private const int WM_SETFOCUS = 0x0007;
        private const int WM_KILLFOCUS = 0x0008;

        //---------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MyRichTextBox()
            : base()
        {
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// ウィンドウメッセージ(WM_xxx)を処理します
        /// </summary>
        /// <param name="m">User32メッセージ</param>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_CREATE:
                    ReadOnly = true;
                    Enabled = false;
                    break;
                // Changing Msg rather than dropping the message still passes it to base.WndProc,
                // which then handles it as a loss of focus instead of a gain.
                case WM_SETFOCUS:
                    // SETFOCUS時にKILLFOCUSメッセージに書換えます
                    m.Msg = WM_KILLFOCUS;
                    break;
            }
            // 親でメッセージを処理します
            base.WndProc(ref m);
        }


    }
}
