using System;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Represents an error reported by the database engine.
    /// </summary>
    public class SqlCeError : DbError
    {
        /// <summary>
        /// Represents the numeric error parameters.
        /// </summary>
        protected int[] m_arrIntErr;
        /// <summary>
        /// Represents the string error parameters.
        /// </summary>
        protected string[] m_arrStrErr;

        /// <summary>
        /// Initializes a new instance of the SqlCeError class.
        /// </summary>
        /// <param name="hResult">Error result code.</param>
        /// <param name="nNative">Native error number.</param>
        /// <param name="strMessage">Error message.</param>
        /// <param name="strSource">Error source.</param>
        /// <param name="arrIntErr">Numeric error parameters.</param>
        /// <param name="arrStrErr">String error parameters.</param>
        internal SqlCeError(int hResult, int nNative, string strMessage,
            string strSource, int[] arrIntErr, string[] arrStrErr)
        {
            m_hResult = hResult;
            m_nNative = nNative;
            m_strMessage = strMessage;
            m_strSource = strSource;
            m_arrIntErr = arrIntErr;
            m_arrStrErr = arrStrErr;
            // Six slots are filled: the three numeric parameters, then the three string
            // parameters. Both arrays need at least three elements, or the constructor throws.
            m_parameters = new object[6];
            m_parameters[0] = m_arrIntErr[0];
            m_parameters[1] = m_arrIntErr[1];
            m_parameters[2] = m_arrIntErr[2];
            m_parameters[3] = m_arrStrErr[0];
            m_parameters[4] = m_arrStrErr[1];
            m_parameters[5] = m_arrStrErr[2];
        }
        /// <summary>
        /// Gets the numeric error parameters.
        /// </summary>
        public int[] NumericErrorParameters
        {
            // This returns the stored array itself. Changes made through it do not reach
            // m_parameters, which took its values at construction.
            get { return m_arrIntErr; }
        }
        /// <summary>
        /// Gets the string error parameters.
        /// </summary>
        public string[] ErrorParameters
        {
            get { return m_arrStrErr; }
        }
    }
}
