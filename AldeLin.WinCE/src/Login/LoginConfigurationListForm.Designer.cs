    namespace AldeLin.Login
    {
       partial class LoginConfigurationListForm
       {
          /// <summary>
          /// Required designer variable.
          /// </summary>
          private System.ComponentModel.IContainer components = null;
    
          /// <summary>
          /// Clean up any resources being used.
          /// </summary>
          protected override void Dispose( bool disposing )
          {
             if( disposing && (components != null) )
             {
                components.Dispose();
             }
             base.Dispose( disposing );
          }
    
          #region Component Designer generated code
    
          /// <summary>
          /// Required method for Designer support - do not modify
          /// the contents of this method with the code editor.
          /// </summary>
          private void InitializeComponent()
          {
             this.mainMenu1 = new System.Windows.Forms.MainMenu();
             this._List = new Resco.Controls.AdvancedList.AdvancedList();
             this.NormalTemplate = new Resco.Controls.AdvancedList.RowTemplate();
             this.textCell2 = new Resco.Controls.AdvancedList.TextCell();
             this.ButtonCell1 = new Resco.Controls.AdvancedList.ButtonCell();
             this.DefaultTemplate = new Resco.Controls.AdvancedList.RowTemplate();
             this.textCell4 = new Resco.Controls.AdvancedList.TextCell();
             this._Panel = new Resco.UIElements.Controls.UIElementPanelControl();
             this._NewButton = new Resco.UIElements.UIButton();
             this._ImportButton = new Resco.UIElements.UIButton();
             this.SuspendLayout();
             // 
             // _Panel
             // 
             this._Panel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;        
             this._Panel.Size = new System.Drawing.Size(238, 30);
             this._Panel.Children.Add(this._NewButton);
             this._Panel.Children.Add(this._ImportButton);
             this._Panel.Dock = System.Windows.Forms.DockStyle.Bottom;             
             // 
             // _NewButton
             // 
             this._NewButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
             this._NewButton.ForeColor = System.Drawing.Color.White;               
             this._NewButton.Text = "New";
             this._NewButton.Click += new Resco.UIElements.UIMouseEventHandler(this.OnNewClicked);
             this._NewButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Center, 30, 5, 5, 5, 80, 20);             
             // 
             // _ImportButton
             //
             this._ImportButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
             this._ImportButton.ForeColor = System.Drawing.Color.White;             
             this._ImportButton.Text = "Import";
             this._ImportButton.Click += new Resco.UIElements.UIMouseEventHandler(this.OnImportClicked);
             this._ImportButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Center, 5, 5, 30, 5, 80, 20);             
             // 
             // _List
             // 
             this._List.AutoSelectRow = false;
             this._List.BackColor = System.Drawing.Color.White;
             this._List.DataRows.Clear();
             this._List.Dock = System.Windows.Forms.DockStyle.Fill;
             this._List.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(171)))), ((int)(((byte)(171)))), ((int)(((byte)(171)))));
             this._List.Location = new System.Drawing.Point(0, 0);
             this._List.Name = "_List";
             this._List.Size = new System.Drawing.Size(238, 265);
             this._List.TabIndex = 4;
             this._List.Templates.Add(this.NormalTemplate);
             this._List.Templates.Add(this.DefaultTemplate);
             this._List.TouchScrolling = true;
             this._List.ButtonClick += new Resco.Controls.AdvancedList.ButtonEventHandler(this.OnButtonClicked);
             this._List.CellClick += new Resco.Controls.AdvancedList.CellEventHandler(this.OnCellClicked);
             // 
             // NormalTemplate
             // 
             this.NormalTemplate.BackColor = System.Drawing.Color.White;
             this.NormalTemplate.CellTemplates.Add(this.textCell2);
             this.NormalTemplate.CellTemplates.Add(this.ButtonCell1);
             this.NormalTemplate.ForeColor = System.Drawing.Color.Black;
             this.NormalTemplate.Height = 32;
             this.NormalTemplate.Name = "NormalTemplate";
             // 
             // textCell2
             // 
             this.textCell2.CellSource.ColumnName = COL_ID_SAVED_CONFIG_LINE;
             this.textCell2.DesignName = "textCell2";
             this.textCell2.ForeColor = System.Drawing.Color.Black;
             this.textCell2.Location = new System.Drawing.Point(5, 9);
             this.textCell2.SelectedForeColor = System.Drawing.Color.Black;
             this.textCell2.Size = new System.Drawing.Size(-1, 16);
             this.textCell2.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
             // 
             // ButtonCell1
             // 
             this.ButtonCell1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
             this.ButtonCell1.AutoResizeImage = true;
             this.ButtonCell1.AutoTransparent = true;
             this.ButtonCell1.BorderColor = System.Drawing.Color.Transparent;
             this.ButtonCell1.DesignName = "ButtonCell1";
             this.ButtonCell1.Location = new System.Drawing.Point(208, 0);
             this.ButtonCell1.PressedBackColor = System.Drawing.Color.Transparent;
             this.ButtonCell1.PressedBorderColor = System.Drawing.Color.Transparent;
             this.ButtonCell1.Selectable = true;
             this.ButtonCell1.Size = new System.Drawing.Size(32, 32);
             // 
             // DefaultTemplate
             // 
             this.DefaultTemplate.BackColor = System.Drawing.Color.White;
             this.DefaultTemplate.CellTemplates.Add(this.textCell4);
             this.DefaultTemplate.ForeColor = System.Drawing.Color.Black;
             this.DefaultTemplate.Height = 32;
             this.DefaultTemplate.Name = "DefaultTemplate";
             // 
             // textCell4
             // 
             this.textCell4.CellSource.ColumnName = COL_ID_SAVED_CONFIG_LINE;
             this.textCell4.DesignName = "textCell4";
             this.textCell4.ForeColor = System.Drawing.Color.Black;
             this.textCell4.Location = new System.Drawing.Point(5, 9);
             this.textCell4.SelectedForeColor = System.Drawing.Color.Black;
             this.textCell4.Size = new System.Drawing.Size(-1, 16);
             this.textCell4.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
             // 
             // 
             // LoginConfigurationListForm
             // 
             this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
             this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
             this.AutoScroll = true;
             this.Controls.Add(this._List);
             this.Controls.Add(this._Panel);
             this.Name = "ConfigurationListForm";
             this.Size = new System.Drawing.Size(238, 295);
             this.ResumeLayout(false);
          }
          #endregion
    
          private System.Windows.Forms.MainMenu mainMenu1;
          private Resco.Controls.AdvancedList.AdvancedList _List;
          private Resco.Controls.AdvancedList.RowTemplate NormalTemplate;
          private Resco.Controls.AdvancedList.TextCell textCell2;
          private Resco.Controls.AdvancedList.ButtonCell ButtonCell1;
          private Resco.Controls.AdvancedList.RowTemplate DefaultTemplate;
          private Resco.Controls.AdvancedList.TextCell textCell4;
          private Resco.UIElements.Controls.UIElementPanelControl _Panel;
          private Resco.UIElements.UIButton _NewButton;
          private Resco.UIElements.UIButton _ImportButton;
       }
    }
