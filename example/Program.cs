/*
 * Runs one statement from the command line: it builds a connection from the first argument and
 * attaches a licence only when four arguments are given. A statement that starts with select
 * prints each row tab-separated; any other statement prints its affected-row count. It returns 2
 * for a wrong argument count, 1 after printing the message of any exception, and 0 on success.
 */
using System;
using Dallerex.DesktopSqlCe;

namespace Example
{
	/// <summary>
	/// Runs one SQL statement on a device database:
	/// Example.exe connection-string statement [licence-user licence-key]
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2 && args.Length != 4)
			{
				Console.WriteLine("usage: Example.exe connection-string statement [licence-user licence-key]");
				return 2;
			}

			try
			{
				SqlCeConnection connection = new SqlCeConnection(args[0]);
				if (args.Length == 4)
					connection.License = new License(args[2], args[3]);
				connection.Open();

				SqlCeCommand command = new SqlCeCommand(args[1], connection);
				// Leading spaces and case are ignored, so "  SELECT" also takes the reader path.
				if (args[1].TrimStart().ToLower().StartsWith("select"))
				{
					using (SqlCeDataReader reader = command.ExecuteReader())
					{
						// The array is sized once from FieldCount and refilled for each row.
						object[] values = new object[reader.FieldCount];
						while (reader.Read())
						{
							reader.GetValues(values);
							Console.WriteLine(string.Join("\t", values));
						}
					}
				}
				else
					Console.WriteLine(command.ExecuteNonQuery() + " rows affected.");

				connection.Close();
				return 0;
			}
			catch (Exception exc)
			{
				Console.WriteLine(exc.Message);
				return 1;
			}
		}
	}
}
