/*
 * Enums tag scroll directions and native window kinds, and SCROLLINFO mirrors the Win32 scroll-bar
 * structure in sequential layout for interop.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Belvenix.GraphicEngine
{ 
    public enum NScrollType { stHorizontal, stVertical }

    public enum NNativeWinType
    {
        nwtTextArea = 0,
        nwtHScroll = 1,
        nwtVScroll = 2,
        nwtWordApp = 3,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SCROLLINFO
    {
        /// <summary>
        /// Win32 expects this to hold the structure's marshalled size before any scroll call.
        /// </summary>
        public uint cbSize;
        public uint fMask;
        public int nMin;
        public int nMax;
        public uint nPage;
        public int nPos;
        public int nTrackPos;
    }

    
}
