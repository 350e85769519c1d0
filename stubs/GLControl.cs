// Stand-in for OpenTK.GLControl from the OpenTK.GLControl package, which the package registry does
// not serve. It is a WinForms control holding an OpenTK 2.0 GraphicsContext on its own window
// handle, with the members ThreeDViewer uses: the GraphicsMode constructor, VSync and SwapBuffers.
using System;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private readonly GraphicsMode _mode;
        private IWindowInfo _windowInfo;
        private GraphicsContext _context;
        private bool _vSync;

        public GLControl(GraphicsMode mode)
        {
            _mode = mode;
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Kept until the context exists, then applied as its swap interval.
        /// </summary>
        public bool VSync
        {
            get { return _vSync; }
            set
            {
                _vSync = value;
                if (_context != null) _context.SwapInterval = value ? 1 : 0;
            }
        }

        public void SwapBuffers()
        {
            _context?.SwapBuffers();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            _windowInfo = Utilities.CreateWindowsWindowInfo(Handle);
            _context = new GraphicsContext(_mode, _windowInfo);
            _context.MakeCurrent(_windowInfo);
            _context.LoadAll();
            VSync = _vSync;
            base.OnHandleCreated(e);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            _context?.Dispose();
            _context = null;
            _windowInfo?.Dispose();
            _windowInfo = null;
            base.OnHandleDestroyed(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The Paint handlers draw with GL, so the context must be current on this thread.
            _context?.MakeCurrent(_windowInfo);
            base.OnPaint(e);
        }
    }
}
