// Stand-in for the host's 3D viewer library (namespace DentalBaseDotNet). The viewer is a renderer and
// is not rebuilt: this one is a plain Windows Forms control that keeps the view that it is given and
// the mouse state; its draw pass draws nothing, but calls the scanners' draw hooks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DentalBaseDotNet
{
    public class Viewer : Control
    {
        private readonly List<IntPtr> m_scannerCallbacks = new List<IntPtr>();

        private bool m_isLeftMouseDown;

        public static void LogPrintf(String message)
        {
            Trace.WriteLine(message);
        }

        /// <summary>
        /// The renderer runs in the control's window, so it is initialized once that exists.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return IsHandleCreated;
            }
        }

        /// <summary>
        /// True while a mouse button moves the view.
        /// </summary>
        public bool IsMouseViewIsActivated { get; private set; }

        public PolygonSelectionMode PolygonSelectionMode { get; set; }

        /// <summary>
        /// The points clicked for the polygon selection that is being drawn.
        /// </summary>
        public List<Vec3> PolygonSelectionClicks { get; } = new List<Vec3>();

        public ABox3 SceneBox { get; set; }

        public Vec3 ViewAxisX { get; private set; }

        public Vec3 ViewAxisY { get; private set; }

        public Vec3 ViewAxisZ { get; private set; }

        public Vec3 ViewCenter { get; private set; }

        /// <summary>
        /// The diagonal of the box that the view was last zoomed to.
        /// </summary>
        public double ViewSize { get; private set; }

        /// <summary>
        /// The native viewer is the control's window.
        /// </summary>
        public IntPtr getViewerNative()
        {
            return Handle;
        }

        internal bool IsLeftMouseDown
        {
            get
            {
                return m_isLeftMouseDown;
            }
        }

        public void SetViewAxes(Vec3 xAxis, Vec3 yAxis, Vec3 zAxis)
        {
            ViewAxisX = xAxis;
            ViewAxisY = yAxis;
            ViewAxisZ = zAxis;
        }

        public void SetViewCenter(Vec3 center)
        {
            ViewCenter = center;
        }

        /// <summary>
        /// Centers the view on the box and fits its size; an empty box changes nothing.
        /// </summary>
        public void ZoomToBox(ABox3 box)
        {
            if (!box.IsEmpty)
            {
                SetViewCenter(box.Center);
                ViewSize = new Vec3(box.Max.x - box.Min.x, box.Max.y - box.Min.y, box.Max.z - box.Min.z).Length;
            }
        }

        public void ZoomToFullScene()
        {
            ZoomToBox(SceneBox);
        }

        /// <summary>
        /// Registers a scanner's draw hooks: a pointer to two function pointers, void(void) each, called
        /// in each draw pass before the objects and after the HUD.
        /// </summary>
        public void RegisterScannerCallbacks(IntPtr callbacks)
        {
            if (!m_scannerCallbacks.Contains(callbacks))
                m_scannerCallbacks.Add(callbacks);
        }

        public void UnregisterScannerCallbacks(IntPtr callbacks)
        {
            m_scannerCallbacks.Remove(callbacks);
        }

        /// <summary>
        /// The draw pass. The objects and the HUD are not rendered by this stand-in; the scanners' hooks
        /// are called around them.
        /// </summary>
        public void EnforceDrawNow()
        {
            foreach (IntPtr callbacks in m_scannerCallbacks.ToArray())
                CallScannerCallback(callbacks, 0);
            foreach (IntPtr callbacks in m_scannerCallbacks.ToArray())
                CallScannerCallback(callbacks, IntPtr.Size);
        }

        private static void CallScannerCallback(IntPtr callbacks, int offset)
        {
            IntPtr function = Marshal.ReadIntPtr(callbacks, offset);
            if (function != IntPtr.Zero)
                Marshal.GetDelegateForFunctionPointer(function, typeof(Action)).DynamicInvoke();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                m_isLeftMouseDown = true;
            if (PolygonSelectionMode != PolygonSelectionMode.Off && e.Button == MouseButtons.Left)
                PolygonSelectionClicks.Add(new Vec3(e.X, e.Y, 0.0));
            else
                IsMouseViewIsActivated = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                m_isLeftMouseDown = false;
            IsMouseViewIsActivated = MouseButtons != MouseButtons.None;
            base.OnMouseUp(e);
        }
    }

    public static class DBaseLib
    {
        public static bool isLeftMouseDown(IntPtr viewerNative)
        {
            var viewer = Control.FromHandle(viewerNative) as Viewer;
            return viewer != null && viewer.IsLeftMouseDown;
        }
    }

    public enum PolygonSelectionMode
    {
        Off
    }

    /// <summary>
    /// An object that the viewer shows.
    /// </summary>
    public class ViewerObject
    {
        public RenderMaterial RenderMaterial { get; set; }

        public Color DiffuseColor { get; private set; }

        public Color SpecularColor { get; private set; }

        public void SetColorDiffuseAndSpecular(Color color)
        {
            DiffuseColor = color;
            SpecularColor = color;
        }
    }

    public class RenderMaterial
    {
        public RenderMaterial(String name)
        {
            Name = name;
            BackSideColorScaling = 1.0f;
        }

        public String Name { get; private set; }

        /// <summary>
        /// The factor by which the colors of back sides are scaled.
        /// </summary>
        public float BackSideColorScaling { get; set; }
    }
}
