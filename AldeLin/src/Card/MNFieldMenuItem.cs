/*
 * Extends a menu item with the field it acts on and with a flag, fixed at construction, that
 * ExecuteDirectlyIfStandalone reports. The shorter constructors set the image to null and the flag
 * to false.
 */
using System;
using AldeLin.Model.Configuration;

namespace AldeLin.Card
{
    public class MNFieldMenuItem : MNMenuItem
    {
        private bool _ExecuteDirectlyIfStandalone = false;

        public Field Field { get; private set; }
        public override bool ExecuteDirectlyIfStandalone
        {
            get { return _ExecuteDirectlyIfStandalone; }
        }

        public MNFieldMenuItem(string id, string title, string imageNameOrPath, Field field, bool executeDirectlyIfStandalone)
            : base(id, title, imageNameOrPath)
        {
            this.Field = field;
            _ExecuteDirectlyIfStandalone = executeDirectlyIfStandalone;
        }

        public MNFieldMenuItem(string id, string title, Field field, bool executeDirectlyIfStandalone)
            : this(id, title, null, field, executeDirectlyIfStandalone)
        {}

        public MNFieldMenuItem(string id, string title, Field field)
            : this(id, title, field, false)
        { }

        /// <summary>
        /// Checks image, then Excel, then PDF types and returns a fixed filter string for the first
        /// match, or "-" for any other field.
        /// </summary>
        public String GetFilterTypeByFieldType()
        {
            if (Field.IsImage || Field.IsCacheableImage)
                return "image/#";
            else if (Field.IsExcel || Field.IsCacheableExcel)
                return ".xls##.xlsx";
            else if (Field.IsPDF || Field.IsCacheablePDF)
                return ".pdf";
            else
                return "-";
        }
    }
}
