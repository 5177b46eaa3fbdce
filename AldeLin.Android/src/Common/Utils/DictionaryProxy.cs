/*--------------------------------------------------------------------*/
using System.Xml.Serialization;
using System.Collections.Generic;
using AldeLin.Utils;
/*--------------------------------------------------------------------*/
namespace AldeLin.Common.Utils
{
/*--------------------------------------------------------------------*/
public class DictionaryProxy<K,V>
{
/*--------------------------------------------------------------------*/
[XmlIgnore]
public IDictionary<K,V> Original { get; set; }

/// <summary>
/// KeysAndValues is what gets serialized in place of Original, which is marked XmlIgnore. The
/// getter copies Original into a new array of KeyValuePairs, and the setter rebuilds Original from
/// such an array.
/// </summary>
[XmlElement]
public KeyValuePairs <K,V>[] KeysAndValues
{
    get
    {
        if (Original == null)
        {
            // When there is no dictionary, the getter returns an empty array instead of null, so
            // ToDictionary and the serializer can still loop over it.
            return new KeyValuePairs<K,V>[0];
        }
        // The array is sized from Count and filled in the dictionary's enumeration order, with
        // index advancing once per entry.
        var list = new KeyValuePairs <K,V>[Original.Count];
        var index = 0;
        foreach (var keyValuePair in Original)
        {
            var newKeyValue = new KeyValuePairs <K,V> (keyValuePair.Key, keyValuePair.Value);
            list[index] = newKeyValue;
            ++index;
        }
        return list;
    }
    set
    {
        // A null array is ignored, and Original keeps whatever it held.
        if (value == null)
        {
            return;
        }
        if (Original == null)
        {
            Original = new Dictionary <K,V> ();
        }
        // The setter clears Original before refilling it, so old entries are replaced rather than
        // merged. If Original came through the constructor, that same instance is emptied. With a
        // Dictionary, a duplicate key in the array makes Add throw, and only the entries added
        // before it remain.
        Original.Clear();
        for (var index = 0; index < value.Length; ++index)
        {
            Original.Add (value[index].Key, value[index].Value);
        }
    }
}

public DictionaryProxy (IDictionary<K,V> original)
{
    this.Original = original;
}

/// <summary>
/// XmlSerializer needs this parameterless constructor. Original stays null until the KeysAndValues
/// setter runs.
/// </summary>
public DictionaryProxy()
{
}

/// <summary>
/// The result is built from KeysAndValues, so it is a new Dictionary that does not share storage
/// with Original. It is empty when Original is null.
/// </summary>
public Dictionary <K,V> ToDictionary()
{
    var dic = new Dictionary <K,V> ();
    foreach (var keyvalue in KeysAndValues)
    {
        dic.Add (keyvalue.Key, keyvalue.Value);
    }
    return dic;
}
/*--------------------------------------------------------------------*/
}
/*--------------------------------------------------------------------*/
}
/*--------------------------------------------------------------------*/
