/*
 * Shows saved filters in a Resco AdvancedList, one row per filter, and passes taps back through
 * callbacks stored by Init. SetFilters rebuilds every row and picks the row template by whether
 * the filter is the default. A cell tap sends the row's filter name to the selected callback. A
 * button tap sends the name and this form to the deleted callback. Until Init runs, both handlers
 * do nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AldeLin.Utils;
using Resco.Controls.AdvancedList;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.List.Filter 
{
   public partial class FilterListForm : MNUserControl, IFilterListView
   {
      /// <summary>
      /// Column key used by the designer's text cells, by the row mapping in SetFilters and by the
      /// handlers that read the name back.
      /// </summary>
      private const string COL_ID_SAVED_FILTER_LINE = "SavedFilterLineColId";
      private Action<string> _OnFilterSelectedAction;
      private Action<string, object> _OnFilterDeletedAction;      

      #region Constructor

      public FilterListForm()
      {
         // Must come first because ApplyColors and ApplyScale work on the cells this creates.
         InitializeComponent();
         ApplyColors();
         ApplyScale();
      }

      /// <summary>
      /// Scales each template together with its text cell and button cell; the button cells are
      /// placed from the right edge using the list width.
      /// </summary>
      private void ApplyScale()
      {         
         ApplyTemplateScale(NormalTemplate);         
         ApplyTemplateTextCellScale(textCell2, FontStyle.Bold);         
         ApplyTemplateButtonCellScaleFromRight(ButtonCell1, _List.Width);

         ApplyTemplateScale(DefaultTemplate);
         ApplyTemplateTextCellScale(textCell4, FontStyle.Bold);
         ApplyTemplateButtonCellScaleFromRight(ButtonCell2, _List.Width);
      }

      #endregion

      #region IFilterListView Members      

      /// <summary>
      /// Only the first two callbacks are kept; the default-selected callback, image paths and
      /// border color are not used by this form.
      /// </summary>
      public void Init(Action<string> filterSelectedAction, Action<string, object> filterDeletedAction, Action<FilterListItem> filterDefaultSelectedAction,
         string selectedImagePath, string deleteImagePath, AldeLin.ViewModelController.MNColor selectedImageBorderColor)
      {
         _OnFilterSelectedAction = filterSelectedAction;
         _OnFilterDeletedAction = filterDeletedAction;
      }

      public void SetFilters(List<FilterListItem> filters)
      {
         _List.DataRows.Clear();
         // The casts rely on the designer adding the button cell second in both templates.
         ButtonCell defaultButtonCell = (ButtonCell)NormalTemplate.CellTemplates[1];
         ButtonCell userButtonCell = (ButtonCell)DefaultTemplate.CellTemplates[1];
         // Both templates get the same delete image for the normal and pressed states, and it is
         // reassigned on every call.
         Image deleteImage = ImageHelper.GetResourceImage("Resources.delete");
         defaultButtonCell.ImageDefault = deleteImage;
         defaultButtonCell.ImagePressed = deleteImage;
         userButtonCell.ImageDefault = deleteImage;
         userButtonCell.ImagePressed = deleteImage;

         Mapping rowMapping = new Mapping(new[] { COL_ID_SAVED_FILTER_LINE });
         for (int i = 0; i < filters.Count; i++)         
         {
            FilterListItem filter = filters[i];
            // The index follows the order in which templates were added to the list: 0 is
            // NormalTemplate and 1 is DefaultTemplate, whose text ApplyColors recolors.
            int templateIndex = filter.IsDefault ? 1 : 0;
            // Only the name is stored under the column key, while Tag keeps the whole
            // FilterListItem.
            _List.DataRows.Add(new Row(templateIndex, templateIndex, new object[] { filter.Name }, rowMapping)
                                  {
                                     Tag = filter
                                  });
         }
      }
            
      #endregion
      #region Handlers

      private void OnCloseClicked(object sender, UIMouseEventArgs e)
      {         
      }

      private void OnCellClicked(object sender, CellEventArgs e)
      {
         if (_OnFilterSelectedAction != null)
         {
            _OnFilterSelectedAction((string)e.DataRow[COL_ID_SAVED_FILTER_LINE]);            
         }
      }

      private void OnButtonClicked(object sender, CellEventArgs e)
      {
         if (_OnFilterDeletedAction != null)
         {
            // The form itself is passed as the second argument.
            _OnFilterDeletedAction((string)e.DataRow[COL_ID_SAVED_FILTER_LINE], this);            
         }
      }

      #endregion      

      #region Private methods

      /// <summary>
      /// Only the default template's text is recolored; the normal template keeps its black
      /// designer color.
      /// </summary>
      private void ApplyColors()
      {
         textCell4.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PrimaryText);
         textCell4.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PrimaryText);           
      }

      #endregion
   }
}
