/*
 * Reads a JSON document from a stream one character at a time and builds nested dictionaries,
 * keeping every simple value as its text. ParseObject runs a state machine over one object level
 * and calls itself for nested objects and for the objects inside arrays. A search path of
 * JsonPathItem steps narrows what it keeps and lets it stop as soon as the searched key's value is
 * stored. GetValue and GetObject first parse with the path through Read, then walk the same path
 * over the result with FindObject to pick out the value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AldeLin.Utils
{
    internal class JsonStringParser
    {
        /// <summary>
        /// States of ParseObject within one object level: Needed states wait for the next token,
        /// Reading states collect characters, and Ready states wait for a separator or a closing
        /// character.
        /// </summary>
        private enum ProcessingState
        {
            NameNeeded,
            NameReading,
            NameReady,
            ValueNeeded,
            /// <summary>
            /// Inside a quoted value; whitespace, colons, commas, braces and brackets here are kept
            /// as text.
            /// </summary>
            ValueReadingSimpleText,
            /// <summary>
            /// Inside an unquoted value such as 42, true or null; whitespace, a comma or a closing
            /// brace ends it.
            /// </summary>
            ValueReadingSimpleNoText,
            ValueReadingObject,
            ValueReady,
            /// <summary>
            /// After '[' and before any element, where ']' closes an empty array.
            /// </summary>
            ValueReadingArrayFirstObjectNeeded,
            /// <summary>
            /// After a comma in an array; only '{' may follow, and ']' here throws.
            /// </summary>
            ValueReadingArrayObjectNeeded,
            ValueReadingArrayObject,
            ValueReadingArrayObjectReady
        }


        /// <summary>
        /// Skips leading whitespace up to the first '{' and parses that object. Any other leading
        /// character throws, and a stream holding only whitespace returns null. Characters after
        /// the parsed object are not read.
        /// </summary>
        public static Dictionary<string, object> Read(StreamReader reader, IList<JsonPathItem> searchPathItems)
        {
            int charIndex = -1;
            while (!reader.EndOfStream)
            {
                char currentChar = (char)reader.Read();
                charIndex++;
                if (currentChar == '{')
                {
                    return ParseObject(reader, charIndex, 1, searchPathItems);
                }
                else if (currentChar != ' ' && currentChar != '\r' && currentChar != '\n' && currentChar != '\t')
                {
                    //invalid char
                    ThrowException(charIndex, currentChar);
                }
            }
            return null;
        }

        /// <summary>
        /// Parses with the path so that unsearched simple values and arrays are dropped, then walks
        /// the same path over the result. The value found is cast to string, which throws if the
        /// path ends on an object or an array.
        /// </summary>
        public static string GetValue(StreamReader reader, IList<JsonPathItem> searchPathItems)
        {
            object result = FindObject(Read(reader, searchPathItems), searchPathItems);
            if (result != null)
                return (string)result;

            return null;
        }

        /// <summary>
        /// Same as GetValue, but the value found must be an object; a string there makes the cast
        /// throw.
        /// </summary>
        public static Dictionary<string, object> GetObject(StreamReader reader, IList<JsonPathItem> searchPathItems)
        {
            object result = FindObject(Read(reader, searchPathItems), searchPathItems);
            if (result != null)
                return (Dictionary<string, object>)result;

            return null;
        }

        /// <summary>
        /// Walks the path one step per call. A missing key gives null and the last step returns its
        /// value. A Value step returns at once even if steps remain, an Object step descends into
        /// the dictionary, and any other step descends into the first element of an array. For
        /// example, with orders as an array step followed by id, {"orders":[{"id":"7"},{"id":"8"}]}
        /// gives "7".
        /// </summary>
        static object FindObject(Dictionary<string, object> res, IList<JsonPathItem> searchPathItems)
        {
            var currentSearchPathItem = searchPathItems.First();
            object value;
            if (!res.TryGetValue(currentSearchPathItem.Name, out value))
                return null;

            var subSearchPathItems = searchPathItems.Skip(1).ToList();

            if (subSearchPathItems.Count == 0)
                return value;

            if (currentSearchPathItem.Type == JsonPathItemType.Value)
                return value;

            if (currentSearchPathItem.Type == JsonPathItemType.Object)
                return FindObject(value as Dictionary<string, object>, subSearchPathItems);

            //array
            var arrayValue = value as List<Dictionary<string, object>>;
            if (arrayValue == null)
                return null;
            var values = arrayValue.FirstOrDefault();
            if (values == null)
                return null;
            return FindObject(values, subSearchPathItems);
        }

        /// <summary>
        /// Parses one object level, starting just after its '{'. It returns when its closing '}' is
        /// read, at end of stream, or, when a path is given, right after the searched key's value
        /// is stored. Values are stored as text without quotes, so 42 becomes "42" and null becomes
        /// "null". Arrays become lists of dictionaries, and a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, object> ParseObject(StreamReader reader, int charIndex, int level, IList<JsonPathItem> searchPathItems)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            ProcessingState processingState = ProcessingState.NameNeeded;
            bool escapeNextChar = false;
            string currentName = "";
            StringBuilder currentValue = new StringBuilder();
            List<Dictionary<string, object>> values = null;

            //search path settings
            var searchPathItem = searchPathItems == null ?
                                        null :
                                        searchPathItems.FirstOrDefault();
            var subSearchPathItems = searchPathItems == null ?
                                        null :
                                        searchPathItems.Skip(1).ToList();
            // notSearchedValue drops the current key's simple value or array; breakAfterValue
            // makes this level return as soon as the current key's value is stored. Both are set
            // when a name closes.
            bool notSearchedValue = false;
            bool breakAfterValue = false;

            while (!reader.EndOfStream)
            {
                char currentChar = (char)reader.Read();
                charIndex++;
                // A backslash is never stored. It only marks the next character, and a quote in a
                // name or quoted value is the only character it changes; a backslash followed by n
                // is stored as a plain n.
                if (currentChar == '\\')
                {
                    //next char will be escaped
                    escapeNextChar = true;
                    continue;
                }

                try
                {
                    // Whitespace ends an unquoted value. Inside a name or quoted value it is kept,
                    // and anywhere else it is skipped because AppendNameOrValue returns false and
                    // no exception follows.
                    if (currentChar == ' ' || currentChar == '\r' || currentChar == '\n' || currentChar == '\t')
                    {
                        if (processingState == ProcessingState.ValueReadingSimpleNoText)
                        {
                            if (!notSearchedValue)
                            {
                                AddValue(result, currentName, currentValue);
                                if (breakAfterValue)
                                    return result;
                            }
                            processingState = ProcessingState.ValueReady;
                        }
                        else
                            AppendNameOrValue(processingState, ref currentName, currentValue, currentChar);
                        continue;
                    }
                    else if (currentChar == '"') // Quotation mark
                    {
                        if ((processingState == ProcessingState.NameReading ||
                            processingState == ProcessingState.ValueReadingSimpleText) &&
                            escapeNextChar)
                        {
                            //escaped
                            AppendNameOrValue(processingState, ref currentName, currentValue, currentChar);
                            continue;
                        }
                        else if (processingState == ProcessingState.NameNeeded)
                        {
                            processingState = ProcessingState.NameReading;
                            continue;
                        }
                        else if (processingState == ProcessingState.ValueNeeded)
                        {
                            processingState = ProcessingState.ValueReadingSimpleText;
                            continue;
                        }
                        else if (processingState == ProcessingState.NameReading)
                        {
                            // A closed name is checked against the path: with the searched name
                            // id, the key name gets notSearchedValue true and the key id gets
                            // breakAfterValue true. With no path, both stay false.
                            notSearchedValue = searchPathItem != null && searchPathItem.Name != currentName;
                            breakAfterValue = searchPathItem != null && searchPathItem.Name == currentName;
                            processingState = ProcessingState.NameReady;
                            continue;
                        }
                        else if (processingState == ProcessingState.ValueReadingSimpleText)
                        {
                            // A quoted value ends here; name and value are cleared so the
                            // following comma does not store the pair again.
                            processingState = ProcessingState.ValueReady;
                            if (!notSearchedValue)
                            {
                                AddValue(result, currentName, currentValue);
                                if (breakAfterValue)
                                    return result;
                            }
                            currentName = "";
                            currentValue = new StringBuilder();
                            continue;
                        }
                        // A quote anywhere else, such as inside an unquoted value or after a
                        // value, is ignored.
                        continue;
                    }
                    else if (currentChar == ':') //Colon
                    {
                        if (processingState == ProcessingState.NameReady)
                        {
                            processingState = ProcessingState.ValueNeeded;
                            continue;
                        }
                        if (AppendNameOrValue(processingState, ref currentName, currentValue, currentChar)) continue;
                        ThrowException(charIndex, currentChar);
                    }
                    else if (currentChar == ',') // Comma
                    {
                        if (processingState == ProcessingState.ValueReady ||
                            processingState == ProcessingState.ValueReadingSimpleNoText)
                        {
                            // The length check skips a pair already stored and cleared, as after a
                            // quoted value, an object or an array. An unquoted value ended by
                            // whitespace still has its name, so it is stored again here with the
                            // same text.
                            if (currentName.Length > 0 && !notSearchedValue)
                            {
                                AddValue(result, currentName, currentValue);
                                if (breakAfterValue)
                                    return result;
                            }
                            currentName = "";
                            currentValue = new StringBuilder();
                            processingState = ProcessingState.NameNeeded;
                            continue;
                        }
                        else if (processingState == ProcessingState.ValueReadingArrayObjectReady)
                        {
                            //next object
                            processingState = ProcessingState.ValueReadingArrayObjectNeeded;
                            continue;
                        }
                        // A comma where a name is expected, such as right after '{' or after
                        // another comma, throws here.
                        if (AppendNameOrValue(processingState, ref currentName, currentValue, currentChar)) continue;
                        ThrowException(charIndex, currentChar);
                    }
                    else if (currentChar == '{') // Opening Brace
                    {
                        if (processingState == ProcessingState.ValueNeeded)
                        {
                            processingState = ProcessingState.ValueReadingObject;
                            // Nested objects are always stored, even when their name is not the
                            // one searched; only a searched object's contents are filtered by the sub-path.
                            result[currentName] = ParseObject(reader, charIndex, level + 1, notSearchedValue ? null : subSearchPathItems);
                            //ignore current name, object is not compare able
                            if (breakAfterValue)
                                return result;
                            // The nested call has read the object up to and including its closing
                            // brace, so this level continues with the separator after it.
                            processingState = ProcessingState.ValueReady;
                            currentName = "";
                            continue;
                        }
                        else if (processingState == ProcessingState.ValueReadingArrayObjectNeeded ||
                            processingState == ProcessingState.ValueReadingArrayFirstObjectNeeded)
                        {
                            //array object
                            processingState = ProcessingState.ValueReadingArrayObject;
                            // values is set when '[' is seen, and arrays may only hold objects;
                            // '[' anywhere else outside a name or value throws.
                            values.Add(ParseObject(reader, charIndex, level + 1, notSearchedValue ? null : subSearchPathItems));
                            // For a searched array, this level returns after the first element,
                            // storing a one-element list and leaving the rest of the stream
                            // unread; FindObject likewise takes only the first element.
                            if (breakAfterValue)
                            {
                                AddArray(result, currentName, values);
                                return result;
                            }
                            processingState = ProcessingState.ValueReadingArrayObjectReady;
                            continue;
                        }

                        if (AppendNameOrValue(processingState, ref currentName, currentValue, currentChar)) continue;
                        ThrowException(charIndex, currentChar);
                    }
                    else if (currentChar == '}') // Closing Brace
                    {
                        // A closing brace after a quoted value, a nested object, the end of an
                        // array, or where a name is expected ends this level.
                        if (processingState == ProcessingState.NameNeeded ||
                            processingState == ProcessingState.ValueReadingObject ||
                            processingState == ProcessingState.ValueReady)
                        {
                            //finished
                            return result;
                        }
                        else if (processingState == ProcessingState.ValueReadingSimpleNoText)
                        {
                            // An unquoted value ended directly by '}', as in {"n":5}, is stored
                            // before the level returns.
                            if (!notSearchedValue)
                            {
                                AddValue(result, currentName, currentValue);
                                return result;
                            }
                            return result;
                        }
                        if (AppendNameOrValue(processingState, ref currentName, currentValue, currentChar)) continue;
                        ThrowException(charIndex, currentChar);
                    }
                    else if (currentChar == '[') // Opening Brace
                    {
                        // Only a value position may open an array; the list is created here and
                        // filled by each '{' that follows.
                        if (processingState == ProcessingState.ValueNeeded)
                        {
                            //array object
                            processingState = ProcessingState.ValueReadingArrayFirstObjectNeeded;
                            values = new List<Dictionary<string, object>>();
                            continue;
                        }
                        if (AppendNameOrValue(processingState, ref currentName, currentValue, currentChar)) continue;
                        ThrowException(charIndex, currentChar);
                    }
                    else if (currentChar == ']') // Closing Brace
                    {
                        // An empty array, [], closes from the first-element state and is stored as
                        // an empty list.
                        if (processingState == ProcessingState.ValueReadingArrayFirstObjectNeeded ||
                            processingState == ProcessingState.ValueReadingArrayObjectReady)
                        {
                            //finished
                            if (!notSearchedValue)
                            {
                                AddArray(result, currentName, values);
                                if (breakAfterValue)
                                    return result;
                            }
                            processingState = ProcessingState.ValueReady;
                            currentName = "";
                            currentValue = new StringBuilder();
                            continue;
                        }
                        if (AppendNameOrValue(processingState, ref currentName, currentValue, currentChar)) continue;
                        ThrowException(charIndex, currentChar);
                    }
                    // Any other character where a value is expected starts an unquoted value;
                    // outside a name or value, as with an unquoted key, it throws.
                    if (processingState == ProcessingState.ValueNeeded)
                        processingState = ProcessingState.ValueReadingSimpleNoText;
                    if (AppendNameOrValue(processingState, ref currentName, currentValue, currentChar)) continue;
                    ThrowException(charIndex, currentChar);
                }
                finally
                {
                    // Runs after every character except a backslash, including after continue, so
                    // an escape applies only to the character right after the backslash.
                    escapeNextChar = false;
                }
            }

            // A stream that ends before the closing brace returns the pairs stored so far.
            return result;
        }

        /// <summary>
        /// Indexer assignment, so a repeated key overwrites the earlier value.
        /// </summary>
        static void AddValue(Dictionary<string, object> result, string name, StringBuilder value)
        {
            result[name] = (object)value.ToString();
        }

        static void AddArray(Dictionary<string, object> result, string name, IList<Dictionary<string, object>> values)
        {
            result[name] = (object)values;
        }


        /// <summary>
        /// Always throws a plain Exception naming the character and the calling level's position
        /// counter.
        /// </summary>
        private static void ThrowException(int charIndex, char c)
        {
            throw new Exception("invalid char: " + c + ", position = " + charIndex);
        }


        /// <summary>
        /// Adds the character to the name or value being read and returns true. In any other state
        /// it returns false, which callers treat as an invalid character, except for whitespace.
        /// </summary>
        private static bool AppendNameOrValue(ProcessingState processingState, ref string name, StringBuilder value, char currentChar)
        {
            if (processingState == ProcessingState.NameReading)
            {
                name += currentChar;
                return true;
            }
            else if (processingState == ProcessingState.ValueReadingSimpleText ||
                     processingState == ProcessingState.ValueReadingSimpleNoText)
            {
                value.Append(currentChar);
                return true;
            }
            return false;
        }
    }
}
