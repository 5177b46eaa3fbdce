/*
 * Lets XmlSerializer handle a dictionary. Original is skipped by the serializer, and KeysAndValues
 * turns it into an array of pairs on read and rebuilds it from an array on write.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using AldeLin.Utils;

namespace AldeLin.Common.Utils
{
	public class DictionaryProxy<K, V>
	{
		public DictionaryProxy(IDictionary<K, V> original)
		{
			Original = original;
		}

		public DictionaryProxy()
		{
		}

		[XmlIgnore]
		public IDictionary<K, V> Original { get; set; }

		[XmlElement]
		public KeyValuePairs<K, V>[] KeysAndValues
		{
			get
			{
				if (Original == null) return new KeyValuePairs<K, V>[0];
				var result = new KeyValuePairs<K, V>[Original.Count];
			    int i = 0;
				foreach (var keyAndValue in Original)
				{
				    var tempKeyAndValue = new KeyValuePairs<K, V>(keyAndValue.Key, keyAndValue.Value);
					result[i] = tempKeyAndValue;
					i++;
				}
				return result;
			}
			// A null array leaves Original untouched. Otherwise any existing entries are cleared
			// first, and a duplicate key in the array makes Add throw.
			set
			{
				if (value == null) return;
				if (Original == null) Original = new Dictionary<K, V>();
                Original.Clear();
				for (int i = 0; i < value.Length; i++)
				{
					Original.Add(value[i].Key, value[i].Value);
				}
			}
		}

		/// <summary>
		/// Builds a new dictionary from a fresh pair array, so adding or removing entries in the
		/// result leaves Original unchanged.
		/// </summary>
		public Dictionary<K, V> ToDictionary()
		{
			var result = new Dictionary<K, V>();
			foreach (var keyAndValue in KeysAndValues)
			{
				result.Add(keyAndValue.Key, keyAndValue.Value);
			}
			return result;
		}
	}
}
