/*
 * Keeps the display state of one card group header: focus, barcode focus, title, value and the
 * rows it holds. Colours come from the style passed in, and images are picked by the focus and
 * expansion state. When IsFocused or IsBarcodeFocused really changes, the property is recorded in
 * a dictionary supplied by the creator. That dictionary is keyed by the group definition's Id, so
 * whoever owns it can see which properties of which group changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using AldeLin.ViewModelController;

namespace AldeLin.Card
{
    public class CardItemGroupRow
    {
        /// <summary>
        /// Written only through StorePropertyChange. Under each Definition.Id key it holds a list
        /// in which a property appears at most once.
        /// </summary>
        public Dictionary<String, List<CardItemGroupRowProperty>> _Changes;
        private Boolean _IsFocused;
        private CardItemGroupRowStyle _Style;
        private String _Title;

        private String _FocusedBarcodeImageNameOrPath;
        private String _NotFocusedBarcodeImageNameOrPath;
        private Boolean? _IsBarcodeFocused;

        private String _ExpandLessImagePath;
        private String _ExpandMoreImagePath;

        private MNColor _DisabledColor;

        public CardItemGroupDefinition Definition { get; private set; }
        public String Value { get; set; }
        public List<CardItemRow> Rows { get; set; }

        /// <summary>
        /// Focus alone decides the background. The rows' editability affects only TitleColor.
        /// </summary>
        public MNColor BackgroundColor { get { return IsFocused ? _Style.FocusedBackgroundColor : _Style.BackgroundColor; } }
        public MNColor TitleColor 
        { 
            get 
            {
                // Focus wins over the disabled colour. The Count check matters because All returns
                // true on an empty list: without it, a group with no rows would show the disabled
                // colour.
                if (IsFocused)
                    return _Style.FocusedTitleColor;
                else if (Rows != null && Rows.Count > 0 &&
                    Rows.All(rowItm => rowItm.IsEditable == false))
                    return _DisabledColor;
                else
                    return _Style.TitleColor;
            } 
        }

        /// <summary>
        /// While focused, the value uses FocusedTitleColor, so the title and value share one
        /// colour.
        /// </summary>
        public MNColor ValueColor { get { return IsFocused ? _Style.FocusedTitleColor : _Style.ValueColor; } }

        public Boolean IsFocused 
        {
            get { return this._IsFocused; }
            set
            {
                // Assigning the current value records nothing, so _Changes lists only real
                // transitions.
                if (value != _IsFocused)
                {
                    _IsFocused = value;
                    StorePropertyChange(CardItemGroupRowProperty.IsFocused);
                }
            }
        }

        public Boolean IsVisible { get; private set; }

        /// <summary>
        /// Only null falls back to Definition.Title. An empty string passed as title is kept and
        /// shown as empty.
        /// </summary>
        public String Title { get { return _Title == null ? Definition.Title : _Title; } }

        public Boolean IsBarcodeImageVisible 
        { 
            get 
            {
                // The barcode image shows only when the group is collapsed and visible, and
                // IsBarcodeFocused is set to true or false. Null hides it.
                return Definition.IsExpanded == false && IsVisible && 
                    this.IsBarcodeFocused.HasValue;
            } 
        }

        public String BarcodeImageNameOrPath 
        { 
            get 
            {
                // Null gives no image, true gives the focused path and false gives the not-focused
                // path.
                return this.IsBarcodeFocused.HasValue ?
                    this.IsBarcodeFocused.Value ? this._FocusedBarcodeImageNameOrPath : this._NotFocusedBarcodeImageNameOrPath :
                    null;
            } 
        }

        public Boolean? IsBarcodeFocused 
        { 
            get { return this._IsBarcodeFocused; }
            set
            {
                // This is a nullable comparison, so going from null to false counts as a change
                // and is recorded.
                if (this._IsBarcodeFocused != value)
                {
                    this._IsBarcodeFocused = value;
                    this.StorePropertyChange(CardItemGroupRowProperty.IsBarcodeFocused);
                }
            }
        }

        public String ExpandedImagePath
        {
            // A collapsed group shows the expand-more image and an expanded one shows the
            // expand-less image.
            get { return Definition.IsExpanded == false ? _ExpandMoreImagePath : _ExpandLessImagePath; }
        }

        /// <summary>
        /// Visibility is taken from definition.IsVisible. The other constructor lets the caller
        /// override it.
        /// </summary>
        public CardItemGroupRow(CardItemGroupDefinition definition,
                                Dictionary<String, List<CardItemGroupRowProperty>> changes,
                                CardItemGroupRowStyle style,
                                Boolean isFocused,
                                String title,
                                String value,
                                Boolean? isBarcodeFocused,
								String focusedBarcodeImageNameOrPath,
								String notFocusedBarcodeImageNameOrPath,
                                String expandLessImagePath,
                                String expandMoreImagePath,
                                MNColor disabledColor)
            : this(definition, definition.IsVisible, changes, style, isFocused, title, value, isBarcodeFocused, focusedBarcodeImageNameOrPath, notFocusedBarcodeImageNameOrPath, expandLessImagePath, expandMoreImagePath, disabledColor)
        {
        }

        public CardItemGroupRow(CardItemGroupDefinition definition,
                                Boolean isVisible,
                                Dictionary<String, List<CardItemGroupRowProperty>> changes,
                                CardItemGroupRowStyle style,
                                Boolean isFocused,
                                String title,
                                String value,
                                Boolean? isBarcodeFocused,
								String focusedBarcodeImageNameOrPath,
								String notFocusedBarcodeImageNameOrPath,
                                String expandLessImagePath,
                                String expandMoreImagePath,
                                MNColor disabledColor)
        {
            this._Changes = changes;
            this.Definition = definition;
			this.IsVisible = isVisible;
            this._Style = style;
            this._IsFocused = isFocused;
            this._Title = title;
            this.Value = value;
            this._NotFocusedBarcodeImageNameOrPath = notFocusedBarcodeImageNameOrPath;
            this._FocusedBarcodeImageNameOrPath = focusedBarcodeImageNameOrPath;
            this._IsBarcodeFocused = isBarcodeFocused;
            this._ExpandLessImagePath = expandLessImagePath;
            this._ExpandMoreImagePath = expandMoreImagePath;
            this._DisabledColor = disabledColor;
            // Rows always starts as an empty list, and the caller fills it afterwards.
            this.Rows = new List<CardItemRow>();
        }

        /// <summary>
        /// The first change for a group creates its list in the shared dictionary. Later changes
        /// skip properties already listed. For example, toggling IsFocused true and then false
        /// stores IsFocused once, leaving a list of [IsFocused].
        /// </summary>
        private void StorePropertyChange(CardItemGroupRowProperty changedProperty)
        {
            List<CardItemGroupRowProperty> changes;
            if (this._Changes.TryGetValue(this.Definition.Id, out changes) == false)
            {
                changes = new List<CardItemGroupRowProperty>();
                this._Changes[this.Definition.Id] = changes;
            }
            else if (changes.Any(cp => cp == changedProperty))
                return;

            changes.Add(changedProperty);
        }

        public override string ToString()
        {
            var res = new StringBuilder();

            // "=" marks an expanded group and "-" a collapsed one. A hidden group prints "= Hidden
            // Rows: " without its title. Rows follow, joined by " | ".
            if (IsVisible)
                res.AppendFormat("{0} \"{1}\" Rows: ", Definition.IsExpanded ? "=" : "-", Title);
            else
                res.Append("= Hidden Rows: ");

            for (int i = 0; i < Rows.Count; i++)
            {
                var row = Rows[i];
                if (i > 0) res.Append(" | ");
                res.Append(row.ToString());
            }
            return res.ToString();
        }

        /// <summary>
        /// This only empties the list and keeps the Rows reference. The null check is there because
        /// Rows has a public setter.
        /// </summary>
        public void Destoy()
        {
            if (Rows != null)
                Rows.Clear();
        }
    }
}
