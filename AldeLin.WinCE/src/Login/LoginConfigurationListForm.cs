/*
 * Lists login configurations in a Resco AdvancedList above a bottom panel with New and Import
 * buttons, and forwards user actions to callbacks stored by Init. The constructor clones the two
 * designer templates into "selected" variants and appends them, giving four templates: 0 normal, 1
 * default, 2 normal selected and 3 default selected. SetConfigurations rebuilds the rows and picks
 * among these templates by IsSelected and IsDeletable. The handlers pass each row's name string to
 * the callbacks. Destroy clears the callbacks so that later events do nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using Resco.Controls.AdvancedList;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Login
{
   public partial class LoginConfigurationListForm : UserControlWithProgressBase, ILoginConfigurationListView
   {
      /// <summary>
      /// Column key shared by the designer's text cells, the row mapping and the handlers that read
      /// the name back.
      /// </summary>
      private const string COL_ID_SAVED_CONFIG_LINE = "SavedConfigColId";
      
      #region Private variables

      private Action<string> _OnSelectedAction;
      private Action<string> _OnEditAction;
      private Action _OnNewAction;
      private Action _OnImportAction;
      /// <summary>
      /// Clones of the designer templates used for selected rows; SetConfigurations sets their text
      /// color.
      /// </summary>
      private RowTemplate _NormalTemplateSelected;
      private RowTemplate _DefaultTemplateSelected;

      #endregion

      #region ISelectableView Members

      public LoginConfigurationRow SelectedItem { get; set; }

      #endregion

      #region Constructor

      public LoginConfigurationListForm()
      {
         InitializeComponent();
         // Cloning happens before ApplyScale, so ApplyScale has to scale the originals and the
         // clones separately.
         _NormalTemplateSelected = NormalTemplate.Clone();
         _DefaultTemplateSelected = DefaultTemplate.Clone();
         // These are appended after the designer's two templates, so they take indices 2 and 3,
         // which SetConfigurations relies on.
         _List.Templates.Add(_NormalTemplateSelected);
         _List.Templates.Add(_DefaultTemplateSelected);
         ApplyScale();
         ApplyResources();
         ApplyColors();
      }

      #endregion

      #region Private methods

      private void ApplyColors()
      {
         _ImportButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.Primary);
         _NewButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.Primary);
      }

      /// <summary>
      /// DefaultTemplate has only a text cell, so neither it nor its clone gets button scaling; the
      /// casts depend on the text cell being first and the button cell second.
      /// </summary>
      private void ApplyScale()
      {
         ApplyTemplateScale(NormalTemplate);
         ApplyTemplateScale(_NormalTemplateSelected);
         ApplyTemplateTextCellScale(textCell2, FontStyle.Bold);
         ApplyTemplateTextCellScale((TextCell)_NormalTemplateSelected.CellTemplates[0], FontStyle.Bold);
         
         ApplyTemplateButtonCellScaleFromRight(ButtonCell1, _List.Width);
         ApplyTemplateButtonCellScaleFromRight((ButtonCell)_NormalTemplateSelected.CellTemplates[1], _List.Width);

         ApplyTemplateScale(DefaultTemplate);
         ApplyTemplateScale(_DefaultTemplateSelected);
         ApplyTemplateTextCellScale(textCell4, FontStyle.Bold);
         ApplyTemplateTextCellScale((TextCell)_DefaultTemplateSelected.CellTemplates[0], FontStyle.Bold);

         // The panel and both buttons are laid out too, and the buttons keep a bold font.
         ApplyLayout(_Panel);
         ApplyLayout(_ImportButton, true, FontStyle.Bold);
         ApplyLayout(_NewButton, true, FontStyle.Bold);
      }

      private void OnCloseClicked(object sender, UIMouseEventArgs e)
      {
      }

      #endregion

      #region Handlers

      private void OnCellClicked(object sender, CellEventArgs e)
      {
         if (_OnSelectedAction != null)
         {
            _OnSelectedAction((string)e.DataRow[COL_ID_SAVED_CONFIG_LINE]);            
         }
      }

      /// <summary>
      /// Only the normal templates have a button cell, so this fires only for deletable
      /// configurations.
      /// </summary>
      private void OnButtonClicked(object sender, CellEventArgs e)
      {
         if (_OnEditAction != null)
         {
            _OnEditAction((string)e.DataRow[COL_ID_SAVED_CONFIG_LINE]);            
         }
      }

      private void OnNewClicked(object sender, UIMouseEventArgs e)
      {
         if (_OnNewAction != null)
         {
            _OnNewAction();
         }
      }

      private void OnImportClicked(object sender, UIMouseEventArgs e)
      {
         if (_OnImportAction != null)
         {
            _OnImportAction();
         }
      }
      #endregion

      #region ILoginConfigurationListView Members

      /// <summary>
      /// Only the four callbacks are kept; the import flag, QR support, QR action and edit icon
      /// path are not used here.
      /// </summary>
      public void Init(Action onNewAction, Action onImportAction, Action<string> selectedAction, 
                       Action<string> editAction, bool isImportEnabled, bool isQRSupported, Action importFromQRCodeAction, string editIconPath)
      {
         _OnSelectedAction = selectedAction;
         _OnEditAction = editAction;
         _OnNewAction = onNewAction;
         _OnImportAction = onImportAction;
      }

      /// <summary>
      /// The edit button keeps the form's own image.
      /// </summary>
      public void ResetEditIconPath(string editIconPath)
      {
      }

      public void SetConfigurations(List<LoginConfigurationRow> configurations)
      {
         _List.DataRows.Clear();
         // The clone is a separate template, so the edit image has to be set on both the normal
         // template and its selected copy.
         Image editImage = ImageHelper.GetResourceImage("Resources.edit");
         ButtonCell buttonCell = (ButtonCell)NormalTemplate.CellTemplates[1];
         buttonCell.ImageDefault = editImage;
         buttonCell.ImagePressed = editImage;
         ButtonCell buttonCellSelected = (ButtonCell)_NormalTemplateSelected.CellTemplates[1];
         buttonCellSelected.ImageDefault = editImage;
         buttonCellSelected.ImagePressed = editImage;

         // The selected templates' text is recolored on each call, while the originals keep their
         // black designer color.
         TextCell textCell = (TextCell)_NormalTemplateSelected.CellTemplates[0];         
         textCell.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PrimaryText);
         TextCell defaultTextCell = (TextCell)_DefaultTemplateSelected.CellTemplates[0];
         defaultTextCell.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PrimaryText);
         Mapping rowMapping = new Mapping(new[] {COL_ID_SAVED_CONFIG_LINE});
         for (int i = 0; i < configurations.Count; i++)
         {
            LoginConfigurationRow config = configurations[i];
            // For example, a selected deletable configuration gets 2 and an unselected one gets 0,
            // while a non-deletable one gets 3 or 1 and so uses the default templates, which have
            // no edit button.
            int templateIndex = config.IsSelected ? 2 : 0; // Template User
            if (!config.IsDeletable)
            {
               templateIndex = config.IsSelected ? 3 : 1; //Template Default
            }

            // The name is the value the handlers read back, and Tag keeps the whole configuration
            // row.
            _List.DataRows.Add(new Row(templateIndex, templateIndex, new object[] { config.Name }, rowMapping)
                                  {
                                     Tag = config
                                  });
         }         
      }

      public override void Destroy()
      {
         // After the base cleanup the callbacks are nulled, so the handlers' null checks turn late
         // events into no-ops.
         base.Destroy();
         _OnEditAction = null;
         _OnSelectedAction = null;
         _OnImportAction = null;
         _OnNewAction = null;
      }
      #endregion
   }
}
