namespace AldeLin.Information
{
    partial class InformationForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InformationForm));
            this.label3 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.btnWEB = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.touchPanel1 = new Resco.Controls.CommonControls.TouchPanel();
            this.touchPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 296);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(219, 40);
            this.label3.Tag = "ATTENTION_MORE_INFO";
            this.label3.Text = "For more information on the application, visit our website:";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(3, 422);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(216, 20);
            this.button2.TabIndex = 1;
            this.button2.TabStop = false;
            this.button2.Tag = "ATTENTION_EMAIL";
            this.button2.Text = "aldelin@aldelin.example";
            this.button2.Click += new System.EventHandler(this.OnMailClicked);
            // 
            // btnWEB
            // 
            this.btnWEB.Location = new System.Drawing.Point(3, 339);
            this.btnWEB.Name = "btnWEB";
            this.btnWEB.Size = new System.Drawing.Size(216, 20);
            this.btnWEB.TabIndex = 0;
            this.btnWEB.TabStop = false;
            this.btnWEB.Tag = "ATTENTION_WEB";
            this.btnWEB.Text = "www.aldelin.example";
            this.btnWEB.Click += new System.EventHandler(this.OnUrlClicked);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(3, 362);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(216, 57);
            this.label4.Tag = "ATTENTION_QUESTION";
            this.label4.Text = "In case of any questions, please contact us at the following email address:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(219, 134);
            this.label1.Tag = "ATTENTION_PRE";
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 134);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(219, 104);
            this.label2.Tag = "ATTENTION_MEDIUM";
            this.label2.Text = "The application enables you to display some part of the official test database " +
                "of Microsoft Dynamics NAV, so you are allowed to freely test any functions of Mob" +
                "ileNAV.\r\n";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(3, 238);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(219, 58);
            this.label5.Tag = "ATTENTION_POST";
            this.label5.Text = "The Help menu provides information on how to use the software.";
            // 
            // touchPanel1
            // 
            this.touchPanel1.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            this.touchPanel1.Controls.Add(this.label1);
            this.touchPanel1.Controls.Add(this.label3);
            this.touchPanel1.Controls.Add(this.label5);
            this.touchPanel1.Controls.Add(this.label4);
            this.touchPanel1.Controls.Add(this.label2);
            this.touchPanel1.Controls.Add(this.btnWEB);
            this.touchPanel1.Controls.Add(this.button2);
            this.touchPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.touchPanel1.Location = new System.Drawing.Point(0, 0);
            this.touchPanel1.Name = "touchPanel1";
            this.touchPanel1.Size = new System.Drawing.Size(238, 295);
            // 
            // InformationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.Controls.Add(this.touchPanel1);
            this.Name = "InformationForm";
            this.Text = "AldeLin";
            this.touchPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button btnWEB;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label5;
        private Resco.Controls.CommonControls.TouchPanel touchPanel1;
    }
}
