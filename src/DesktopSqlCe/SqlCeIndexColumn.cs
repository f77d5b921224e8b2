using System;
using System.Text;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Represents a column within an index.
    /// </summary>
    public class SqlCeIndexColumn
    {
        /// <summary>
        /// Represents the table index.
        /// </summary>
        private SqlCeIndex m_index;
        /// <summary>
        /// Represents the table column.
        /// </summary>
        private SqlCeColumn m_column;
        /// <summary>
        /// Represents the column ordinal.
        /// </summary>
        private int m_nOrdinal;
        /// <summary>
        /// Represents the column collation.
        /// </summary>
        private Collation m_nCollation;

        /// <summary>
        /// Initializes a new instance of the SqlCeIndexColumn class.
        /// </summary>
        /// <param name="index">Index the column will be added to.</param>
        /// <param name="strColumnName">Name of a column in the table.</param>
        public SqlCeIndexColumn(
            SqlCeIndex index, string strColumnName )
            : this(index, strColumnName, Collation.ASC )
        {
        }
        /// <summary>
        /// Initializes a new instance of the SqlCeIndexColumn class.
        /// </summary>
        /// <param name="index">Index the column will be added to.</param>
        /// <param name="strColumnName">Name of a column in the table.</param>
        /// <param name="collation">Collation sequence to use.</param>
        public SqlCeIndexColumn(
            SqlCeIndex index, string strColumnName, Collation collation)
        {
            // Store the index
            m_index = index;
            // Store the collation
            m_nCollation = collation;
            // Get the table
            SqlCeTable table = index.Table;
            // Find the column in the table
            if( table.Columns.Contains( strColumnName ))
                m_column = table.Columns[strColumnName];
            else
                throw new ArgumentOutOfRangeException(
                    "strColumnName", strColumnName, "Invalid column name.");
        }
        /// <summary>
        /// Initializes a new instance of the SqlCeIndexColumn class.
        /// </summary>
        /// <param name="index">Index the column belongs to.</param>
        /// <param name="data">Binary data bytes.</param>
        /// <param name="iIndex">Offset in data bytes for colum binary data.</param>
        public SqlCeIndexColumn(
            SqlCeIndex index, byte[] data, int iIndex )
        {
            // Store the index
            m_index = index;
            // Column name
            string strColumnName = System.Text.Encoding.Unicode.GetString(
                data, iIndex + 256 + 2, 256);
            // The name field is 256 bytes of UTF-16 (up to 128 characters) at iIndex + 258, padded
            // with NULs. The padding is trimmed before the name is looked up in the table.
            string strTrimmed = strColumnName.TrimEnd(new char[] { '\0' });
            // The ordinal is a 32-bit value at iIndex + 528 and the collation a 16-bit value at
            // iIndex + 532. With iIndex 0, the record must therefore be at least 534 bytes. Only
            // this constructor sets the ordinal; the others leave it 0.
            m_nOrdinal = BitConverter.ToInt32(data, iIndex + 524 + 4);
            m_nCollation = (Collation) BitConverter.ToInt16(data, iIndex + 528 + 4);
            // Get the table
            SqlCeTable table = index.Table;
            // Find the column in the table
            if (table.Columns.Contains(strTrimmed))
                m_column = table.Columns[strTrimmed];
            else
                throw new InvalidOperationException(
                    "Invalid column name: " + strTrimmed);
        }
        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        public string Name
        {
            // The name comes from the table column resolved at construction, not from the string
            // passed in.
            get { return m_column.Name; }
        }
        /// <summary>
        /// Gets the collation of the index column.
        /// </summary>
        public Collation Collation
        {
            // The two-argument constructor supplies ASC as the collation.
            get { return m_nCollation; }
        }
}


    /// <summary>
    /// The collation of an index column, as numbered by the device.
    /// </summary>
    public enum Collation
    {
        ASC = 1
    }
}
