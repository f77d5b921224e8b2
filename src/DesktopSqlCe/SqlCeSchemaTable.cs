/*
 * Builds a schema DataTable with one row per column, either from a SqlCeTable or from the
 * column-description rowset of a SqlCeRowset. Both constructors add the same nineteen columns
 * through BuildDataTable and fill rows by position, so the order of those columns fixes every
 * index used when filling. The rowset path first stores what the description rowset reports, then
 * reloads the database table list and each base table's schema to set key, uniqueness and identity
 * flags. The DataTable property hands back the filled table.
 */
using System;
using System.Text;
using System.Data;


namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Represents the schema table describing the columns of a table or rowset.
    /// </summary>
    public class SqlCeSchemaTable
    {
        /// <summary>
        /// Represents the schema data.
        /// </summary>
        private DataTable m_dataTable = new DataTable("Table");

        /// <summary>
        /// Initializes a new instance of the SqlCeSchemaTable class from a table.
        /// </summary>
        /// <param name="table">Table to describe.</param>
        public SqlCeSchemaTable(SqlCeTable table)
        {
            // Make sure the table schema is loaded
            if (table.Columns.Count == 0)
                table.LoadSchema();
            // BeginLoadData turns off notifications, index upkeep and constraints until
            // EndLoadData, so rows are added without checks along the way.
            m_dataTable.BeginLoadData();
            // Columns must exist before NewRow, which shapes each row from the current column set.
            BuildDataTable();
            foreach (SqlCeColumn column in table.Columns)
            {
                DataRow row = m_dataTable.NewRow();
                row[0] = column.Name;
                row[1] = column.Ordinal;
                row[2] = column.Size;
                row[3] = column.Precision;
                row[4] = column.Scale;
                // The table path sets IsUnique false for every column and leaves IsAliased,
                // IsExpression, IsAutoIncrement and IsReadOnly (12, 13, 15, 18) as DBNull.
                row[5] = false;
                row[6] = column.PrimaryKey;
                row[7] = column.Name;
                row[8] = column.Table.Name;
                row[9] = column.Type.Type;
                row[10] = column.IsNullable;
                row[11] = column.Type.SqlDbType;
                row[14] = column.Identity;
                row[16] = column.IsRowVersion;
                row[17] = column.IsLong;
                m_dataTable.Rows.Add(row);
            }
            m_dataTable.EndLoadData();
        }
        /// <summary>
        /// Initializes a new instance of the SqlCeSchemaTable class from a rowset.
        /// </summary>
        /// <param name="rowset">Rowset to describe.</param>
        public SqlCeSchemaTable(SqlCeRowset rowset)
        {
            SqlCeDatabase database = rowset.Database;
            // The description rowset is read by position: 4 name, 6 type, 8 size, 9 precision, 10
            // scale, 11 flags, 12 base column, 13 base table.
            SqlCeRowset columns = rowset.ColumnsRowset;
            int nOrdinal = 0;

            m_dataTable.BeginLoadData();
            BuildDataTable();
            // Read the column descriptions
            while (columns.GetNextRow())
            {
                // Skip columns without a name
                if (!columns.IsNull(4))
                {
                    DataRow row = m_dataTable.NewRow();
                    string strBaseTable = columns.GetString(13);
                    string strBaseColumn = columns.GetString(12);
                    string strColumnName = columns.GetString(4);
                    uint nFlags = columns.GetUInt32(11);
                    Dallerex.Data.OleDbType oleDbType = (Dallerex.Data.OleDbType) columns.GetUInt16(6);
                    // Flag bits: 0x80 long, 0x10 fixed length, 0x20 nullable, 0x200 row version,
                    // 0x8000 key; flags 0x00A0 give a long, nullable, variable-length column that
                    // is no key.
                    bool bIsLong = (nFlags & 0x80u) != 0;
                    bool bIsFixedLength = (nFlags & 0x10u) != 0;
                    bool bIsNullable = (nFlags & 0x20u) != 0;
                    bool bIsRowVersion = (nFlags & 0x200u) != 0;
                    bool bIsKey = (nFlags & 0x8000u) != 0;
                    SqlCeColumnType colType = new SqlCeColumnType(oleDbType, bIsFixedLength, bIsLong);

                    row[0] = strColumnName;
                    // Only kept rows advance nOrdinal, so a skipped unnamed column leaves no gap:
                    // named, unnamed, named gives ordinals 0 and 1.
                    row[1] = nOrdinal++;
                    row[2] = columns.IsNull(8) ? 0 : columns.GetInt32(8);
                    row[3] = columns.IsNull(9) ? 0 : columns.GetInt32(9);
                    row[4] = columns.IsNull(10) ? 0 : columns.GetInt32(10);
                    row[5] = false;
                    row[6] = bIsKey;
                    row[7] = strBaseColumn;
                    row[8] = strBaseTable;
                    row[9] = colType.Type;
                    row[10] = bIsNullable;
                    row[11] = colType.SqlDbType;
                    // IsAliased marks a result name that differs from its base column name.
                    row[12] = strBaseColumn != strColumnName;
                    row[16] = bIsRowVersion;
                    row[17] = bIsLong;
                    m_dataTable.Rows.Add(row);
                }
            }
            // The description rowset is closed before the base tables are queried over the same
            // database.
            columns.Close();

            // Complete the rows with the base table information
            database.LoadSchema();
            // Second pass: database.LoadSchema has rebuilt the table list, and each base table's
            // schema is loaded on first use; rows with an empty base table name are marked as
            // expressions and keep their first-pass flags.
            foreach (DataRow row in m_dataTable.Rows)
            {
                string strBaseTable = row[8] as string;
                string strBaseColumn = row[7] as string;
                if (strBaseTable.Length == 0)
                {
                    row[13] = true;
                }
                else
                {
                    SqlCeTable table = database.Tables[strBaseTable];
                    if (table.Columns.Count == 0)
                        table.LoadSchema();
                    SqlCeColumn column = table.Columns[strBaseColumn];
                    row[5] = false;
                    // IsUnique becomes true only for a one-column primary key; in a two-column key
                    // each column is a key but not unique by itself.
                    if (column.PrimaryKey)
                    {
                        SqlCeIndex primaryKey = table.PrimaryKey;
                        if (primaryKey != null && primaryKey.Columns.Count == 1)
                            row[5] = true;
                    }
                    row[6] = column.PrimaryKey;
                    row[13] = false;
                    row[14] = column.Identity;
                    // IsAutoIncrement and IsReadOnly both copy IsIdentity.
                    row[15] = column.Identity;
                    row[18] = column.Identity;
                }
            }
            m_dataTable.EndLoadData();
        }
        /// <summary>
        /// Gets the schema data table.
        /// </summary>
        public DataTable DataTable
        {
            // Returns the table this object holds, not a copy.
            get { return m_dataTable; }
        }
        /// <summary>
        /// Creates the schema table columns.
        /// </summary>
        private void BuildDataTable()
        {
            // The order of these Add calls is the index order used by row[n] in both constructors.
            m_dataTable.Columns.Add("ColumnName", typeof(string));
            m_dataTable.Columns.Add("ColumnOrdinal", typeof(int));
            m_dataTable.Columns.Add("ColumnSize", typeof(int));
            m_dataTable.Columns.Add("NumericPrecision", typeof(int));
            m_dataTable.Columns.Add("NumericScale", typeof(int));
            m_dataTable.Columns.Add("IsUnique", typeof(bool));
            m_dataTable.Columns.Add("IsKey", typeof(bool));
            m_dataTable.Columns.Add("BaseColumnName", typeof(string));
            m_dataTable.Columns.Add("BaseTableName", typeof(string));
            m_dataTable.Columns.Add("DataType", typeof(Type));
            m_dataTable.Columns.Add("AllowDBNull", typeof(bool));
            m_dataTable.Columns.Add("ProviderType", typeof(SqlDbType));
            m_dataTable.Columns.Add("IsAliased", typeof(bool));
            m_dataTable.Columns.Add("IsExpression", typeof(bool));
            m_dataTable.Columns.Add("IsIdentity", typeof(bool));
            m_dataTable.Columns.Add("IsAutoIncrement", typeof(bool));
            m_dataTable.Columns.Add("IsRowVersion", typeof(bool));
            m_dataTable.Columns.Add("IsLong", typeof(bool));
            m_dataTable.Columns.Add("IsReadOnly", typeof(bool));
        }
    }
}
