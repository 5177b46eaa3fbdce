namespace AldeLin.Database
{
	using System;
	using System.Text;
	using System.Data.SqlServerCe;
	using System.Data;

	/// <summary>
	/// Interface as wrapper for SqlCeDataReader
	/// </summary>
	public interface ISQLDataReader : IDisposable
	{

		/// <summary>
		/// Advances the <see cref="T:ISQLDataReader"/> to the next record.
		/// </summary>
		/// <returns></returns>
		bool Read();

		/// <summary>
		/// Gets the <see cref="System.Object"/> at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		object this[int index] { get; }

		/// <summary>
		/// Gets the <see cref="System.Object"/> with the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		object this[string name] { get; }

		/// <summary>
		/// Gets the System.Int32 value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		int GetInt32(int ordinal);

		/// <summary>
		/// Gets the System.Data.SqlDbType.DateTime value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		DateTime GetDateTime(int ordinal);

		/// <summary>
		/// Gets the System.String value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		string GetString(int ordinal);

		/// <summary>
		/// Gets the System.Int64 value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		long GetInt64(int ordinal);

		/// <summary>
		/// Gets the System.Boolean value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		bool GetBoolean(int ordinal);

		/// <summary>
		/// Gets the System.Double value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		double GetDouble(int ordinal);

		/// <summary>
		/// Gets the GUID value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		Guid GetGuid(int ordinal);

		/// <summary>
		/// Gets a value indicating whether the column contains non-existent or missing values.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		bool IsDBNull(int ordinal);
	}

	/// <summary>
	/// Wrapper class for a SqlCeDataReader
	/// </summary>
	internal abstract class SQLDataReaderBase<T> : ISQLDataReader
		where T : IDataReader, IDataRecord
	{
		/// <summary>
		/// True instance of the class that this class wraps as instance member.
		/// </summary>
		private T _RealInstance;

		/// <summary>
		/// Gets the real instance of the instance this class is wraps.
		/// </summary>
		/// <value>The real instance.</value>
		public T RealInstance
		{
			get { return _RealInstance; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SQLDataReaderBase"/> class.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public SQLDataReaderBase(T reader)
		{
			// There is no null check. A null reader is accepted here and fails only at the first
			// member call.
			_RealInstance = reader;
		}


		#region Public Methods


		/// <summary>
		/// Advances the <see cref="T:SQLDataReader"/> to the next record.
		/// </summary>
		/// <returns></returns>
		public bool Read()
		{
			// Returns false once past the last row. The indexers and typed getters are valid only
			// after a call that returned true.
			return RealInstance.Read();
		}

		/// <summary>
		/// Gets the <see cref="System.Object"/> at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		public object this[int index]
		{
			// Zero-based column ordinal. A value outside the column range makes the wrapped reader
			// throw.
			get { return RealInstance[index]; }
		}

		/// <summary>
		/// Gets the <see cref="System.Object"/> with the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		public object this[string name]
		{
			// A NULL column comes back as DBNull.Value rather than null, so callers compare
			// against DBNull.Value.
			get { return RealInstance[name]; }
		}

		/// <summary>
		/// Gets the System.Int32 value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		public int GetInt32(int ordinal)
		{
			// The typed getters do not convert between types or map NULL to a default. Check
			// IsDBNull first on nullable columns.
			return RealInstance.GetInt32( ordinal );
		}

		/// <summary>
		/// Gets the System.Data.SqlDbType.DateTime value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		public DateTime GetDateTime(int ordinal)
		{
			return RealInstance.GetDateTime( ordinal );
		}

		/// <summary>
		/// Gets the System.String value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		public string GetString(int ordinal)
		{
			return RealInstance.GetString( ordinal );
		}

		/// <summary>
		/// Gets the System.Int64 value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		public long GetInt64(int ordinal)
		{
			return RealInstance.GetInt64( ordinal );
		}

		/// <summary>
		/// Gets the System.Boolean value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		public bool GetBoolean(int ordinal)
		{
			return RealInstance.GetBoolean( ordinal );
		}

		/// <summary>
		/// Gets the System.Double value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		public double GetDouble(int ordinal)
		{
			return RealInstance.GetDouble( ordinal );
		}

		/// <summary>
		/// Gets the GUID value of the specified field.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		public Guid GetGuid(int ordinal)
		{
			return RealInstance.GetGuid( ordinal );
		}

		/// <summary>
		/// Gets a value indicating whether the column contains non-existent or missing values.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns></returns>
		public bool IsDBNull(int ordinal)
		{
			// This is the only member that tells a NULL column apart without reading its value.
			return RealInstance.IsDBNull( ordinal );
		}

		/// <summary>
		/// Closes the wrapped reader.
		/// </summary>
		public void Dispose()
		{
			RealInstance.Dispose();
		}

		#endregion Public Methods
	}

	/// <summary>
	/// Wrapper class for a SqlCeDataReader
	/// </summary>
	internal class SQLDataReader : SQLDataReaderBase<SqlCeDataReader>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:SQLDataReader"/> class.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public SQLDataReader(SqlCeDataReader reader)
			: base( reader )
		{
		}
	}
}
