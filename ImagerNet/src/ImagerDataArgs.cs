/*
 * Carries one scan result, a text code and an integer status, to event handlers; both are fixed at
 * construction and read-only.
 */
using System;

namespace ImagerNet
{
    public class ImagerDataArgs : EventArgs
    {
        private string m_code ;
        private int m_status;

        public ImagerDataArgs(string code, int status)
        {
            m_code = code;
            m_status = status;
        }
        public string Code
        {
            get
            {
                return m_code;
            }
        }

        /// <summary>
        /// The scanned text; the same as Code.
        /// </summary>
        public string ScanData
        {
            get
            {
                return m_code;
            }
        }

        /// <summary>
        /// Status is passed through unchanged; its meaning is set by whoever raises the event.
        /// </summary>
        public int Status
        {
            get
            {
                return m_status;
            }
        }

    }
}
