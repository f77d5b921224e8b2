/*
 * Fills a DbErrorCollection from an error reply read off the pipe. The message holds an error
 * count followed by one fixed record per error. Records are read in place and turned into
 * SqlCeError objects in message order.
 */
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Collection of SqlCeError objectgs
    /// </summary>
    public class SqlCeErrorCollection: DbErrorCollection
    {
        /// <summary>
        /// Parse error list from message
        /// </summary>
        internal SqlCeErrorCollection(PipeMessage msg)
        {
            // An empty message yields an empty collection, with nothing read.
            if (msg.Length > 0)
            {
                int nErrors = msg.ReadInt32();
                int iError;

                for (iError=0; iError<nErrors; iError++)
                {
                    int nCode;
                    int nNative;
                    string strTypeName;
                    string strServerName;
                    int[] aiCol = {0,0,0};
                    string[] astr = {"", "", ""};

                    SqlCeError error;
                    // Field order must match the sender: code, native error, two strings, three
                    // integers, three strings. Reading one field out of place shifts every later
                    // field.
                    nCode = msg.ReadInt32();
                    nNative = msg.ReadInt32();
                    strTypeName = msg.ReadString();
                    strServerName = msg.ReadString();
                    aiCol[0] = msg.ReadInt32();
                    aiCol[1] = msg.ReadInt32();
                    aiCol[2] = msg.ReadInt32();
                    astr[0] = msg.ReadString();
                    astr[1] = msg.ReadString();
                    astr[2] = msg.ReadString();
                    error = new SqlCeError(nCode, nNative, strTypeName, strServerName, aiCol, astr);
                    this.Add(error);
                }
            }
        }
    }
}
