/*
 * Renders an OpenGL preview of a 3D model that turns with head-tracking yaw, pitch and roll. One
 * shared instance is created when the type is first used. Loading the control reads an .obj file
 * from a Models folder beside the assembly into topoModels and the bounding box. UpdateScaleFactor
 * must then run to set the scale and the box corners used for centering. UpdateOrientation stores
 * new angles and invalidates the GL control so its Paint handler redraws.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Interop;
using WPFMessageBox = System.Windows.MessageBox;
using WPFMessageBoxButton = System.Windows.MessageBoxButton;
using WPFMessageBoxResult = System.Windows.MessageBoxResult;
using WPFMessageBoxImage = System.Windows.MessageBoxImage;
using WPFWindow = System.Windows.Window;
using ElmeZa.UI.EffectControls.HeadTracking;

using XYZ.model.geom;
using XYZ.MeshInOut;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    public partial class ThreeDViewer : UserControl
    {
        /// <summary>
        /// Built during type initialization, so the constructor runs on whichever thread first
        /// touches the class and sets that thread's culture to en-US.
        /// </summary>
        private static ThreeDViewer instance = new ThreeDViewer();
        private bool monitorLoaded = false;
        private List<TopoModel> topoModels;
        private Vector3 minPos;
        private Vector3 maxPos;

        private RHBoundingBox boundingBox=new RHBoundingBox();   

        /// <summary>
        /// Model units to pixels, recomputed from the bounding box in UpdateScaleFactor.
        /// </summary>
        private double kScaleFactor=5;

        public enum Ortho_Mode {CENTER=0, BLEFT=1 };

        public static ThreeDViewer getInstance()
        {
            return instance;
        }

        private ThreeDViewer()
        {
            //set language
            System.Threading.Thread.CurrentThread.CurrentCulture
                = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentUICulture
                = new System.Globalization.CultureInfo("en-US");

            InitializeComponent();

        }
        private void GL_Monitor_Load(object sender, EventArgs e)
        {
            GL_Monitor.AllowDrop = true;
            // Paint does nothing until this flag is set, so no drawing runs before the GL control
            // has loaded.
            monitorLoaded = true;

            GL.ClearColor(Color.Black);
            GL.Enable(EnableCap.DepthTest);
        }
        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);
        private int nYaw;
        private int nPitch;
        private int nRoll;
        private void UserControlLoad(object sender, EventArgs e)
        {
            ReadSelectedFile();
        }

        /// <summary>
        /// Resets the modelview matrix on every paint, so each frame starts from fresh transforms.
        /// In CENTER mode the origin sits at the control's center, so a 330 by 250 control spans
        /// -165..165 across and -125..125 up. BLEFT puts the origin at the bottom-left corner
        /// instead.
        /// </summary>
        private void Configure(GLControl refGLControl, Ortho_Mode ortho)
        {
            
            GL.ClearColor(Color.Black);

            refGLControl.VSync = false;
            GL.Clear(ClearBufferMask.ColorBufferBit);

            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.ClearColor(Color.FromArgb(10,16,28));  
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();

            //Viewport must be fill control window.
            GL.Viewport(refGLControl.Size);

            //Orthographic projection..  
            if (ortho == Ortho_Mode.CENTER)
                GL.Ortho(-refGLControl.Width / 2, refGLControl.Width / 2, -refGLControl.Height / 2, refGLControl.Height / 2, -20000, 20000);
            else
                GL.Ortho(0, refGLControl.Width, 0, refGLControl.Height, -20000, 20000);

            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            GL.ClearDepth(1);
            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            
            GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
            GL.Enable(EnableCap.LineSmooth);
            GL.Hint(HintTarget.LineSmoothHint, HintMode.Nicest);
        }

        private void GL_Monitor_Paint(object sender, PaintEventArgs e)
        {
            if (!monitorLoaded) return;

            Configure(this.GL_Monitor, Ortho_Mode.CENTER);

            float pitch = 0;
            float roll = 0;
            float yaw = 0;
            try
            {
                pitch = Convert.ToSingle(this.nPitch);
                roll = Convert.ToSingle(this.nRoll);
                yaw = Convert.ToSingle(this.nYaw);
            }
            catch { }      
            // Angles are degrees, and yaw is converted to radians only to tilt the pitch and roll
            // axes. At yaw 0, pitch turns about (1,0,0) and roll about (0,0,-1); at yaw 90 these
            // become (0,0,-1) and (1,0,0).
            double kRadians = 0.017453292519943295 * yaw;//yaw*Pi/180
            GL.Rotate(pitch, Math.Cos(kRadians), 0, -Math.Sin(kRadians));
            GL.Rotate(roll, Math.Sin(kRadians), 0, -Math.Cos(kRadians));
            GL.Rotate(yaw, 0.0f, -1.0f, 0.0f);

            // OpenGL applies these to vertices in reverse order. The two translations move the box
            // center, (min+max)/2, to the origin, then the model is scaled, then it is turned by
            // yaw, roll and pitch.
            GL.Scale(kScaleFactor,kScaleFactor,kScaleFactor);
            GL.Translate(-minPos.X,-minPos.Y,-minPos.Z);      
            GL.Translate(-(maxPos.X-minPos.X)/2, -(maxPos.Y - minPos.Y) / 2, -(maxPos.Z - minPos.Z) / 2);
         
            if(topoModels!=null)
                foreach (TopoModel topo in topoModels)
                {
                    topo.DrawWithMaterials();
                }
        
            this.GL_Monitor.SwapBuffers();
        }

        public void UpdateScaleFactor(WPFWindow parentWindow)
        {
            double dpiScale = 1.0;

            if (parentWindow != null)
            {
                var hwndSource = new WindowInteropHelper(parentWindow);
                // For example, a window at 144 DPI gives 1.5.
                dpiScale = GetDpiForWindow(hwndSource.Handle) / 96.0;
            }

            var maxLength = (boundingBox.Size.Length);
            // Fits the box diagonal to 330 device pixels, the control's designed width: a diagonal
            // of 66 at scale 1.5 gives 7.5.
            kScaleFactor = 330 * dpiScale / maxLength;

            // Until this runs, minPos and maxPos are zero, so Paint does not center the model.
            minPos = new Vector3(boundingBox.xMinf, boundingBox.yMinf, boundingBox.zMinf);
            maxPos = new Vector3(boundingBox.xMaxf, boundingBox.yMaxf, boundingBox.zMaxf);
            GL_Monitor.Height = this.Size.Height;
            GL_Monitor.Width = this.Size.Width;        
        }
        private void ReadSelectedFile()
        {
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Models";
            if (Directory.Exists(folderPath))
            {
                string[] objFilenames = Directory.GetFiles(folderPath, "*.obj");
                if (objFilenames.Length > 0)
                    loadObjModelFile(objFilenames[objFilenames.Length - 1], boundingBox);
            }
        }

        private int loadObjModelFile(string objFilename, RHBoundingBox boundingBox)
        {
            MeshIOObj objObj = new MeshIOObj();
            // A new list replaces any earlier models before the loader fills it, and the loader's
            // return code is passed back.
            topoModels = new List<TopoModel>();
            return objObj.Load(objFilename, topoModels, boundingBox);
        }

        private int loadStlModel(string stlFilename, RHBoundingBox boundingBox)
        {
            MeshIOStl stlObj = new MeshIOStl();
            TopoModel topoModel = new TopoModel();
            int loadError = stlObj.Load(stlFilename, topoModel, boundingBox);

            // On a nonzero code the current topoModels are kept, and the view is only cleared and
            // swapped.
            if (loadError != 0)
            {
                topoModel = null;
                this.Configure(this.GL_Monitor, Ortho_Mode.CENTER);
                this.GL_Monitor.SwapBuffers();
                return loadError;
            }

            topoModel.SetColor(Color.Crimson);

            topoModels = new List<TopoModel>();
            topoModels.Add(topoModel); 
            return loadError;
        }

        public void UpdateOrientation(int yaw, int pitch, int roll)
        {
            this.nYaw = yaw;
            this.nPitch = pitch;
            this.nRoll = roll;
            // Invalidate queues a repaint, so GL_Monitor_Paint draws the new angles rather than
            // this method.
            GL_Monitor.Invalidate();
        }
    }
}
