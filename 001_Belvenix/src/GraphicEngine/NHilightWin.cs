/*
 * Plain stand-in for the overlay that draws error highlights over Word's text area (a renderer,
 * not rebuilt): it keeps what it is told to draw, and asks for a redraw through its callback when
 * Word's view changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Belvenix.Utils;

namespace Belvenix.GraphicEngine
{
    public class NHilightInfo
    {
        public NHilightInfo(double left, double top, double width, double height, NHilightType type, bool selected, int id, bool visible)
        {
            Bound = new Rect(left, top, width, height);
            Type = type;
            Selected = selected;
            ID = id;
            Visible = visible;
        }
        public Rect Bound { get; }
        public NHilightType Type { get; }
        public bool Selected { get; set; }
        public int ID { get; }
        public bool Visible { get; }
    }

    public class NHilightWin
    {
        readonly IntPtr wordWindow;
        readonly Action redraw;
        public NHilightWin(IntPtr wordWindowHandle, Action redrawRequest) { wordWindow = wordWindowHandle; redraw = redrawRequest; }

        public bool IsCreated { get; private set; }
        public bool IsActive { get; private set; } = true;
        public List<NHilightInfo> Infos { get; private set; } = new List<NHilightInfo>();
        /// <summary>The part of Word's window that shows text, in screen pixels.</summary>
        public Rect TextAreaBound { get; set; } = new Rect(0, 0, 800, 600);

        public void Create() { IsCreated = true; redraw?.Invoke(); }
        public void Close() { IsCreated = false; Infos = new List<NHilightInfo>(); }
        public void SetIsActive(bool active) => IsActive = active;
        public void SetInfos(List<NHilightInfo> infos) => Infos = infos ?? new List<NHilightInfo>();
        public void SetInfoSelected(int id) { foreach (var info in Infos) info.Selected = info.ID == id; }

        /// <summary>Word scrolled, resized, moved or repainted: the highlights are laid out again.</summary>
        public void HandleEvent(bool scrolled, bool resized, bool moved, bool repainted)
        {
            if (IsCreated && IsActive && (scrolled || resized || moved || repainted)) redraw?.Invoke();
        }
    }
}
