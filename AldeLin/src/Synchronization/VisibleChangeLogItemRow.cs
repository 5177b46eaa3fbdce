/*
 * Represents one row of the visible change log list and records which of its displayed properties
 * changed. The setters for first line, second line, error text, status and the error-or-warning
 * flag store a value only when it differs. They then note the property in a dictionary passed in
 * by the caller, keyed by the row's Index. A status change also replaces IconPath from the
 * status-to-image map and notes that too. The constructor sets the backing fields directly, so
 * initial values are never recorded as changes.
 */
using System.Collections.Generic;
using System.Linq;
using AldeLin.Offline;

namespace AldeLin.Synchronization
{
    public class VisibleChangeLogItemRow
    {
        /// <summary>
        /// Passed in by the caller. It maps a row index to the properties changed on that row.
        /// </summary>
        private Dictionary<int, List<ChangeLogItemRowProperty>> _Changes;
        /// <summary>
        /// Public field used as the key into the change dictionary. Changing it sends later records
        /// to the new key and leaves earlier ones under the old key.
        /// </summary>
        public int Index;

        public int Id { get; private set; }

        private string _FirstLine;
        public string FirstLine
        {
            get
            { 
                return _FirstLine; 
            }
            set
            {
                // Strings compare by value, so assigning an equal string records nothing.
                if (value != _FirstLine) {
                    _FirstLine = value;
                    StorePropertyChange(ChangeLogItemRowProperty.FirstLine);
                }
            } 
        }
 
        private string _SecondLine;
        public string SecondLine
        {
            get
            {
                return _SecondLine;
            }
            set
            {
                if (value != _SecondLine)
                {
                    _SecondLine = value;
                    StorePropertyChange(ChangeLogItemRowProperty.SecondLine);
                }
            }
        }
        
        private string _ErrorText;
        public string ErrorText
        {
            get
            {
                return _ErrorText;
            }
            set
            {
                if (value != _ErrorText)
                {
                    _ErrorText = value;
                    StorePropertyChange(ChangeLogItemRowProperty.ErrorText);
                }
            }
        }

        public string IconPath { get; private set; }

        private CLStatus _Status;
        public CLStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // On a real change, both Status and IconPath are recorded. The new status must be
                // a key in the image map, or the indexer throws KeyNotFoundException.
                if (value != _Status)
                {
                    _Status = value;
                    StorePropertyChange(ChangeLogItemRowProperty.Status);
                    IconPath = _StatusImagePathes[_Status];
                    StorePropertyChange(ChangeLogItemRowProperty.IconPath);
                }

            }
        }

        private bool _IsErrorOrWarning;
        public bool IsErrorOrWarning
        {
            get
            {
                return _IsErrorOrWarning;
            }
            set
            {
                if (value != _IsErrorOrWarning)
                {
                    _IsErrorOrWarning = value;
                    StorePropertyChange(ChangeLogItemRowProperty.IsErrorOrWarning);
                }
            }
        }
        /// <summary>
        /// IsForRevert is a plain property, so changing it records nothing.
        /// </summary>
        public bool IsForRevert { get; set; }
        private Dictionary<CLStatus, string> _StatusImagePathes;

        public VisibleChangeLogItemRow(int index, int id, string firstLine, string secondLine, string errorText, CLStatus status,
            bool isErrorOrWarning, bool isForRevert, Dictionary<int, List<ChangeLogItemRowProperty>> changes, Dictionary<CLStatus, string>
            statusImagePathes)
        {
            _Changes = changes;
            Index = index;
            Id = id;
            _FirstLine = firstLine;
            _SecondLine = secondLine;
            _ErrorText = errorText;
            _Status = status;
            IsForRevert = isForRevert;
            _IsErrorOrWarning = isErrorOrWarning;
            _StatusImagePathes = statusImagePathes;
            // The initial status must also be a key in the map.
            IconPath = _StatusImagePathes[_Status];
        }

        private void StorePropertyChange(ChangeLogItemRowProperty changedProperty)
        {
            List<ChangeLogItemRowProperty> changedIds;
            // Example: editing FirstLine twice on row 3 leaves _Changes[3] holding FirstLine once.
            // A later Status change then appends Status and IconPath.
            if (!_Changes.TryGetValue(Index, out changedIds))
            {
                changedIds = new List<ChangeLogItemRowProperty>();
                _Changes[Index] = changedIds;
            }
            else if (changedIds.Any(cp => cp == changedProperty))
            {
                return;
            }
            changedIds.Add(changedProperty);
        }
    }
}
