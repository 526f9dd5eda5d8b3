namespace Mibelix.Banco.Charts.Controls
{
    partial class CtlFlow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.timLeft = new System.Windows.Forms.Timer(this.components);
            this.timRight = new System.Windows.Forms.Timer(this.components);
            this.toolie = new System.Windows.Forms.ToolTip(this.components);
            this.picRight = new System.Windows.Forms.PictureBox();
            this.picLeft = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLeft)).BeginInit();
            this.SuspendLayout();
            // 
            // flowPanel
            // 
            this.flowPanel.AutoScroll = true;
            this.flowPanel.BackColor = System.Drawing.Color.White;
            this.flowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowPanel.Location = new System.Drawing.Point(40, 0);
            this.flowPanel.Margin = new System.Windows.Forms.Padding(0);
            this.flowPanel.Name = "flowPanel";
            this.flowPanel.Size = new System.Drawing.Size(711, 95);
            this.flowPanel.TabIndex = 2;
            this.flowPanel.WrapContents = false;
            // 
            // picRight
            // 
            this.picRight.BackColor = System.Drawing.Color.Transparent;
            this.picRight.BackgroundImage = Mibelix.Banco.Charts.Properties.Resources.tile_right_orange;
            this.picRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.picRight.Image = Mibelix.Banco.Charts.Properties.Resources.picRight;
            this.picRight.Location = new System.Drawing.Point(751, 0);
            this.picRight.Name = "picRight";
            this.picRight.Size = new System.Drawing.Size(40, 95);
            this.picRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picRight.TabIndex = 1;
            this.picRight.TabStop = false;
            this.toolie.SetToolTip(this.picRight, "Bildlauf nach rechts");
            // 
            // picLeft
            // 
            this.picLeft.BackColor = System.Drawing.Color.Transparent;
            this.picLeft.BackgroundImage = Mibelix.Banco.Charts.Properties.Resources.tile_left_orange;
            this.picLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.picLeft.Image = Mibelix.Banco.Charts.Properties.Resources.picLeft;
            this.picLeft.Location = new System.Drawing.Point(0, 0);
            this.picLeft.Name = "picLeft";
            this.picLeft.Size = new System.Drawing.Size(40, 95);
            this.picLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLeft.TabIndex = 0;
            this.picLeft.TabStop = false;
            this.toolie.SetToolTip(this.picLeft, "Bildlauf nach links");
            // 
            // CtlFlow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowPanel);
            this.Controls.Add(this.picRight);
            this.Controls.Add(this.picLeft);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CtlFlow";
            this.Size = new System.Drawing.Size(791, 95);
            ((System.ComponentModel.ISupportInitialize)(this.picRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLeft)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox picLeft;
        private System.Windows.Forms.PictureBox picRight;
        private System.Windows.Forms.FlowLayoutPanel flowPanel;
        private System.Windows.Forms.Timer timLeft;
        private System.Windows.Forms.Timer timRight;
        private System.Windows.Forms.ToolTip toolie;
    }
}
