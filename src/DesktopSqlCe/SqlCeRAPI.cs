/*
 * Declares the platform-invoke entry points into the native library dssce, which the managed
 * classes call to drive a device connection (the pipe), open and track databases, run commands,
 * walk rowsets and copy tables. Native objects travel as IntPtr handles: a pipe handle from
 * PipeNew, a database handle from SqlCeDbNew, and command and rowset handles from the calls that
 * create them. Most calls take the pipe handle first, so the request goes over that connection.
 * Every declaration uses CharSet.Unicode, so strings are marshaled as UTF-16. Results come back as
 * int or bool flags, as out or ref structs, or as replies queued on the pipe.
 */
using System;
using System.Runtime.InteropServices;
using Dallerex.Data;


namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// The entry points of the native library dssce.
	/// </summary>
	internal class SqlCeApi
	{
		/// <summary>
		/// Creates the native pipe object; the returned handle is what the Pipe* calls below
		/// expect, and PipeDelete releases it.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipeNew", CharSet=CharSet.Unicode)]
		internal static extern IntPtr PipeNew();

		[DllImport("dssce", EntryPoint="PipeDelete", CharSet=CharSet.Unicode)]
		internal static extern void PipeDelete(IntPtr pPipe);

		/// <summary>
		/// Hands a managed delegate to native code as a callback; if the native side keeps the
		/// pointer for later calls, the delegate must stay referenced from managed code for that
		/// whole time, since nothing else keeps it from being collected.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipeSetTimeoutCB", CharSet=CharSet.Unicode)]
		internal static extern void PipeSetTimeoutCB(IntPtr pPipe, PipeTimeoutCallback callback);

		/// <summary>
		/// The same lifetime rule as the timeout callback applies to this delegate.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipeSetAbortCB", CharSet=CharSet.Unicode)]
		internal static extern void PipeSetAbortCB(IntPtr pPipe, PipeAbortCallback callback);

		[DllImport("dssce", EntryPoint="PipeEnableInstall", CharSet=CharSet.Unicode)]
		internal static extern void PipeEnableInstall(IntPtr pPipe, int nEnable);

		[DllImport("dssce", EntryPoint="PipeSetDllPath", CharSet=CharSet.Unicode)]
		internal static extern void PipeSetDllPath(IntPtr pPipe, string strPath);

		[DllImport("dssce", EntryPoint="PipeSetMaxInputSize", CharSet=CharSet.Unicode)]
		internal static extern int PipeSetMaxInputSize(IntPtr pPipe, int nSize);

		[DllImport("dssce", EntryPoint="PipeSetTimeout", CharSet=CharSet.Unicode)]
		internal static extern void PipeSetTimeout(IntPtr pPipe, int nTimeout);

		/// <summary>
		/// The PipeOpen* calls open the pipe over different transports; each takes the pipe handle
		/// and a license pointer, and the serial and socket forms add a port name with a baud rate,
		/// or an address or server name with a port number.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipeOpenLocal", CharSet=CharSet.Unicode)]
		internal static extern int PipeOpenLocal(IntPtr pPipe, IntPtr pLicense);

		[DllImport("dssce", EntryPoint="PipeOpenRAPI", CharSet=CharSet.Unicode)]
		internal static extern int PipeOpenRAPI(IntPtr pPipe, IntPtr pLicense);

		[DllImport("dssce", EntryPoint="PipeOpenSerial", CharSet=CharSet.Unicode)]
		internal static extern int PipeOpenSerial(IntPtr pPipe, IntPtr pLicense, string strPort, int nBaudRate);

		[DllImport("dssce", EntryPoint="PipeOpenSocketByAddr", CharSet=CharSet.Unicode)]
		internal static extern int PipeOpenSocketByAddr(IntPtr pPipe, IntPtr pLicense, string strAddress, int nPort);

		[DllImport("dssce", EntryPoint="PipeOpenSocketByName", CharSet=CharSet.Unicode)]
		internal static extern int PipeOpenSocketByName(IntPtr pPipe, IntPtr pLicense, string strServerName, int nPort);

		/// <summary>
		/// A bool return is marshaled by default as a four-byte Win32 BOOL, so any nonzero native
		/// value reads as true.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipeClose", CharSet=CharSet.Unicode)]
		internal static extern bool PipeClose(IntPtr pPipe);

		[DllImport("dssce", EntryPoint="PipeIsOpen", CharSet=CharSet.Unicode)]
		internal static extern int PipeIsOpen(IntPtr pPipe);

		[DllImport("dssce", EntryPoint="PipeIsRunning", CharSet=CharSet.Unicode)]
		internal static extern int PipeIsRunning(IntPtr pPipe);

		[DllImport("dssce", EntryPoint="PipeIsAborted", CharSet=CharSet.Unicode)]
		internal static extern int PipeIsAborted(IntPtr pPipe);

		[DllImport("dssce", EntryPoint="PipeCountErrors", CharSet=CharSet.Unicode)]
		internal static extern int PipeCountErrors(IntPtr pPipe);

		[DllImport("dssce", EntryPoint="PipeCountCommands", CharSet=CharSet.Unicode)]
		internal static extern int PipeCountCommands(IntPtr pPipe);

		[DllImport("dssce", EntryPoint="PipeEcho", CharSet=CharSet.Unicode)]
		internal static extern int PipeEcho(IntPtr pPipe);

		/// <summary>
		/// Takes only a command code and no payload, so it fits requests that need nothing beyond
		/// the code itself.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipeWrite", CharSet=CharSet.Unicode)]
		internal static extern bool PipeWrite(IntPtr pPipe, int nCode);

		[DllImport("dssce", EntryPoint="PipeWaitFor", CharSet=CharSet.Unicode)]
		internal static extern int PipeWaitFor(IntPtr pPipe, int nCode);

		/// <summary>
		/// The index here is the kind SqlCeDbGetIndex returns; SqlCeDatabase keeps that value so
		/// that, with several databases behind one pipe, its own database can be made current
		/// before a request.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipeSelectServer", CharSet=CharSet.Unicode)]
		internal static extern int PipeSelectServer(IntPtr pPipe, int iIndex);

		/// <summary>
		/// The peek reports a message code and byte size through its ref arguments, which lets a
		/// caller size the buffer it then passes to PipeGetCommand with that size.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipePeekCommand", CharSet=CharSet.Unicode)]
		internal static extern bool PipePeekCommand(IntPtr pPipe, ref int nCode, ref int nSize);

		[DllImport("dssce", EntryPoint="PipeGetCommand", CharSet=CharSet.Unicode)]
		internal static extern void PipeGetCommand(IntPtr pPipe, byte[] buffer, int nSize);

		/// <summary>
		/// The error queue has the same peek-then-get pair as the command queue.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipePeekError", CharSet=CharSet.Unicode)]
		internal static extern bool PipePeekError(IntPtr pPipe, ref int nCode, ref int nSize);

		[DllImport("dssce", EntryPoint="PipeGetError", CharSet=CharSet.Unicode)]
		internal static extern void PipeGetError(IntPtr pPipe, byte[] buffer, int nSize);

		[DllImport("dssce", EntryPoint="PipeCeFileExists", CharSet=CharSet.Unicode)]
		internal static extern int PipeCeFileExists(IntPtr pPipe, string strFileName);

		[DllImport("dssce", EntryPoint="PipeCopyFileToCe", CharSet=CharSet.Unicode)]
		internal static extern int PipeCopyFileToCe(IntPtr pPipe, string strPcFileName, string strCeFileName);

		[DllImport("dssce", EntryPoint="PipeGetCeOsVersion", CharSet=CharSet.Unicode)]
		internal static extern void PipeGetCeOsVersion(IntPtr pPipe, out CEOSVERSIONINFO info);

		[DllImport("dssce", EntryPoint="PipeCopyFile", CharSet=CharSet.Unicode)]
		internal static extern int PipeCopyFile(IntPtr pPipe, string strSrcFileName, string strTgtFileName, int nFailIfExists);

		[DllImport("dssce", EntryPoint="PipeDeleteFile", CharSet=CharSet.Unicode)]
		internal static extern int PipeDeleteFile(IntPtr pPipe, string strFileName);

		/// <summary>
		/// The only version call without a pipe handle, since it describes the local client
		/// library; PipeGetServerVersion asks the other end over an open pipe.
		/// </summary>
		[DllImport("dssce", EntryPoint="PipeGetClientVersion", CharSet=CharSet.Unicode)]
		internal static extern int PipeGetClientVersion(out PIPEVERSION version);

		[DllImport("dssce", EntryPoint="PipeGetServerVersion", CharSet=CharSet.Unicode)]
		internal static extern int PipeGetServerVersion(IntPtr pPipe, out PIPEVERSION version);

		/// <summary>
		/// Two ways to create the connection-manager object, from a callback delegate or from a
		/// window handle; either handle is freed with DccManDelete, and the delegate follows the
		/// same lifetime rule as the pipe callbacks.
		/// </summary>
		[DllImport("dssce", EntryPoint="DccManNewCB", CharSet=CharSet.Unicode)]
		internal static extern IntPtr DccManNewCB(DccManCallback callback);

		[DllImport("dssce", EntryPoint="DccManNew", CharSet=CharSet.Unicode)]
		internal static extern IntPtr DccManNew(IntPtr hWnd);

		[DllImport("dssce", EntryPoint="DccManDelete", CharSet=CharSet.Unicode)]
		internal static extern void DccManDelete(IntPtr pDccMan);

		/// <summary>
		/// Takes a file spec and an attribute mask; GetBrowseList then reads entries by position
		/// into a FILE_REC.
		/// </summary>
		[DllImport("dssce", EntryPoint="BrowseFiles", CharSet=CharSet.Unicode)]
		internal static extern int BrowseFiles(IntPtr pPipe, string strFileSpec, uint dwAttr);

		[DllImport("dssce", EntryPoint="GetBrowseList", CharSet=CharSet.Unicode)]
		internal static extern bool GetBrowseList(int iIndex, out FILE_REC fileRec);

		/// <summary>
		/// The client GUID crosses as a Guid struct, read back through out and written through ref.
		/// </summary>
		[DllImport("dssce", EntryPoint="SyncGetClientGuid", CharSet=CharSet.Unicode)]
		internal static extern int SyncGetClientGuid(IntPtr pPipe, out Guid guid);

		[DllImport("dssce", EntryPoint="SyncSetClientGuid", CharSet=CharSet.Unicode)]
		internal static extern void SyncSetClientGuid(IntPtr pPipe, ref Guid guid);

		/// <summary>
		/// Two repair entry points: RepairDatabase takes an explicit version number,
		/// RepairDatabase3 takes none.
		/// </summary>
		[DllImport("dssce", EntryPoint="RepairDatabase", CharSet=CharSet.Unicode)]
		internal static extern int RepairDatabase(IntPtr pPipe, string strSource, string strDest, int nRepair, int nVersion);

		[DllImport("dssce", EntryPoint="RepairDatabase3", CharSet=CharSet.Unicode)]
		internal static extern int RepairDatabase3(IntPtr pPipe, string strSource, string strDest, int nRepair);

		/// <summary>
		/// m_xfer goes by reference and the map array is marked In, Out: an array of structs
		/// holding strings is copied inward only by default, so without Out the column positions
		/// the native side writes would never reach SqlCeTableCopy.
		/// </summary>
		[DllImport("dssce", EntryPoint="TableTransfer", CharSet=CharSet.Unicode)]
		internal static extern bool TableTransfer(IntPtr pPipe, ref SCHTableTransfer xfer, [In, Out] SCHColumnMap[] arrMap);

		/// <summary>
		/// Allocates the native database object that SqlCeDatabase holds from construction to
		/// disposal; SqlCeDbDelete frees it, after which SqlCeDatabase sets its handle to
		/// IntPtr.Zero.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeDbNew", CharSet=CharSet.Unicode)]
		internal static extern IntPtr SqlCeDbNew();

		[DllImport("dssce", EntryPoint="SqlCeDbDelete", CharSet=CharSet.Unicode)]
		internal static extern void SqlCeDbDelete(IntPtr pDb);

		/// <summary>
		/// Open and create take the property struct by reference along with both handles;
		/// SqlCeDatabase treats a nonzero result as success and only then asks SqlCeDbGetIndex for
		/// the server index.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeDbOpenEx", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeDbOpenEx(IntPtr pPipe, IntPtr pDb, ref RSQL_DATABASE props);

		[DllImport("dssce", EntryPoint="SqlCeDbCreateEx", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeDbCreateEx(IntPtr pPipe, IntPtr pDb, ref RSQL_DATABASE props);

		/// <summary>
		/// Nonzero means closed; only then does SqlCeDatabase reset its index to -1 and raise
		/// Closed.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeDbClose", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeDbClose(IntPtr pPipe, IntPtr pDb);

		/// <summary>
		/// Takes only the database handle, so IsOpen can be read without selecting the database on
		/// the pipe.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeDbIsOpen", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeDbIsOpen(IntPtr pDb);

		[DllImport("dssce", EntryPoint="SqlCeDbGetIndex", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeDbGetIndex(IntPtr pDb);

		/// <summary>
		/// Returns a packed version: SqlCeDatabase.MajorVersion shifts it right by 8, so a value of
		/// 0x0401 gives 4, while Version casts the whole value to SqlCeVersion.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeDbGetVersion", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeDbGetVersion(IntPtr pDb);

		/// <summary>
		/// Both tracking calls take a generation number and return nonzero on success, which
		/// SqlCeDatabase turns into a bool.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeDbTrack", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeDbTrack(IntPtr pPipe, IntPtr pDb, int nGeneration);

		[DllImport("dssce", EntryPoint="SqlCeDbTrackMarked", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeDbTrackMarked(IntPtr pPipe, IntPtr pDb, int nGeneration);

		/// <summary>
		/// Takes only the pipe, with the table and column named inside the struct;
		/// SqlCeDatabase.AlterIdentity fills iIndex with -1 and nType with 0 before calling.
		/// </summary>
		[DllImport("dssce", EntryPoint="TableSetIdentity", CharSet=CharSet.Unicode)]
		internal static extern bool TableSetIdentity(IntPtr pPipe, ref ALTERIDENTITY identity);

		/// <summary>
		/// Returns IntPtr.Zero on failure, in which case SqlCeTable reads the error from the pipe;
		/// a nonzero handle is still checked through the rowset HResult. SqlCeTable passes an empty
		/// strIndex when no index is named and starts nResult at 0.
		/// </summary>
		[DllImport("dssce", EntryPoint="TableOpen", CharSet=CharSet.Unicode)]
		internal static extern IntPtr TableOpen(IntPtr pPipe, string strTable, string strIndex, ref int nResult);

		[DllImport("dssce", EntryPoint="TableRename", CharSet=CharSet.Unicode)]
		internal static extern bool TableRename(IntPtr pPipe, string strTable, string strNewName);

		/// <summary>
		/// Only starts the request: the schema arrives later as a SchemaTableInfo message, which
		/// SqlCeTable.LoadSchema waits for and parses, and a false result makes it throw instead.
		/// </summary>
		[DllImport("dssce", EntryPoint="GetTableSchemaInfo", CharSet=CharSet.Unicode)]
		internal static extern bool GetTableSchemaInfo(IntPtr pPipe, string strTable);

		[DllImport("dssce", EntryPoint="ColumnRename", CharSet=CharSet.Unicode)]
		internal static extern bool ColumnRename(IntPtr pPipe, string strTable, string strColumn, string strNewName);

		[DllImport("dssce", EntryPoint="IndexRename", CharSet=CharSet.Unicode)]
		internal static extern bool IndexRename(IntPtr pPipe, string strTable, string strIndex, string strNewName);

		/// <summary>
		/// SqlCmd* work on a native command object held by pointer, built from a SQLCOMMAND with or
		/// without text, given parameters, executed and freed with SqlCmdDelete; SqlCmdDestroy
		/// takes a pipe and an index instead.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCmdNew", CharSet=CharSet.Unicode)]
		internal static extern IntPtr SqlCmdNew(ref SQLCOMMAND command);

		[DllImport("dssce", EntryPoint="SqlCmdNewText", CharSet=CharSet.Unicode)]
		internal static extern IntPtr SqlCmdNewText(ref SQLCOMMAND command, string strCommand);

		[DllImport("dssce", EntryPoint="SqlCmdAddParam", CharSet=CharSet.Unicode)]
		internal static extern void SqlCmdAddParam(IntPtr pSqlCmd, byte[] data, int nLength, ColumnStatus status, int nSize);

		/// <summary>
		/// Returns a pointer and reports an error code through nError.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCmdExecute", CharSet=CharSet.Unicode)]
		internal static extern IntPtr SqlCmdExecute(IntPtr pPipe, IntPtr pSqlCmd, ref int nError);

		[DllImport("dssce", EntryPoint="SqlCmdDelete", CharSet=CharSet.Unicode)]
		internal static extern void SqlCmdDelete(IntPtr pSqlCmd);

		[DllImport("dssce", EntryPoint="SqlCmdDestroy", CharSet=CharSet.Unicode)]
		internal static extern void SqlCmdDestroy(IntPtr pPipe, int iIndex);

		/// <summary>
		/// SqlCeCmd* identify a command by the int that SqlCeCmdCreate returns, not by a pointer;
		/// that number is passed on to set text, prepare, execute and release.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeCmdCreate", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeCmdCreate(IntPtr pPipe);

		[DllImport("dssce", EntryPoint="SqlCeCmdSetText", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeCmdSetText(IntPtr pPipe, int iCommand, string strCommand);

		[DllImport("dssce", EntryPoint="SqlCeCmdPrepare", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeCmdPrepare(IntPtr pPipe, int iCommand);

		/// <summary>
		/// A row count comes back through nRows alongside the int result.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeCmdExec", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeCmdExec(IntPtr pPipe, int iCommand, ref int nRows);

		[DllImport("dssce", EntryPoint="SqlCeCmdExecRowset", CharSet=CharSet.Unicode)]
		internal static extern IntPtr SqlCeCmdExecRowset(IntPtr pPipe, int iCommand, int nRowset);

		[DllImport("dssce", EntryPoint="SqlCeCmdGetParamInfo", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeCmdGetParamInfo(IntPtr pPipe, int iCommand);

		[DllImport("dssce", EntryPoint="SqlCeCmdRelease", CharSet=CharSet.Unicode)]
		internal static extern void SqlCeCmdRelease(IntPtr pPipe, int iCommand);

		/// <summary>
		/// A parameter list belongs to one command number: it is filled with SqlCeParamListAdd (raw
		/// bytes, their length, a ColumnStatus and a size), sent over the pipe with
		/// SqlCeParamListSet and freed with SqlCeParamListDelete.
		/// </summary>
		[DllImport("dssce", EntryPoint="SqlCeParamListNew", CharSet=CharSet.Unicode)]
		internal static extern IntPtr SqlCeParamListNew(int iCommand);

		[DllImport("dssce", EntryPoint="SqlCeParamListAdd", CharSet=CharSet.Unicode)]
		internal static extern void SqlCeParamListAdd(IntPtr pParams, byte[] data, int nLength, ColumnStatus status, int nSize);

		[DllImport("dssce", EntryPoint="SqlCeParamListSet", CharSet=CharSet.Unicode)]
		internal static extern int SqlCeParamListSet(IntPtr pPipe, IntPtr pParams);

		[DllImport("dssce", EntryPoint="SqlCeParamListDelete", CharSet=CharSet.Unicode)]
		internal static extern void SqlCeParamListDelete(IntPtr pParams);

		[DllImport("dssce", EntryPoint="RowsetGetInfo", CharSet=CharSet.Unicode)]
		internal static extern void RowsetGetInfo(IntPtr pRowset, out RowsetInfo info);

		[DllImport("dssce", EntryPoint="RowsetGetResult", CharSet=CharSet.Unicode)]
		internal static extern int RowsetGetResult(IntPtr pRowset);

		[DllImport("dssce", EntryPoint="RowsetClose", CharSet=CharSet.Unicode)]
		internal static extern void RowsetClose(IntPtr pPipe, IntPtr pRowset);

		[DllImport("dssce", EntryPoint="RowsetCopyColumnI", CharSet=CharSet.Unicode)]
		internal static extern int RowsetCopyColumnI(IntPtr pRowset, int iColumn, IntPtr pRowsetTarget, int iColumnTarget);

		/// <summary>
		/// The caller allocates colinfos with nColumns elements; In, Out lets the native side fill
		/// them in place.
		/// </summary>
		[DllImport("dssce", EntryPoint="GetColumnInfo", CharSet=CharSet.Unicode)]
		internal static extern void GetColumnInfo(IntPtr pRowset, [In, Out] COLUMNINFO[] colinfos, int nColumns);

		[DllImport("dssce", EntryPoint="GetRowCount", CharSet=CharSet.Unicode)]
		internal static extern int GetRowCount(IntPtr pRowset);

		/// <summary>
		/// Row data moves with a flag word; SetRowData also takes a wait flag.
		/// </summary>
		[DllImport("dssce", EntryPoint="SetRowData", CharSet=CharSet.Unicode)]
		internal static extern bool SetRowData(IntPtr pPipe, IntPtr pRowset, int nFlags, bool bWait);

		[DllImport("dssce", EntryPoint="GetRowData", CharSet=CharSet.Unicode)]
		internal static extern bool GetRowData(IntPtr pPipe, IntPtr pRowset, int nFlags);

		/// <summary>
		/// Cursor moves run over the pipe and return bool; MoveBook jumps to a bookmark and MoveRel
		/// moves by a signed offset.
		/// </summary>
		[DllImport("dssce", EntryPoint="MoveFirst", CharSet=CharSet.Unicode)]
		internal static extern bool MoveFirst(IntPtr pPipe, IntPtr pRowset);

		[DllImport("dssce", EntryPoint="MoveLast", CharSet=CharSet.Unicode)]
		internal static extern bool MoveLast(IntPtr pPipe, IntPtr pRowset);

		[DllImport("dssce", EntryPoint="MoveNext", CharSet=CharSet.Unicode)]
		internal static extern bool MoveNext(IntPtr pPipe, IntPtr pRowset);

		[DllImport("dssce", EntryPoint="MovePrev", CharSet=CharSet.Unicode)]
		internal static extern bool MovePrev(IntPtr pPipe, IntPtr pRowset);

		[DllImport("dssce", EntryPoint="MoveBook", CharSet=CharSet.Unicode)]
		internal static extern bool MoveBook(IntPtr pPipe, IntPtr pRowset, uint nBookmark);

		[DllImport("dssce", EntryPoint="MoveRel", CharSet=CharSet.Unicode)]
		internal static extern bool MoveRel(IntPtr pPipe, IntPtr pRowset, int nOffset);

		[DllImport("dssce", EntryPoint="GetAllRows", CharSet=CharSet.Unicode)]
		internal static extern bool GetAllRows(IntPtr pPipe, IntPtr pRowset);

		[DllImport("dssce", EntryPoint="GetRows", CharSet=CharSet.Unicode)]
		internal static extern bool GetRows(IntPtr pPipe, IntPtr pRowset, int nRows);

		[DllImport("dssce", EntryPoint="GetNextRow", CharSet=CharSet.Unicode)]
		internal static extern int GetNextRow(IntPtr pPipe, IntPtr pRowset);

		[DllImport("dssce", EntryPoint="GetColumnDataI", CharSet=CharSet.Unicode)]
		internal static extern bool GetColumnDataI(IntPtr pRowset, int iColumn, out COLUMNDATA data);

		[DllImport("dssce", EntryPoint="GetColumnDataN", CharSet=CharSet.Unicode)]
		internal static extern bool GetColumnDataN(IntPtr pRowset, string strColName, out COLUMNDATA data);

		[DllImport("dssce", EntryPoint="GetColumnNo", CharSet=CharSet.Unicode)]
		internal static extern bool GetColumnNo(IntPtr pRowset, string strColName, out int iColumn);

		/// <summary>
		/// GetColumnLenI reports a column length, which lets a caller size the buffer that
		/// GetColumnValueI fills; nSize tells the native side how large that buffer is.
		/// </summary>
		[DllImport("dssce", EntryPoint="GetColumnLenI", CharSet=CharSet.Unicode)]
		internal static extern int GetColumnLenI(IntPtr pRowset, int iColumn);

		[DllImport("dssce", EntryPoint="GetColumnValueI", CharSet=CharSet.Unicode)]
		internal static extern void GetColumnValueI(IntPtr pRowset, int iColumn, byte[] data, int nSize);

		[DllImport("dssce", EntryPoint="GetColumnValueN", CharSet=CharSet.Unicode)]
		internal static extern void GetColumnValueN(IntPtr pRowset, string strColName, byte[] data, int nSize);

		[DllImport("dssce", EntryPoint="SetColumnValueI", CharSet=CharSet.Unicode)]
		internal static extern void SetColumnValueI(IntPtr pRowset, int iColumn, byte[] data, int nSize);

		[DllImport("dssce", EntryPoint="SetColumnStatusI", CharSet=CharSet.Unicode)]
		internal static extern int SetColumnStatusI(IntPtr pRowset, int iColumn, ColumnStatus status);

		[DllImport("dssce", EntryPoint="SetSeekStatusI", CharSet=CharSet.Unicode)]
		internal static extern int SetSeekStatusI(IntPtr pRowset, ColumnStatus status);

		[DllImport("dssce", EntryPoint="SetSeekValueI", CharSet=CharSet.Unicode)]
		internal static extern int SetSeekValueI(IntPtr pRowset, int iColumn, byte[] data, int nSize);

		/// <summary>
		/// Seek options cross as a uint; DbSeekOptions values are passed as their number.
		/// </summary>
		[DllImport("dssce", EntryPoint="Seek", CharSet=CharSet.Unicode)]
		internal static extern int Seek(IntPtr pPipe, IntPtr pRowset, uint nSeekOptions);

		/// <summary>
		/// Returns a new rowset pointer describing another rowset, with the result code in hResult.
		/// </summary>
		[DllImport("dssce", EntryPoint="GetSchemaRowset", CharSet=CharSet.Unicode)]
		internal static extern IntPtr GetSchemaRowset(IntPtr pPipe, IntPtr pRowset, out int hResult);

		[DllImport("dssce", EntryPoint="TableIgnore", CharSet=CharSet.Unicode)]
		internal static extern bool TableIgnore(IntPtr pRowset);

		/// <summary>
		/// Insert and update take a flag for whether the native side reports errors; delete takes
		/// none.
		/// </summary>
		[DllImport("dssce", EntryPoint="TableInsert", CharSet=CharSet.Unicode)]
		internal static extern bool TableInsert(IntPtr pPipe, IntPtr pRowset, int nReportError);

		[DllImport("dssce", EntryPoint="TableUpdate", CharSet=CharSet.Unicode)]
		internal static extern bool TableUpdate(IntPtr pPipe, IntPtr pRowset, int nReportError);

		[DllImport("dssce", EntryPoint="TableDelete", CharSet=CharSet.Unicode)]
		internal static extern bool TableDelete(IntPtr pPipe, IntPtr pRowset);
	}
}
