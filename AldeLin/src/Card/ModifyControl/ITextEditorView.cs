/*
 * Text editor tied to a Field, with a barcode option, a read-only flag and a validation predicate.
 */
using AldeLin.Model.Configuration;
using System;

namespace AldeLin.Card.ModifyControl
{
    public interface ITextEditorView : IViewBase
    {
        string Text { get; set; }

        void Init(string text, bool barcodingEnabled, Field field, bool isReadOnly, Func<string, bool> validate, string barcodeImagePath);
    }
}
