/*
 * Opens a DirectShow filter's own property pages in a modal OLE property frame. The constructor
 * hosts a Panel so that Child.Handle can serve as the frame's owner window. DisplayPropertyPage
 * asks the filter for its page CLSIDs, shows the frame with the filter's name as caption, then
 * frees the CLSID array.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DirectShowLib;
using WindowsFormsHosting;

namespace UltraGauge
{
    /// <summary>
    /// Shows a filter's own property pages in a modal property frame owned by this element's window.
    /// </summary>
    internal class DSFilterProperties : MessageFilteringHost
    {
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, string lpszCaption,
            int cObjects, [MarshalAs(UnmanagedType.Interface, ArraySubType = UnmanagedType.IUnknown)] ref object ppUnk,
            int cPages, IntPtr lpPageClsID, int lcid, int dwReserved, IntPtr lpvReserved);

        public DSFilterProperties()
        {
            // The hosted panel gives the property frame a window to belong to.
            Child = new System.Windows.Forms.Panel();
        }

        public void DisplayPropertyPage(IBaseFilter filter)
        {
            // A filter without ISpecifyPropertyPages is only traced, and no frame is shown.
            ISpecifyPropertyPages pages = filter as ISpecifyPropertyPages;
            if (pages == null)
            {
                Trace.WriteLine("DisplayPropertyPage: the filter has no property pages.");
                return;
            }

            DsCAUUID pageIds;
            // If GetPages fails it throws here, before the try, so there is no array to free.
            Marshal.ThrowExceptionForHR(pages.GetPages(out pageIds));
            try
            {
                FilterInfo filterInfo;
                filter.QueryFilterInfo(out filterInfo);
                // The filter goes in as the single object (cObjects 1), passed by ref as
                // OleCreatePropertyFrame expects.
                object unknown = filter;
                Marshal.ThrowExceptionForHR(OleCreatePropertyFrame(Child.Handle, 0, 0, filterInfo.achName, 1, ref unknown,
                    pageIds.cElems, pageIds.pElems, 0, 0, IntPtr.Zero));
            }
            finally
            {
                // Runs whether the frame succeeded or threw, releasing the CLSID block that
                // GetPages allocated.
                Marshal.FreeCoTaskMem(pageIds.pElems);
            }
        }
    }
}
