using System;
using System.Text;
using System.Data;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// A foreign key constraint
    /// </summary>
    public class SqlCeForeignKey
    {
        private SqlCeTable m_tableFk;
        private SqlCeTable m_tablePk;
        private string m_strTablePk;
        private string m_strName;
        private string m_strUpdate;
        private string m_strDelete;

        /// <summary>
        /// Both column lists start empty and are not filled by the constructor.
        /// </summary>
        private SqlCeColumnCollection m_arrFkColumns 
            = new SqlCeColumnCollection();

        private SqlCeColumnCollection m_arrPkColumns
            = new SqlCeColumnCollection();

        /// <summary>
        /// Create a foreign key object
        /// </summary>
        /// <param name="table">Parent table</param>
        /// <param name="data">Raw key data</param>
        /// <param name="iIndex">Start offset in the data</param>
        public SqlCeForeignKey(SqlCeTable table, byte[] data, int iIndex)
        {
            // The raw record holds five 256-byte UTF-16 text fields at a 258-byte stride: name at
            // +0, referenced table at +258, a skipped field at +516, update rule at +774 and
            // delete rule at +1032, for 1290 bytes in all.
            int i = iIndex;
            SqlCeDatabase db = table.Database;
            string strTablePk;

            m_tableFk = table;
            m_strName = SqlCeConvert.GetString(data, i, 256);
            i += 258;
            strTablePk = SqlCeConvert.GetString(data, i, 256);
            m_strTablePk = strTablePk;
            i += 258;

            //Skip the next field
            i += 258;

            m_strUpdate = SqlCeConvert.GetString(data, i, 256);
            i += 258;
            m_strDelete = SqlCeConvert.GetString(data, i, 256);
            i += 258;

            // RefTable stays null when the referenced table is not in db.Tables.
            if (db.Tables.Contains(strTablePk) == true)
                m_tablePk = db.Tables[strTablePk];
        }

        /// <summary>
        /// The key name
        /// </summary>
        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        /// <summary>
        /// The parent table
        /// </summary>
        public SqlCeTable Table
        {
            get
            {
                return m_tableFk;
            }
        }

        /// <summary>
        /// The referenced table
        /// </summary>
        public SqlCeTable RefTable
        {
            get
            {
                return m_tablePk;
            }
        }

        /// <summary>
        /// On Delete Rule setting
        /// </summary>
        public string OnDelete
        {
            get
            {
                return m_strDelete;
            }
        }

        /// <summary>
        /// On Update Rule setting
        /// </summary>
        public string OnUpdate
        {
            get
            {
                return m_strUpdate;
            }
        }

        /// <summary>
        /// Column collection in the parent table
        /// </summary>
        public SqlCeColumnCollection FKColumns
        {
            get
            {
                return m_arrFkColumns;
            }
        }

        /// <summary>
        /// Column collection in the referenced table
        /// </summary>
        public SqlCeColumnCollection PKColumns
        {
            get
            {
                return m_arrPkColumns;
            }
        }

        /// <summary>
        /// To string, returns the key name
        /// </summary>
        public override string ToString()
        {
            return m_strName;
        }

        /// <summary>
        /// Command to drop the key
        /// </summary>
        public string DropCommand
        {
            get
            {
                StringBuilder sb = new StringBuilder(1024);
                // Always uses double quotes, whatever delimiter GetCreateCommand is given.
                sb.Append("ALTER TABLE \"");
                sb.Append(m_tableFk.Name);
                sb.Append("\" DROP CONSTRAINT \"");
                sb.Append(m_strName);
                sb.Append("\"");

                return sb.ToString();
            }
        }


        /// <summary>
        /// Command to create the key
        /// </summary>
        public string GetCreateCommand(ColumnDelimiter delim)
        {
            StringBuilder sb = new StringBuilder(4096);
            int i;
            string strLeft, strRight;

            // Any delimiter other than DoubleQuote gives square brackets.
            if (delim == ColumnDelimiter.DoubleQuote)
            {
                strLeft = "\"";
                strRight = "\"";
            }
            else
            {
                strLeft = "[";
                strRight = "]";
            }

            // Example result: ALTER TABLE "Orders" ADD CONSTRAINT "FK1" FOREIGN KEY ("CustId")
            // REFERENCES "Customers" ("Id") ON UPDATE ... ON DELETE ..., with the rules copied as
            // read.
            sb.Append("ALTER TABLE ").Append(strLeft);
            sb.Append(m_tableFk.Name).Append(strRight);
            sb.Append(" ADD CONSTRAINT ").Append(strLeft);
            sb.Append(m_strName).Append(strRight);
            sb.Append(" FOREIGN KEY (");

            for (i=0; i<m_arrFkColumns.Count; i++)
            {
                SqlCeColumn column = m_arrFkColumns[i];
                if (i > 0)
                    sb.Append(", ");
                sb.Append(strLeft);
                sb.Append(column.Name);
                sb.Append(strRight);
            }

            sb.Append(") REFERENCES ").Append(strLeft);
            // Without RefTable, the name read from the record stands in.
            sb.Append(m_tablePk != null ? m_tablePk.Name : m_strTablePk).Append(strRight);
            sb.Append(" (");

            for (i = 0; i < m_arrPkColumns.Count; i++)
            {
                SqlCeColumn column = m_arrPkColumns[i];
                if (i > 0)
                    sb.Append(", ");
                sb.Append(strLeft);
                sb.Append(column.Name);
                sb.Append(strRight);
            }

            sb.Append(") ON UPDATE ");
            sb.Append(m_strUpdate);
            sb.Append(" ON DELETE ");
            sb.Append(m_strDelete);
            return sb.ToString();
        }

        /// <summary>
        /// Command to create the key
        /// </summary>
        public string CreateCommand
        {
            get
            {
                return (GetCreateCommand(ColumnDelimiter.DoubleQuote));
            }
        }

    }
}
