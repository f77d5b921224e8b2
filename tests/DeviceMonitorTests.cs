using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace Dallerex.DesktopSqlCe.Tests
{
	/// <summary>
	/// The stand-in connection manager reports a client that connects to the port of
	/// DSSCE_DEVICE_PORT on this machine as a device, with its address, and its disconnection.
	/// </summary>
	public class DeviceMonitorTests
	{
		[Fact]
		public void ReportsADeviceConnectingAndDisconnecting()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Environment.SetEnvironmentVariable("DSSCE_DEVICE_PORT", port.ToString());

			List<DeviceMonitorEventArgs> events = new List<DeviceMonitorEventArgs>();
			using (DeviceMonitor monitor = new DeviceMonitor())
			{
				monitor.DeviceMonitorEvent += (sender, e) => { lock (events) events.Add(e); };

				using (TcpClient device = new TcpClient())
					device.Connect(IPAddress.Loopback, port);

				for (int i = 0; i < 100 && events.Count < 2; i++)
					Thread.Sleep(50);
			}

			Assert.Equal(2, events.Count);
			Assert.Equal(DeviceMonitorMsg.DeviceConnect, events[0].Message);
			Assert.Equal("127.0.0.1", events[0].Address.ToString());
			Assert.Equal(DeviceMonitorMsg.DeviceDisconnect, events[1].Message);
		}
	}
}
