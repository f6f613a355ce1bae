// Stand-in for the Java DBM client that the 014 proxies stand for (class path sapdbc.jar): the
// "Java" classes behind MaxDbDbmFactory, IDbmSession, DbmCommandException and
// CommunicationException. A session talks to the MaxDB database manager stand-in (stubs/MaxDbServer)
// over TCP on the given host, port from the setting MAXDB_DBM_PORT (default 7210). Each message is
// "<byte count>\n<text>"; the first request names the database; a reply is "OK\n<data>" or
// "ERR\n<code>,<id>: <text>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace JavaSide
{
	public static class DbmClientClasses
	{
		public static readonly IReadOnlyDictionary<string, Type> All = new Dictionary<string, Type>
		{
			["lorsavia.maxdb.dbm.MaxDbDbmFactory"] = typeof(DbmFactory),
			["lorsavia.maxdb.dbm.IMaxDbApiService"] = typeof(DbmFactory),
			["lorsavia.maxdb.dbm.IDbmSession"] = typeof(DbmSession),
			["lorsavia.maxdb.dbm.DbmCommandException"] = typeof(DbmCommandException),
			["lorsavia.maxdb.dbm.CommunicationException"] = typeof(CommunicationException),
		};
	}

	/// <summary>A Java exception.</summary>
	public class Throwable : Exception
	{
		public Throwable(string message) : base(message) { }

		public string getMessage() => Message;

		public override string ToString() => "lorsavia.maxdb.dbm." + GetType().Name + ": " + Message;
	}

	public class DbmCommandException : Throwable
	{
		private readonly int _errorCode;
		private readonly string _errorId;

		public DbmCommandException(int errorCode, string errorId, string message) : base(message)
		{
			_errorCode = errorCode;
			_errorId = errorId;
		}

		public int getErrorCode() => _errorCode;

		public string getErrorID() => _errorId;
	}

	public class CommunicationException : Throwable
	{
		private readonly int _returncode;
		private readonly int _detailErrorCode;

		public CommunicationException(string message, int returncode, int detailErrorCode) : base(message)
		{
			_returncode = returncode;
			_detailErrorCode = detailErrorCode;
		}

		public CommunicationException(string message, int returncode) : this(message, returncode, 0) { }

		public int getReturncode() => _returncode;

		public int getDetailErrorCode() => _detailErrorCode;
	}

	public class DbmFactory
	{
		public DbmSession createDbmSession(string host, string database) => new DbmSession(host, database);
	}

	public class DbmSession
	{
		private readonly TcpClient _client;
		private readonly Stream _stream;

		public DbmSession(string host, string database)
		{
			var port = int.Parse(Environment.GetEnvironmentVariable("MAXDB_DBM_PORT") ?? "7210");
			try
			{
				_client = new TcpClient(host ?? "localhost", port);
				_stream = _client.GetStream();
			}
			catch (SocketException ex)
			{
				throw new CommunicationException($"connect to {host}:{port} failed: {ex.Message}", 1, ex.ErrorCode);
			}
			try
			{
				sendCommand(database);
			}
			catch (DbmCommandException ex)
			{
				_client.Dispose();
				throw new CommunicationException(ex.Message, 1, ex.getErrorCode());
			}
		}

		public string sendCommand(string command)
		{
			string reply;
			try
			{
				Write(_stream, command);
				reply = Read(_stream) ?? throw new IOException("connection closed by the database manager");
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
			{
				throw new CommunicationException(ex.Message, 1);
			}
			var lines = reply.Split('\n', 3);
			if (lines[0] == "OK") return lines.Length > 1 ? reply.Substring(3) : "";
			var error = lines.Length > 1 ? lines[1] : "";
			var comma = error.IndexOf(',');
			var colon = error.IndexOf(':');
			int.TryParse(comma < 0 ? error : error.Substring(0, comma), out var code);
			var id = comma < 0 ? "" : error.Substring(comma + 1, (colon < 0 ? error.Length : colon) - comma - 1);
			throw new DbmCommandException(code, id, error);
		}

		/// <summary>The stand-in server answers each command at once: nothing runs that could be cancelled.</summary>
		public void cancel()
		{
		}

		public void release()
		{
			_client.Dispose();
		}

		public static void Write(Stream stream, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			var header = Encoding.ASCII.GetBytes(bytes.Length + "\n");
			stream.Write(header, 0, header.Length);
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		/// <summary>Null when the stream has ended.</summary>
		public static string Read(Stream stream)
		{
			var length = 0;
			int b;
			while ((b = stream.ReadByte()) != '\n')
			{
				if (b < 0) return null;
				length = length * 10 + (b - '0');
			}
			var bytes = new byte[length];
			stream.ReadExactly(bytes);
			return Encoding.UTF8.GetString(bytes);
		}
	}
}
