/*
 * Keeps the first-line, second-line and grid text formats of a list item, and exposes all of them
 * as one list that is built once on first access.
 */
using AldeLin.Model;
using System;
using System.Collections.Generic;

namespace AldeLin.Model.Configuration
{
    public class TextFormats
    {
        public string FirstLine { get; set; }
        public string SecondLine { get; set; }
        public string[,] ListItemGridTexts { get; set; }

        private IList<string> _All;
        public IList<string> All
        {
            get
            {
                // Cached after the first read, so later changes to the properties are not
                // reflected. The two line formats are always added, even when null or equal to
                // each other. Grid cells are added only if the list does not yet contain them.
                // Example: "A", "B" and grid [["A","C"],["C",null]] give A, B, C, null.
                if (_All == null)
                {
                    _All = new List<string>();
                    _All.Add(FirstLine);
                    _All.Add(SecondLine);
                    if (ListItemGridTexts != null)
                    {
                        int upperBound0 = ListItemGridTexts.GetUpperBound(0);
                        int upperBound1 = ListItemGridTexts.GetUpperBound(1);
                        for (int row = ListItemGridTexts.GetLowerBound(0); row <= upperBound0; row++)
                        { //rows
                            for (int column = ListItemGridTexts.GetLowerBound(1); column <= upperBound1; column++)
                            { //column
                                String containerFormat = ListItemGridTexts[row, column];
                                if (!_All.Contains(containerFormat))
                                {
                                    _All.Add(containerFormat);
                                }
                            }
                        }
                    }
                }
                return _All;
            }
        }
    }
}
