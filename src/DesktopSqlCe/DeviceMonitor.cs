namespace Dallerex.DesktopSqlCe
{
	using System;
	using System.Net;
	using System.Windows.Forms;
	using System.Timers;

	/// <summary>
	/// Provides access to NDCCManMsg announcements from Windows CE devices.
	/// </summary>
	public class DeviceMonitorEventArgs : System.EventArgs
	{
		// Fields.
		private DeviceMonitorMsg	m_message   = DeviceMonitorMsg.None;
		/// <summary>
		/// Stays IPAddress.None when the message-only constructor is used.
		/// </summary>
		private IPAddress			m_ipAddress = IPAddress.None;

		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="message">The command received by the DeviceMonitor.</param>
		public DeviceMonitorEventArgs(DeviceMonitorMsg message)
		{
			m_message = message;
		}

		
		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="message">The command received by the DeviceMonitor.</param>
		/// <param name="ipAddress">The IP address of the device.</param>
		public DeviceMonitorEventArgs(DeviceMonitorMsg message, IPAddress ipAddress)
		{
			m_message = message;
			m_ipAddress = ipAddress;
		}


		/// <summary>
		/// Gets the DMM code associated with this event.
		/// </summary>
		public DeviceMonitorMsg Message
		{
			get
			{
				return m_message;
			}
		}


		/// <summary>
		/// Gets the ip address associated with this event.
		/// </summary>
		public IPAddress Address
		{
			get
			{
				return m_ipAddress;
			}
		}
	}

	/// <summary>
	/// Provides a mechanism for receiving NDCCManMessages from a Windows CE device. This class
	/// is useful for knowing when a Windows CE device has connected to a host and other
	/// changes in the status of the connection.
	/// </summary>
	public class DeviceMonitor : IDisposable
	{
		// Constants.
		public const int Message = 0x631;		// Our message for callbacks.

		// Fields.
		private IntPtr					m_pDccMan		= IntPtr.Zero;
		/// <summary>
		/// Holds the callback delegate so it stays alive while native code can call it. Only the
		/// parameterless constructor sets it; the hWnd constructor leaves it null.
		/// </summary>
		private DccManCallback			m_dccManCallback= null;

		/// <summary>
		/// Fires when a device connects or a command is received.
		/// </summary>
		public event DeviceMonitorEventHandler DeviceMonitorEvent;
		
				
		/// <summary>
		/// Constructor.
		/// </summary>
		public DeviceMonitor()
		{
			m_dccManCallback = new DccManCallback(InternalCallback);

			// In callback mode, native notifications arrive through InternalCallback instead of as
			// window messages.
			m_pDccMan = SqlCeApi.DccManNewCB(
				m_dccManCallback);
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		public DeviceMonitor(IntPtr hWnd)
		{
			// Create the DccMan connection.
			m_pDccMan = SqlCeApi.DccManNew(hWnd);
		}	
		
	
		/// <summary>
		/// Destructor.
		/// </summary>
		~DeviceMonitor()
		{
			Dispose(false);
		}


		/// <summary>
		/// Provides a mechanism for intercepting the low-level DCCMAN callback.
		/// </summary>
		/// <param name="wParam">The DCCMAN code that occurred.</param>
		/// <param name="lParam">The IP address of the device in the case of a DEVICE_CONNECT message.</param>
		private void InternalCallback(int wParam, uint lParam)
		{
			if (this.DeviceMonitorEvent != null)
			{		
				// lParam is always wrapped in an IPAddress, even for messages that carry no
				// address. IPAddress(long) reads the low byte first, so 0x0100007F becomes
				// 127.0.0.1.
				DeviceMonitorEventArgs args = new DeviceMonitorEventArgs(
					(DeviceMonitorMsg)wParam, new IPAddress(lParam));

				// Fire the notification event.
				DeviceMonitorEvent(this, args);
			}
		}


		/// <summary>
		/// Frees unmanaged and managed memory and resources.
		/// </summary>
		protected void Dispose(bool bDisposing)
		{
			// A zero handle means the monitor was already disposed or never created, so Dispose
			// can be called repeatedly.
			if (m_pDccMan == IntPtr.Zero)
				return;

			SqlCeApi.DccManDelete(m_pDccMan);
			m_pDccMan = IntPtr.Zero;
		}

		
		/// <summary>
		/// The finalizer is suppressed after an explicit dispose, so DccManDelete runs at most
		/// once.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// The messages of the connection manager.
	/// </summary>
	public enum DeviceMonitorMsg
	{
		None = 0,
		DeviceConnect = 1,
		DeviceDisconnect = 2
	}

	public delegate void DeviceMonitorEventHandler(object sender, DeviceMonitorEventArgs e);

	/// <summary>
	/// Native callback of the connection manager.
	/// </summary>
	internal delegate void DccManCallback(int wParam, uint lParam);
}
