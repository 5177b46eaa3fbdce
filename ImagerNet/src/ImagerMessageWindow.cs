/*
 * Receives Windows CE window messages for an Imager and turns them into calls on it. Scan-data and
 * IQ-data messages both go to OnScanDataMsg, while hotkey messages are read as trigger presses.
 * Depending on the container's mode flags, a trigger press starts or stops a capture, IQ imaging
 * or a read. The key and continue flags persist between messages, so this window holds the trigger
 * state across presses.
 */
using Microsoft.WindowsCE.Forms;

namespace ImagerNet
{
    internal class ImagerMessageWindow : MessageWindow
    {
        public const int WM_SCAN_DATA = 0x815E;
        public const int WM_IQ_DATA = 0x817C;
        public const int WM_HOTKEY = 0X0312;
        /// <summary>
        /// Set on a handled trigger-down and cleared on the matching up, so repeated down messages
        /// before a release are ignored.
        /// </summary>
        public bool m_bKeyFlag;
        /// <summary>
        /// In continue mode, toggles on each new press: true after Read, false after ReadCancel.
        /// </summary>
        public bool m_bContinueFlag;
        public int m_nKeyEvent;
        private Imager container;

        public ImagerMessageWindow(Imager container)
        {
            this.container = container;
        }

        #region MessageWindow overrides
        protected override void WndProc(ref Message msg)
        {
            switch (msg.Msg)
            {
                case WM_SCAN_DATA:
                    this.container.OnScanDataMsg();
                    break;
                case WM_IQ_DATA:
                    this.container.OnScanDataMsg();
                    break;
                case WM_HOTKEY:
                    // The trigger event is the low 16 bits of LParam; for example 0x00020001 gives
                    // 1.
                    m_nKeyEvent = LoWord(msg.LParam.ToInt32());
                    if (this.container.m_nImagerMode == (int)Imager.IMAGER_MODE.SINGLE_SHOT_IMAGER)
                    {
                        if (m_nKeyEvent == Imager.TRIGGER_KEY_DOWN)
                        {
                            this.container.CAMCapture();
                        }
                    }
                    else if (this.container.m_nImagerMode == (int)Imager.IMAGER_MODE.IQMAGE_QIMAGER)
                    {
                        if (m_nKeyEvent == Imager.TRIGGER_KEY_DOWN && !m_bKeyFlag)
                        {
                            m_bKeyFlag = true;
                            this.container.IQImagingStart();
                        }
                        if (m_nKeyEvent == Imager.TRIGGER_KEY_UP && m_bKeyFlag)
                        {
                            m_bKeyFlag = false;
                            // In sync mode the release leaves IQ imaging running.
                            if (!this.container.m_bSyncMode)
                            {
                                this.container.IQImagingStop();
                            }
                        }
                    }
                    else
                    {
                        if (m_nKeyEvent == Imager.TRIGGER_KEY_DOWN && !m_bKeyFlag)
                        {
                            m_bKeyFlag = true;
                            // Continue mode makes each press alternate between starting and
                            // cancelling a read, and release does nothing.
                            if (this.container.m_bContinueMode)
                            {
                                if (!m_bContinueFlag)
                                {
                                    this.container.Read();
                                    m_bContinueFlag = true;
                                }
                                else
                                {
                                    this.container.ReadCancel();
                                    m_bContinueFlag = false;
                                }
                            }
                            else
                            {
                                this.container.Read();
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                        if (m_nKeyEvent == Imager.TRIGGER_KEY_UP && m_bKeyFlag)
                        {
                            m_bKeyFlag = false;

                            // Outside continue and sync modes, releasing the trigger cancels the
                            // read; otherwise the read is left running after release.
                            if (!this.container.m_bContinueMode && !this.container.m_bSyncMode)
                            {
                                this.container.ReadCancel();
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                    }
                    break;
            }
            // Every message, handled or not, is still passed to the base window procedure.
            base.WndProc(ref msg);
        }

        #endregion

        #region Global procedure

        private static int LoWord(int number)
        {
            return (number & 0xffff);
        }
        #endregion
    }
}
