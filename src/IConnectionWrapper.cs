/*
 * Disposable object that exposes a SqlConnection through a read-only property.
 */
namespace PQIWS_API
{
	using System;
	using System.Data.SqlClient;

	public interface IConnectionWrapper : IDisposable
	{
		SqlConnection Connection { get; }
	}
}
