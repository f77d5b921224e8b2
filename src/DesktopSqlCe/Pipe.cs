namespace Dallerex.DesktopSqlCe
{
	using System;
	using System.Text;
	using System.Net;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	
	/// <summary>
	/// Provides a communication channel to the server running on a Windows CE device.
	/// </summary>
	public class Pipe : IDisposable
	{
		// Fields.
		protected bool			m_bIsDisposed		= false;
		/// <summary>
		/// Native pipe handle owned by this instance. It is created in the constructor, passed to
		/// every native call and released only in Dispose.
		/// </summary>
		protected IntPtr		m_pPipe				= IntPtr.Zero;
		protected ProductLicense m_license			= null;
		/// <summary>
		/// -1 means no server has been acknowledged on this connection yet; Close resets it.
		/// SelectServer skips the native call when the index matches this value, so the first
		/// real selection always reaches the device.
		/// </summary>
		protected int			m_iServer			= -1; // Unknown.
		/// <summary>
		/// This mirrors the last size the native side accepted. The MaxInputSize setter changes it
		/// only when the native call reports success.
		/// </summary>
		protected int			m_nMaxInputSize		= 2048;	// Maximum input size that we can accept. 
		private PipeTimeoutEventHandler m_PipeTimeoutHandler = null;
		private PipeAbortEventHandler	m_PipeAbortHandler	 = null;
		/// <summary>
		/// The callback delegates are held in fields so the garbage collector cannot reclaim them
		/// while native code still holds their function pointers.
		/// </summary>
		private PipeTimeoutCallback		m_pipeTimeoutCallback= null;
		private PipeAbortCallback		m_pipeAbortCallback	 = null;
		/// <summary>
		/// Cached result of ServerVersion. Close clears it after a successful close, so the next
		/// connection fetches the version again.
		/// </summary>
		private PipeVersion				m_pipeServerVersion  = null;


		/// <summary>
		/// Fires when a Pipe times out in its operation.
		/// </summary>
		public event PipeTimeoutEventHandler PipeTimeout
		{
			// Synchronized accessors lock the instance, so concurrent subscribers cannot lose each
			// other's changes to the combined delegate.
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add
			{
				m_PipeTimeoutHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] 
			remove
			{
				m_PipeTimeoutHandler -= value;
			}
		}


		/// <summary>
		/// Fires when a Pipe is aborted.
		/// </summary>
		public event PipeAbortEventHandler PipeAbort
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add
			{
				m_PipeAbortHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] 
			remove
			{
				m_PipeAbortHandler -= value;
			}
		}
	

		/// <summary>
		/// Constructor.
		/// </summary>
		public Pipe()
		{
			// Create the Pipe.
			m_pPipe = SqlCeApi.PipeNew();

			// PipeNew returns zero on failure. No usable Pipe is returned with a zero handle.
			if (m_pPipe == IntPtr.Zero)
				throw new PipeException("Failed to create Pipe object.");

			// Hook up our callbacks.
			m_pipeTimeoutCallback = new PipeTimeoutCallback(TimeoutCallback);
			// The callback is registered only after the delegate is stored in its field, which
			// keeps it reachable for as long as the native pipe can call it.
			SqlCeApi.PipeSetTimeoutCB(m_pPipe, m_pipeTimeoutCallback);

			m_pipeAbortCallback = new PipeAbortCallback(AbortCallback);
			SqlCeApi.PipeSetAbortCB(m_pPipe, m_pipeAbortCallback);
		}

		
		/// <summary>
		/// Constructor.
		/// </summary>
		public Pipe(ProductLicense license)
		{
			// Create the Pipe.
			m_pPipe = SqlCeApi.PipeNew();

			if (m_pPipe == IntPtr.Zero)
				throw new PipeException("Faile to create Pipe object.");

			m_pipeTimeoutCallback = new PipeTimeoutCallback(TimeoutCallback);
			SqlCeApi.PipeSetTimeoutCB(m_pPipe, m_pipeTimeoutCallback);
			m_pipeAbortCallback = new PipeAbortCallback(AbortCallback);
			SqlCeApi.PipeSetAbortCB(m_pPipe, m_pipeAbortCallback);
			m_license = license;
		}

		
		/// <summary>
		/// Destructor.
		/// </summary>
		~Pipe()
		{
			// The finalizer path still closes the link and deletes the native pipe, because
			// Dispose(bool) ignores its argument.
			Dispose(false);
		}


		/// <summary>
		/// Frees unmanaged and managed objects.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			// If this has been disposed, return.
			if (m_bIsDisposed)
				return;

			// Free unmanaged objects.
			Close();
			// The link is closed before the handle is freed. Zeroing the handle and setting the
			// flag make any later Dispose return at once.
			SqlCeApi.PipeDelete(m_pPipe);
			m_pPipe = IntPtr.Zero;
			m_bIsDisposed = true;
		}


		/// <summary>
		/// Sets whether or not the Pipe should attempt to install the server DLLs if they
		/// aren't present.
		/// </summary>
		public bool EnableInstall
		{
			set
			{
				// The native side takes an int flag: 1 enables installation and 0 disables it.
				SqlCeApi.PipeEnableInstall(m_pPipe, (value == true) ? 1 : 0);
			}
		}

		
		/// <summary>
		/// Sets the path that the device will look in for SQLCE DLLs. This
		/// path must be a valid URI, typically: http://cabsite.example.
		/// </summary>
		public string DllPath
		{
			set
			{
				SqlCeApi.PipeSetDllPath(m_pPipe, value);
			}
		}


		/// <summary>
		/// Gets or sets the maximum size of input that the device can accept. For memory sensitive
		/// devices such as PocketPC, 2048 bytes is a recommended value.
		/// </summary>
		public int MaxInputSize
		{
			get
			{
				return m_nMaxInputSize;
			}
			set
			{
				// A zero return means the size was rejected. The old value stays in place and the
				// getter keeps reporting it.
				if (SqlCeApi.PipeSetMaxInputSize(m_pPipe, value) != 0)
					m_nMaxInputSize = value;
			}
		}
		

		/// <summary>
		/// Opens a local connection (for PocketPC emulation mode). Throws a PipeException on
		/// failure.
		/// </summary>
		public void OpenLocal()
		{
			PipeStatus status;
			// With no license set, IntPtr.Zero is passed to the native open call.
			IntPtr pLicense = IntPtr.Zero;

			if (m_license != null)
				pLicense = m_license.Ptr;

			// The native int is cast straight to PipeStatus. Codes outside the enum still reach
			// ThrowOpenError and are described by their number.
			status = (PipeStatus)SqlCeApi.PipeOpenLocal(m_pPipe, pLicense);

			if (status != PipeStatus.Ok)
				ThrowOpenError(status);
		}


		/// <summary>
		/// Attemps to open a local connection (for PocketPC emulation mode). If successful,
		/// it will return PipeStatus.Ok, if not it will return a valid PipeStatus indicating
		/// the failure.
		/// </summary>
		public PipeStatus TryOpenLocal()
		{
			// This is the same open call as OpenLocal, but it returns the status instead of
			// throwing.
			PipeStatus status;
			IntPtr pLicense = IntPtr.Zero;

			if (m_license != null)
				pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenLocal(m_pPipe, pLicense);
			return status;
		}


		/// <summary>
		/// Attempts to open a connection via the specified serial port.
		/// </summary>
		/// <param name="strPort">The serial port to open e.g. "COM1:"</param>
		/// <param name="nBaudRate">The baud rate with which to communicate with the device,
		/// typically 115000.</param>
		/// <returns>Upon success, returns PipeStatus.Ok. On failure, returns a different member
		/// of the enumeration indicating the error.</returns>
		public PipeStatus TryOpenSerial(string strPort, int nBaudRate)
		{
			PipeStatus status;
			IntPtr pLicense = IntPtr.Zero;
	
			if (m_license != null)
				pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenSerial(m_pPipe, pLicense, strPort, nBaudRate);
			return status;
		}
		
	
		/// <summary>
		/// Opens a connection via the specified serial port. Throws a PipeException on
		/// failure.
		/// </summary>
		/// <param name="strPort">The serial port to open e.g. "COM1:"</param>
		/// <param name="nBaudRate">The baud rate with which to communicate with the device,
		/// typically 115000.</param>
		public void OpenSerial(string strPort, int nBaudRate)
		{
			// OpenSerial goes through the Try variant, so both share the same license handling.
			PipeStatus status = TryOpenSerial(strPort, nBaudRate);

			if (status != PipeStatus.Ok)
				ThrowOpenError(status);
		}


		/// <summary>
		/// Opens a connection to a physical device via RAPI. Throws a PipeException on failure.
		/// </summary>
		public void OpenRAPI()
		{
			PipeStatus status;
			IntPtr pLicense = IntPtr.Zero;

			if (m_license != null)
				pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenRAPI(m_pPipe, pLicense);

			if (status != PipeStatus.Ok)
				ThrowOpenError(status);
		}


		/// <summary>
		/// Attempts to open a connection to a physical device via RAPI. If successful, it returns
		/// PipeStatus.Ok; if not, it returns a specific PipeStatus indicating the error.
		/// </summary>
		public PipeStatus TryOpenRAPI()
		{
			PipeStatus status;
			IntPtr pLicense = IntPtr.Zero;

			if (m_license != null)
				pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenRAPI(m_pPipe, pLicense);
			return status;
		}


		/// <summary>
		/// Opens a connection via TCP/IP. Throws a PipeException on failure.
		/// </summary>
		/// <param name="ipAddress">The IP address with which to contact the device.</param>
		/// <param name="nPort">The port on which the Pipe server will be listening.</param>
		public void OpenSocket(IPAddress ipAddress, int nPort)
		{
			PipeStatus status;
			IntPtr pLicense = IntPtr.Zero;
	
			if (m_license != null)
				pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenSocketByAddr(m_pPipe, pLicense, 
				ipAddress.ToString(), nPort);

			if (status != PipeStatus.Ok)
				ThrowOpenError(status);
		}


		/// <summary>
		/// Attempts to open a connection via TCP/IP. If successful, it returns PipeStatus.Ok; if
		/// not, it returns a specific PipeStatus indicating the error.
		/// </summary>
		/// <param name="ipAddress">The IP address with which to contact the device.</param>
		/// <param name="nPort">The port on which the Pipe server will be listening.</param>
		public PipeStatus TryOpenSocket(IPAddress ipAddress, int nPort)
		{
			PipeStatus status;
			IntPtr pLicense = IntPtr.Zero;
	
			if (m_license != null)
				pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenSocketByAddr(m_pPipe, pLicense, 
				ipAddress.ToString(), nPort);
			return status;
		}


		/// <summary>
		/// Opens a connection via TCP/IP. Throws a PipeException on failure.
		/// </summary>
		/// <param name="strServerName">The name with which to contact the device.</param>
		/// <param name="nPort">The port on which the Pipe server will be listening.</param>
		public void OpenSocket(string strServerName, int nPort)
		{
			PipeStatus status;
			IntPtr pLicense = IntPtr.Zero;

			if (m_license != null)
				pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenSocketByName(m_pPipe, pLicense, 
				strServerName, nPort);

			if (status != PipeStatus.Ok)
				ThrowOpenError(status);
		}
		
		
		/// <summary>
		/// Attempts to open a connection via TCP/IP. If successful, it returns PipeStatus.Ok; if
		/// not, it returns a specific PipeStatus indicating the error.
		/// </summary>
		/// <param name="strServerName">The name with which to contact the device.</param>
		/// <param name="nPort">The port on which the Pipe server will be listening.</param>
		public PipeStatus TryOpenSocket(string strServerName, int nPort)
		{
			PipeStatus status;
			IntPtr pLicense = IntPtr.Zero;

			if (m_license != null)
				pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenSocketByName(m_pPipe, pLicense, 
				strServerName, nPort);
			return status;
		}

	
		/// <summary>
		/// Gets a message that describes the PipeStatus.
		/// </summary>
		/// <param name="status">The PipeStatus for which to get a readable message.</param>
		public static string GetPipeStatusMessage(PipeStatus status)
		{
			string strError = "Unknown Pipe error.";

			switch (status)
			{
			case PipeStatus.MissingDLL:
				strError = "The server DLL is missing.";
				break;

			case PipeStatus.WrongDLLVersion:
				strError = "The server DLL is of the wrong version.";
				break;

			case PipeStatus.OutOfMemory:
				strError = "Out of memory opening Pipe.";
				break;
	
			case PipeStatus.AlreadyConnected:
				strError = "Pipe already connected.";
				break;

			case PipeStatus.InstallFailed:
				strError = "Device installation failed.";
				break;

			case PipeStatus.InvalidLicense:
				strError = "Invalid license.";
				break;

			case PipeStatus.InvalidPointer:
				strError = "Invalid Pipe pointer.";
				break;

			case PipeStatus.RapiInitFailed:
				strError = "RapiInit failed.";
				break;

			case PipeStatus.RapiInvokeFailed:
				strError = "RapiInvoke failed.";
				break;

			case PipeStatus.RapiTimeout:
				strError = "RAPI timed out waiting for device.";
				break;

			case PipeStatus.StartFailed:
				strError = "Failed to start device server.";
				break;

			case PipeStatus.TcpIpInitializeFail:
				strError = "Failed to initialize TCP/IP";
				break;

			case PipeStatus.TcpIpConnectFail:
				strError = "Failed to connect via TCP/IP";
				break;

			case PipeStatus.TcpIpGetHostFail:
				strError = "Failed to get the host address";
				break;

			default:
				// Any status without its own case, including Ok, falls back to the enum name. An
				// undefined value yields its number as text, for example "57".
				strError = status.ToString();
				break;
			}

			return strError;
		}


		/// <summary>
		/// Convert the status to an appropriate message and throw an exception.
		/// </summary>
		/// <param name="status">The error status.</param>
		private void ThrowOpenError(PipeStatus status)
		{
			// Just throw an exception with an appropriate message.
			throw new PipeException(GetPipeStatusMessage(status));
		}


		/// <summary>
		/// Closes the pipe connection.
		/// </summary>
		public bool Close()
		{
			// Closing a pipe that is not open makes no native call and returns true, so repeated
			// Close calls succeed.
			if (IsOpen)
			{
				// The cached server version and server index are dropped only when the native close
				// succeeds. On failure they stay and false is returned.
				if (SqlCeApi.PipeClose(m_pPipe) == true)
				{
					m_pipeServerVersion = null;				// Flush cached version information.
					m_iServer = -1;							// The next connection selects its server again.
				}
				else
					return false;							// Failure.
			}
			
			return true;
		}


		/// <summary>
		/// Gets a value indicating whether or not the pipe is open.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return SqlCeApi.PipeIsOpen(m_pPipe) != 0;
			}
		}


		/// <summary>
		/// Gets a value indicating whether or not the pipe is running.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				return SqlCeApi.PipeIsRunning(m_pPipe) != 0;
			}
		}


		/// <summary>
		/// Gets a value indicating whether or not the pipe has been aborted.
		/// </summary>
		public bool IsAborted
		{
			get
			{
				return SqlCeApi.PipeIsAborted(m_pPipe) != 0;
			}
		}
		

		/// <summary>
		/// Counts the number of errors that the server has returned.
		/// </summary>
		public int ErrorCount
		{
			get
			{
				return SqlCeApi.PipeCountErrors(m_pPipe);
			}
		}


		/// <summary>
		/// Counts the number of commands that the server has returned.
		/// </summary>
		public int MessageCount
		{
			get
			{
				return SqlCeApi.PipeCountCommands(m_pPipe);
			}
		}


		/// <summary>
		/// Gets the underlying Pipe object pointer.
		/// </summary>
		public IntPtr PipePtr
		{
			get
			{
				return m_pPipe;
			}
		}
	

		/// <summary>
		/// Sets the maximum timeout for this Pipe connection.
		/// </summary>
		public int Timeout
		{
			set
			{
				SqlCeApi.PipeSetTimeout(m_pPipe, value);
			}
		}

		
		/// <summary>
		/// Sets or gets the license for this Pipe.
		/// </summary>
		public ProductLicense License
		{
			set
			{
				m_license = value;
			}
			get
			{
				return m_license;
			}
		}


		/// <summary>
		/// Sends an echo request to the server and waits to see if an echo comes back.
		/// </summary>
		/// <returns>True on success or false on failure.</returns>
		public bool Echo()
		{
			if (!IsOpen)
				throw new PipeException("Pipe not open.");

			// Echo throws only when the pipe is not open. A zero native result, meaning no echo
			// came back, gives false.
			if (SqlCeApi.PipeEcho(m_pPipe) == 0)
				return false;

			return true;	// Success.
		}


		/// <summary>
		/// Writes a message to the server. Throws a PipeException on failure.
		/// </summary>
		/// <param name="code">The command to send.</param>
		public void Write(CommandCode code)
		{
			if (!IsOpen)
				throw new PipeException("Pipe not open.");

			if (!SqlCeApi.PipeWrite(m_pPipe, (int)code))
				throw new PipeException("Pipe write failed.");
		}


		/// <summary>
		/// Waits for a response from the server of the specified CommandCode.
		/// </summary>
		/// <param name="code">The CommandCode for which to wait.</param>
		public bool WaitFor(CommandCode code)
		{
			if (!IsOpen)
				throw new PipeException("Pipe not open.");

			// Blocks until the native side reports the given code. Zero from the native call means
			// it did not arrive.
			int nResult = SqlCeApi.PipeWaitFor(m_pPipe, (int)code);
			
			if (nResult == 0)
				return false;

			return true;
		}


		/// <summary>
		/// Waits for any command or error from the server. Returns true when there is
		/// a command or an error.
		/// </summary>
		public bool WaitForAny()
		{
			if (!IsOpen)
				throw new PipeException("Pipe not open.");

			// Code 0 asks the native side to return on any command or error rather than a specific
			// code.
			int nResult = SqlCeApi.PipeWaitFor(m_pPipe, 0);

			if (nResult == 0)
				return false;

			return true;
		}


		/// <summary>
		/// Gets the device name for wherever the pipe is currently pointed.
		/// </summary>
		/// <returns>The device name. Throws a PipeException on failure.</returns>
		public string GetDeviceName()
		{
			string strDeviceName = "";

			// Ask the device about itself.
			Write(CommandCode.GetDeviceName);

			if (WaitFor(CommandCode.GetDeviceName))
			{
				PipeMessage message = GetMessage();
				
				// Layout of the reply: a 4-byte byte count in machine byte order, then the UTF-16
				// text at offset 4. For example, "PPC" plus its terminator has count 8, which is
				// trimmed to 6 and decodes to 3 characters. A count of 2 or less is used as is. If
				// the count exceeds the bytes received, GetString throws
				// ArgumentOutOfRangeException.
				int nLength = BitConverter.ToInt32(message.Data, 0);

				// If the Message\Data has a null terminator, remove it.
				if (nLength > 2)
					nLength -= 2;

				strDeviceName = Encoding.Unicode.GetString(message.Data, 4, nLength);
			}
			else
				throw new PipeException("Failed to get device name.");

			return strDeviceName;
		}


		/// <summary>
		/// Selects an EDB server on the device. Unique connections to SQL CE are accomplished
		/// by changing the filename for the EDB server, and defining a unique identifier
		/// for the device build. This functions sets up the pipe to talk to a particular SQL CE
		/// server and pools its connections appropriately.
		/// </summary>
		/// <param name="iIndex">The EDB server index.</param>
		public bool SelectServer(int iIndex)
		{
			int nResult;

			// Reselecting the last acknowledged index returns true without contacting the device.
			if (iIndex == m_iServer)
				return true;

			nResult = SqlCeApi.PipeSelectServer(m_pPipe, iIndex);

			// The native result means: -1 is a timeout and throws; 1 records the new index; any
			// other value returns false and keeps the previous index.
			if (nResult == -1)
				throw new PipeException("Timeout waiting for SelectServer acknowledgement.");

			if (nResult == 1)
				m_iServer = iIndex;

			return (nResult == 1);
		}


		/// <summary>
		/// Gets a message from the server. May be either a CommandCode or 
		/// user-defined response.
		/// </summary>
		public PipeMessage GetMessage()
		{
			int code = 0; 
			int size = 0;
			byte[] buffer = null;

			if (!IsOpen)
				throw new PipeException("Pipe not open.");

			// The peek reports the code and size of the pending command, so the buffer is
			// allocated at exactly that size. A size of 0 gives an empty array.
			if (SqlCeApi.PipePeekCommand(m_pPipe, ref code, ref size) == true)
			{
				// Get the command.
				buffer = new Byte[size];
				SqlCeApi.PipeGetCommand(m_pPipe, buffer, size);
			}
			else
				throw new PipeException("PipePeekCommand failed.");

			return new PipeMessage(code, buffer);
		}


		/// <summary>
		/// Gets an error from the server. May be either a CommandCode or 
		/// user-defined response.
		/// </summary>
		public PipeMessage GetError()
		{
			int code = 0; 
			int size = 0;
			byte[] buffer = null;

			if (!IsOpen)
				throw new PipeException("Pipe not open.");

			// Check the status.
			if (SqlCeApi.PipePeekError(m_pPipe, ref code, ref size) == true)
			{
				// Get the error.
				buffer = new Byte[size];
				SqlCeApi.PipeGetError(m_pPipe, buffer, size);	// Get the error.
			}
			else
				throw new PipeException("PipePeekError failed.");

			return new PipeMessage(code, buffer);
		}


		/// <summary>
		/// Checks if the specified file exists on the Windows CE device.
		/// </summary>
		/// <param name="strFileName">The full path of the file on the Windows CE device.</param>
		/// <returns>True if the file exists. If the function fails, or the file does not exist, false
		/// is returned.</returns>		
		public bool CeFileExists(string strFileName)
		{
			if (!IsOpen)
				throw new PipeException("Pipe not open.");

			return 0 != SqlCeApi.PipeCeFileExists(m_pPipe, strFileName);
		}


		/// <summary>
		/// Copies a file from the local pc to a Windows CE device.
		/// </summary>
		/// <param name="strPcFileName">The full path of the PC file to copy.</param>
		/// <param name="strCeFileName">The full path of the target file on the CE device
		/// e.g. "\\My Documents\\MyFile.dat".</param>
		/// <returns>True on success, or false on failure.</returns>
		public bool CopyFileToCe(string strPcFileName, string strCeFileName)
		{
			if (!IsOpen)
				throw new PipeException("Pipe not open.");

			return 0 != SqlCeApi.PipeCopyFileToCe(m_pPipe, strPcFileName, strCeFileName);
		}


		/// <summary>
		/// Gets the Windows CE OS Version information.
		/// </summary>
		public CEOSVERSIONINFO CeOsVersionInfo
		{
			get
			{
				if (!IsOpen)
					throw new PipeException("Pipe not open.");
	
				CEOSVERSIONINFO i;
				SqlCeApi.PipeGetCeOsVersion(m_pPipe, out i);
				return i;
			}
		}


		/// <summary>
		/// Copies a file from one path to another.
		/// </summary>
		/// <param name="strSrcFileName">The fully qualified source filename.</param>
		/// <param name="strTgtFileName">The fully qualified destination filename.</param>
		/// <param name="bFailIfExists">Specify true to prevent overwritting an existing file.</param>
		/// <returns>True indicates success or False indicates failure.</returns>
		public bool CopyFile(string strSrcFileName, string strTgtFileName, bool bFailIfExists)
		{
			return 0 != SqlCeApi.PipeCopyFile(m_pPipe, strSrcFileName, strTgtFileName, 
				bFailIfExists == true ? 1 : 0);
		}


		/// <summary>
		/// Deletes an existing file. 
		/// </summary>
		/// <param name="strFileName">The file to be deleted.</param>
		/// <returns>True indicates success or False indicates failure.</returns>
		public bool DeleteFile(string strFileName)
		{
			return 0 != SqlCeApi.PipeDeleteFile(m_pPipe, strFileName);
		}


		/// <summary>
		/// Intercept the default timeout callback so that we can fire a PipeTimeout event.
		/// </summary>
		/// <param name="dwTimeout">The timeout in milliseconds.</param>
		private int TimeoutCallback(ref int dwTimeout)
		{
			// Check if we have an event to fire.
			if (m_PipeTimeoutHandler == null)
				return 0;

			// Construct the EventArgs.
			PipeTimeoutEventArgs args = new PipeTimeoutEventArgs(this, dwTimeout);

			// Fire the event.
			m_PipeTimeoutHandler(this, args);

			// Obtain result.
			if (args.Cancel == true)
				return 0;

			// A handler may change Timeout in the event args, and the new value is written back
			// through the ref parameter. Zero is returned when there is no handler or the handler
			// sets Cancel. Otherwise 1 is returned.
			dwTimeout = args.Timeout;
			
			return 1;
		}


		/// <summary>
		/// Intercept the abort callback so that we can fire the PipeAbort event.
		/// </summary>
		/// <param name="hr">The result code describing the abort.</param>
		private void AbortCallback(int hr)
		{
			// With no subscriber the abort is ignored on the managed side.
			if (m_PipeAbortHandler == null)
				return;

			PipeAbortEventArgs args = new PipeAbortEventArgs(this, hr);
			m_PipeAbortHandler(this, args);
		}


		/// <summary>
		/// Gets the DLL version information for this copy of the library.
		/// </summary>
		public PipeVersion ClientVersion
		{
			get
			{
				PIPEVERSION version;

				// When the native call fails, version 0.0.0 is returned in place of a real
				// version.
				if (0 != SqlCeApi.PipeGetClientVersion(out version))
					return new PipeVersion(version.nMajor, version.nMinor, version.nBuild);
				else
					return new PipeVersion(0, 0, 0);
			}
		}


		/// <summary>
		/// Gets the version of the SQL CE DLLs running on the device.
		/// </summary>
		public PipeVersion ServerVersion
		{
			get
			{
				// Check if we've already grabbed and cached the server version.
				if (m_pipeServerVersion != null)
					return m_pipeServerVersion;

				PIPEVERSION version;

				// A failed lookup caches 0.0.0 as well, so later reads do not query the device
				// again until a successful Close.
				if (0 != SqlCeApi.PipeGetServerVersion(m_pPipe, out version))
					m_pipeServerVersion = new PipeVersion(version.nMajor, version.nMinor, version.nBuild);
				else
					m_pipeServerVersion = new PipeVersion(0, 0, 0);

				return m_pipeServerVersion;
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// Implement IDisposable.
		/// <summary>
		/// Disposes the Pipe.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// The finalizer is suppressed after an explicit dispose, so the native pipe is never
			// released twice.
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// The result of opening a pipe.
	/// </summary>
	public enum PipeStatus
	{
		Ok = 0,
		MissingDLL,
		WrongDLLVersion,
		OutOfMemory,
		AlreadyConnected,
		InstallFailed,
		InvalidLicense,
		InvalidPointer,
		RapiInitFailed,
		RapiInvokeFailed,
		RapiTimeout,
		StartFailed,
		TcpIpInitializeFail,
		TcpIpConnectFail,
		TcpIpGetHostFail
	}

	/// <summary>
	/// The codes of the messages that pass between the pipe and the device's server.
	/// </summary>
	public enum CommandCode
	{
		Ok = 10,
		Fail = 11,
		Progress = 12,
		GetDeviceName = 20,
		GetOleDbError = 30,
		OleDbError = 31,
		SchemaGetTables = 40,
		SchemaTableList = 41,
		SchemaTableInfo = 42,
		BeginTransaction = 50,
		Commit = 51,
		Rollback = 52,
		GetCommandParameterInfo = 60
	}

	public delegate void PipeTimeoutEventHandler(object sender, PipeTimeoutEventArgs e);
	public delegate void PipeAbortEventHandler(object sender, PipeAbortEventArgs e);

	/// <summary>
	/// Native callbacks of the pipe.
	/// </summary>
	internal delegate int PipeTimeoutCallback(ref int dwTimeout);
	internal delegate void PipeAbortCallback(int hr);

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal struct PIPEVERSION
	{
		public int nMajor;
		public int nMinor;
		public int nBuild;
	}

	/// <summary>
	/// The Windows CE OSVERSIONINFO.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct CEOSVERSIONINFO
	{
		public uint dwOSVersionInfoSize;
		public uint dwMajorVersion;
		public uint dwMinorVersion;
		public uint dwBuildNumber;
		public uint dwPlatformId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string szCSDVersion;
	}
}
