using System;

namespace Dallerex.Data
{
    /// <summary>
    /// Represents a table.
    /// </summary>
    public class DbTable
    {
        /// <summary>
        /// Represents the schema.
        /// </summary>
        protected string m_strSchema = "";
        /// <summary>
        /// Represents the name of the table.
        /// </summary>
        protected string m_strName = "";
        /// <summary>
        /// Represents the userdata as integer.
        /// </summary>
        protected int m_nUserInt = 0;
        /// <summary>
        /// Represents the userdata.
        /// </summary>
        protected Object m_userData = null;
        /// <summary>
        /// Represents the table columns.
        /// </summary>
        protected DbColumnCollection m_dbColumns = new DbColumnCollection();

        /// <summary>
        /// Initializes a new instance of the DbTable class.
        /// </summary>
        /// <param name="strName">Name of the table.</param>
        public DbTable(string strName)
        {
            // Schema starts as an empty string and the column collection starts empty. The base
            // LoadSchema does nothing, so columns appear only through a derived class or through
            // callers adding them.
            m_strName = strName;
        }

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }
        /// <summary>
        /// Gets or sets the schema of the table.
        /// </summary>
        public string Schema
        {
            get {return m_strSchema; }
            set { m_strSchema = value; }
        }

        /// <summary>
        /// Gets or sets the userdata as integer.
        /// </summary>
        public virtual int UserInt
        {
            // UserInt and UserData only hold caller values; nothing in this class reads them.
            get { return m_nUserInt; }
            set { m_nUserInt = value; }
        }
        /// <summary>
        /// Gets or sets the userdata.
        /// </summary>
        public object UserData
        {
            get { return m_userData; }
            set { m_userData = value; }
        }
        /// <summary>
        /// Gets the collection of columns in the table.
        /// </summary>
        public DbColumnCollection DbColumns
        {
            // This returns the table's own collection rather than a copy, so a caller's changes
            // alter this table's columns.
            get { return m_dbColumns; }
        }
        /// <summary>
        /// Loads the schema from the database.
        /// </summary>
        public virtual void LoadSchema()
        {
        }
    }

    /// <summary>
    /// Seek options, passed to the device as their number.
    /// </summary>
    public enum DbSeekOptions
    {
    }
}
