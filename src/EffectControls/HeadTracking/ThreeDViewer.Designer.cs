namespace ElmeZa.UI.EffectControls.HeadTracking
{
    partial class ThreeDViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.GL_Monitor = new OpenTK.GLControl(new OpenTK.Graphics.GraphicsMode(new OpenTK.Graphics.ColorFormat(32), 24, 0, 8));
            this.SuspendLayout();
            // 
            // GL_Monitor
            // 
            this.GL_Monitor.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.GL_Monitor.Location = new System.Drawing.Point(0, 0);
            this.GL_Monitor.Margin = new System.Windows.Forms.Padding(0);
            this.GL_Monitor.Name = "GL_Monitor";
            this.GL_Monitor.Size = new System.Drawing.Size(330, 250);
            this.GL_Monitor.TabIndex = 15;
            this.GL_Monitor.VSync = false;
            this.GL_Monitor.Load += new System.EventHandler(this.GL_Monitor_Load);
            this.GL_Monitor.Paint += new System.Windows.Forms.PaintEventHandler(this.GL_Monitor_Paint);
            // 
            // ThreeDViewer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.GL_Monitor);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ThreeDViewer";
            this.Size = new System.Drawing.Size(330, 250);
            this.Load += new System.EventHandler(this.UserControlLoad);
            this.ResumeLayout(false);
        }

        private OpenTK.GLControl GL_Monitor;
    }
}
