using System;
using System.Globalization;
using System.Threading;

namespace IniFileWrapper
{
    /// <summary>
    /// Forces the decimal point to be '.' during the lifetime of this object and restores it upon its disposal
    /// </summary>
    class DecimalPointEnforcer : IDisposable
    {
        /// <summary>
        /// Captured from the culture of the thread that creates this instance, and restored to it on Dispose.
        /// </summary>
        private CultureInfo m_OrigCultureInfo;
        private CultureInfo m_PointCultureInfo;

        public DecimalPointEnforcer()
        {
            EnforceDecimalPoint();
        }

        private void EnforceDecimalPoint()
        {
            // if CurrentThread was null
            if (Thread.CurrentThread == null)
                return;

            // Setup the new NumberFormatInfo to allow '.' when the thread is a string-number parser                
            if (m_OrigCultureInfo == null || m_PointCultureInfo == null)
            {
                m_OrigCultureInfo = Thread.CurrentThread.CurrentCulture;
                // Cloned because the current culture may be read-only, while a clone is writable.
                m_PointCultureInfo = (CultureInfo)m_OrigCultureInfo.Clone();
                // Only the number decimal separator changes. Group separators and other format
                // settings keep their original values.
                m_PointCultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            }
            
            // set the current NumberFormatInfo
            if(m_PointCultureInfo!=null)
                Thread.CurrentThread.CurrentCulture = m_PointCultureInfo;
        }

        private void ResetDecimalPoint()
        {
            // if CurrentThread was null
            if (Thread.CurrentThread == null)
                return;

            // reset the NumberFormatInfo to reflect the system settings (with , and .)
            if (m_OrigCultureInfo != null)
                Thread.CurrentThread.CurrentCulture = m_OrigCultureInfo;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
              ResetDecimalPoint(); 
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // No finalizer exists here, so restoring the culture happens only through an explicit
            // Dispose or a using block.
            GC.SuppressFinalize(this);
        }
    }
}
