/*
 * Backs a single-field text editor: Init copies a field's settings into bindable properties,
 * choosing the keyboard input scope, multi-line mode and barcode support from the field type and
 * mobile type. Every Text assignment reruns the supplied validator, which drives IsError. This
 * holds whether the text is typed, set by Init or comes from a barcode scan. The barcode command
 * starts a camera scan only in camera mode. Destroy notifies OnDestroy subscribers once and
 * releases the command and the validator.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.Utils.Modal;
using System.Windows.Input;
using AldeLin.Shortcut;
using AldeLin.Common.ViewModelController;


namespace AldeLin.Card.ModifyControl
{
    public class TextEditorViewModel : MNViewModelBase, ITextEditorView, IShiftEnterShortcutHandling
    {
        public event Action OnDestroy;

        #region att

        /// <summary>
        /// Predicate supplied through Init; a false result marks the current text as an error.
        /// </summary>
        Func<string, bool> _Validate;

        private string _Text;
        private bool _IsError;
        private int _DataLength;

        private bool _IsReadOnly;
        #endregion att

        #region prop
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
                // Notification and validation run on every assignment, even when the value is
                // unchanged.
                RaisePropertyChanged(nameof(Text));
                Validate(_Text);
            }
        }

        public bool IsError
        {
            get
            {
                return _IsError;
            }
            set
            {
                // Change notification fires only when the flag actually flips.
                if (_IsError != value)
                {
                    _IsError = value;
                    RaisePropertyChanged(nameof(IsError));
                }
            }
        }

        public int DataLength
        {
            get
            {
                return _DataLength;
            }
            set
            {
                _DataLength = value;
                RaisePropertyChanged(nameof(DataLength));
            }
        }

        public double TextMinWidht
        {
            get
            {
                // On UWP phones the width follows the screen, capped at 376. With a 360-wide
                // screen this gives 270 when barcode scanning is on and 336 otherwise.
                if (IsUWPApp && IsPhone)
                {
                    if (IsBarcode)
                        return Math.Min(ScreenWidth - 90, 376d);

                    return Math.Min(ScreenWidth - 24, 376d);
                }
                return 376d;
            }
        }

        public double MinWidht
        {
            get
            {
                // Adds 24 units to the text width, so off UWP phones the editor is 400 wide.
                return TextMinWidht + 24;
            }
        }

        public bool IsBarcode
        {
            get;
            private set;
        }

        public MNInputScope InputScope
        {
            get;
            private set;
        }

        public bool IsMultiLine
        {
            get;
            private set;
        }

        public bool IsReadOnly
        {
            get
            {
                return _IsReadOnly;
            }
            set
            {
                _IsReadOnly = value;
                RaisePropertyChanged(nameof(IsReadOnly));
            }
        }

        public bool IsShiftEnterShortcutUsed
        {
            get
            {
                // The Shift+Enter shortcut is claimed only when the editor is multi-line.
                return IsMultiLine;
            }
        }

        public string BarcodeImagePath { get; private set; }
        #endregion prop

        #region InitFunction
        public void Init(string text, bool barcodingEnabled, Field field, bool isReadOnly, Func<string, bool> validate, string barcodeImagePath)
        {
            // The validator must be stored before Text is assigned, because the Text setter
            // immediately calls it.
            _Validate = validate;

            Text = text;
            DataLength = field.DataLength;
            IsBarcode = barcodingEnabled;

            SetInputScope(field.Type, field.MobileType);

            // With shortcuts on, only Code fields whose mobile type is MultilineText get several
            // lines; with shortcuts off, every Code field does.
            if (ShortcutHelper.IsAnyShortcutEnabled)
            {
                IsMultiLine = (field.Type == FieldType.Code && field.MobileType == MobileType.MultilineText);
            }
            else
            {
                IsMultiLine = (field.Type == FieldType.Code);
            }
            BarcodeButtonCommand = new RelayCommand<CardItemRow>(OnBarcodeButtonCommand);
            IsReadOnly = isReadOnly;

            BarcodeImagePath = barcodeImagePath;
        }

        /// <summary>
        /// Decimal maps to NumberFloat and Integer to NumberInteger. Code maps to Email for Email,
        /// to Telephone for PhoneNumber or Codebox, and to Text otherwise. Every other field type
        /// gets Text.
        /// </summary>
        void SetInputScope(FieldType fieldType, MobileType mobileType)
        {
            if (fieldType == FieldType.Decimal)
            {
                InputScope = MNInputScope.NumberFloat;
            }
            else if (fieldType == FieldType.Integer)
            {
                InputScope = MNInputScope.NumberInteger;
            }
            else if (fieldType == FieldType.Code)
            {
                if (mobileType == MobileType.Alpha)
                {
                    InputScope = MNInputScope.Text;
                }
                else if (mobileType == MobileType.Email)
                {
                    InputScope = MNInputScope.Email;
                }
                else if (mobileType == MobileType.PhoneNumber || mobileType == MobileType.Codebox)
                {
                    InputScope = MNInputScope.Telephone;
                }
                else
                {
                    InputScope = MNInputScope.Text;
                }
            }
            else
            {
                InputScope = MNInputScope.Text;
            }
        }
        #endregion InitFunction

        #region BarcodeButton

        public RelayCommand<CardItemRow> BarcodeButtonCommand { get; set; }
        private void OnBarcodeButtonCommand(CardItemRow row)
        {
            // Outside camera mode the command does nothing; the scan is started with this view
            // model as its target.
            if (BarcodeManager.IsCameraMode)
            {
                BarcodeManager.CameraReaderInstance.StartCameraScan(this);
            }
        }
        #endregion BarcodeButton

        #region BarcodeScanned
        void OnBarcodeScanned(string barcode)
        {
            // A null or empty scan leaves the current text untouched; a real code goes through the
            // Text setter and is validated.
            if (String.IsNullOrEmpty(barcode))
                return;
            Text = barcode;
        }
        #endregion BarcodeScanned

        private void Validate(string value)
        {
            IsError = !_Validate(value);
        }

        public override bool HandleAcceptButton()
        {
            // Returns true only when shortcuts are enabled and the editor is not multi-line.
            return ShortcutHelper.IsAnyShortcutEnabled && !IsMultiLine;
        }

        public override bool ShouldResizeByKeyboard
        {
            get
            {
                return true;
            }
        }

        #region Destroy
        public override void Destroy()
        {
            base.Destroy();
            // Subscribers run once; clearing the event afterwards stops a second Destroy from
            // calling them again.
            if (OnDestroy != null)
                OnDestroy();
            OnDestroy = null;
            BarcodeButtonCommand = null;
            _Validate = null;
        }
        #endregion Destroy
    }
}
