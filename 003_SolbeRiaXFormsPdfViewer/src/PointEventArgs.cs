/*
 * Event arguments carrying one Point; only subclasses can reassign it after construction.
 */
using System;
using Xamarin.Forms;

namespace SolbeRia.XForms.PdfViewer
{
    public class PointEventArgs : EventArgs
    {
        public Point Point { get; protected set; }

        public PointEventArgs(Point point)
        {
            Point = point;
        }
    }
}
