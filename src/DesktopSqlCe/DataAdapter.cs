/*
 * Adapts DbDataAdapter to the SqlCe command and event types. The four command properties hide the
 * base ones with SqlCeCommand-typed versions that read and write the same base slots. During an
 * update the base adapter calls CreateRowUpdatingEvent and CreateRowUpdatedEvent, then
 * OnRowUpdating and OnRowUpdated. Those cast the args back to the SqlCe types and invoke the
 * handlers that the custom event accessors keep in the component's Events list.
 */
using System.Data;
using System.Data.Common;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeDataAdapter : DbDataAdapter
	{
		public SqlCeDataAdapter()
			: base()
		{
		}

		public SqlCeDataAdapter(
			SqlCeCommand selectCommand
			)
		{
			base.SelectCommand = selectCommand;
		}

		public SqlCeDataAdapter(
			string strSelect,
			SqlCeConnection connection)
		{
			base.SelectCommand = new SqlCeCommand(strSelect, connection);
		}

		/// <summary>
		/// Builds its own SqlCeConnection from the string, and the adapter reaches it only through
		/// the select command.
		/// </summary>
		public SqlCeDataAdapter(
			string strSelect,
			string strConnection)
		{
			SqlCeConnection conn = new SqlCeConnection(strConnection);
			base.SelectCommand = new SqlCeCommand(strSelect, conn);
		}

		~SqlCeDataAdapter()
		{ 
			Dispose(false);
		}

		public new SqlCeCommand SelectCommand
		{
			get
			{
				// 'as' returns null if a command of another type was put into the base slot
				// through a DbDataAdapter-typed reference.
				return base.SelectCommand as SqlCeCommand;
			}
			set
			{
				base.SelectCommand = value;
			}
		}

		public new SqlCeCommand InsertCommand
		{
			get
			{
				return base.InsertCommand as SqlCeCommand;
			}
			set
			{
				base.InsertCommand = value;
			}
		}

		public new SqlCeCommand UpdateCommand
		{
			get
			{
				return base.UpdateCommand as SqlCeCommand;
			}
			set
			{
				base.UpdateCommand = value;
			}
		}

		public new SqlCeCommand DeleteCommand
		{
			get
			{
				return base.DeleteCommand as SqlCeCommand;
			}
			set
			{
				base.DeleteCommand = value;
			}
		}


		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(
			DataRow dataRow,
			IDbCommand command,
			StatementType statementType,
			DataTableMapping tableMapping)
		{
			return new SqlCeRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(
			DataRow dataRow,
			IDbCommand command,
			StatementType statementType,
			DataTableMapping tableMapping)
		{
			return new SqlCeRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			// Events is keyed by the static objects below, and RowUpdated adds only
			// SqlCeRowUpdatedEventHandler under this key. The args cast holds for args made by
			// CreateRowUpdatedEvent, which builds only SqlCeRowUpdatedEventArgs.
			SqlCeRowUpdatedEventHandler handler = this.Events[EventRowUpdated] as SqlCeRowUpdatedEventHandler;
			if (handler != null)
			{
				handler(this, (SqlCeRowUpdatedEventArgs)value);
			}
		}

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			SqlCeRowUpdatingEventHandler handler = this.Events[EventRowUpdating] as SqlCeRowUpdatingEventHandler;
			if (handler != null)
			{
				handler(this, (SqlCeRowUpdatingEventArgs)value);
			}
		}

		/// <summary>
		/// Identity-only keys into the Events handler list. Each new object is distinct, so the two
		/// events never share a slot.
		/// </summary>
		static readonly object EventRowUpdated = new object();
		static readonly object EventRowUpdating = new object();

		public event SqlCeRowUpdatingEventHandler RowUpdating
		{
			add
			{
				this.Events.AddHandler(EventRowUpdating, value);
			}
			remove
			{
				this.Events.RemoveHandler(EventRowUpdating, value);
			}
		}

		public event SqlCeRowUpdatedEventHandler RowUpdated
		{
			add
			{
				this.Events.AddHandler(EventRowUpdated, value);
			}
			remove
			{
				this.Events.RemoveHandler(EventRowUpdated, value);
			}
		}

		/// <summary>
		/// Keeps base.Dispose from running twice, for example once from Dispose() and again from
		/// the finalizer.
		/// </summary>
		bool m_bDisposed = false;
		protected override void Dispose(bool disposing)
		{
			if (m_bDisposed) return;
			base.Dispose(disposing);
			m_bDisposed = true;
		}
	}

	public class SqlCeRowUpdatingEventArgs : RowUpdatingEventArgs
	{
		public SqlCeRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}

		public new SqlCeCommand Command
		{
			get
			{
				// A direct cast, so it throws InvalidCastException instead of returning null if a
				// command of another type reached the base property.
				return (SqlCeCommand)base.Command;
			}
			set
			{
				base.Command = value;
			}
		}
	}

	public class SqlCeRowUpdatedEventArgs : System.Data.Common.RowUpdatedEventArgs
	{
		public SqlCeRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}

		public new Dallerex.DesktopSqlCe.SqlCeCommand Command
		{
			get
			{
				return (SqlCeCommand)base.Command;
			}
		}
	}

	public delegate void SqlCeRowUpdatingEventHandler(object sender, SqlCeRowUpdatingEventArgs e);
	public delegate void SqlCeRowUpdatedEventHandler(object sender, SqlCeRowUpdatedEventArgs e);
}
