/*
 * Checks that session reports published to a local MQTT broker reach Globals.queConnections only
 * when they should, and that the queued connections are classed and parsed correctly. One client
 * subscribes to Globals.IotTopic while a second client publishes six reports. The test then waits
 * for the queue to fill before closing both clients. The second test checks that a missing broker
 * fails Connect, and that Publish without Connect returns an error text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Connection_Monitor.Tests
{
	public class MqttTests
	{
		/// <summary>
		/// Only the IdTag, client and server vary, so the assertions can tell the queued reports
		/// apart.
		/// </summary>
		static string Report(string strIdTag, string strClient, string strServer)
		{
			return "{\"Timestamp\":\"2026-12-14T10:00:00Z\",\"IdTag\":\"" + strIdTag + "\",\"Client\":\"" + strClient + "\",\"ClientGrid\":\"FN31pr\",\"Server\":\"" + strServer +
				"\",\"ServerGrid\":\"IO91wm\",\"Frequency\":14105500,\"Mode\":\"VARA\",\"SessionSeconds\":125}";
		}

		[Fact]
		public void SessionReportsAreClassedAndQueued()
		{
			// The queue is shared through Globals, so it is emptied under its lock before any
			// report can arrive.
			lock (Globals.objQueueLock)
				Globals.queConnections.Clear();
			MQTT objMonitor = new MQTT("127.0.0.1");
			MQTT objSender = new MQTT("127.0.0.1");
			Assert.True(objMonitor.Connect(Globals.IotTopic));
			Assert.True(objSender.Connect(new string[] { "winlink/unused" }));
			try
			{
				// An empty string from Publish means success.
				Assert.Equal("", objSender.Publish("winlink/session/hf", Report("RO-1", "W1AW", "G4ABC")));
				objSender.Publish("winlink/session/vhf", Report("CMS-2", "W1AW", "G4ABC"));         // another topic
				objSender.Publish("winlink/session/hf", Report("P2P-3", "W1AW", "G4ABC-R"));        // radio-only SSID wins
				objSender.Publish("winlink/session/hf", Report("P2P-4", "W1AW", "G4ABC"));
				objSender.Publish("winlink/session/hf", Report("CMS-5", "W1AW-7", "G4ABC").Replace("2026-12-14T10:00:00Z", "not a date"));
				objSender.Publish("winlink/session/hf", Report("CMS-6", "W1AW-7", "G4ABC"));
				// Polls for up to 50 × 100 ms = 5 s until four reports arrive. The extra 300 ms
				// lets a wrongly queued fifth report land before the check.
				for (int intTry = 0; intTry < 50 && Globals.queConnections.Count < 4; intTry++)
					Thread.Sleep(100);
				Thread.Sleep(300);
			}
			finally
			{
				// Closing in finally releases both broker connections even when an assertion
				// fails.
				objMonitor.Close();
				objSender.Close();
			}
			List<Connection> lstQueued;
			lock (Globals.objQueueLock)
				lstQueued = new List<Connection>(Globals.queConnections);
			// CMS-2 and CMS-5, the report with the unparseable timestamp, are expected to be
			// dropped, and the rest keep their publish order.
			Assert.Equal(new[] { "RO-1", "P2P-3", "P2P-4", "CMS-6" }, lstQueued.ConvertAll(c => c.IdTag));
			Assert.Equal(new[] { "RO", "RO", "P2P", "CMS" }, lstQueued.ConvertAll(c => c.ConnectionType));
			Assert.Equal(new[] { true, true, false, false }, lstQueued.ConvertAll(c => c.blnRadioOnly));
			Assert.True(lstQueued[2].blnP2P);
			// The timestamp is read as UTC, and its raw text is also kept in Timestamp.
			Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc), lstQueued[0].ConnectionTime);
			Assert.Equal(DateTimeKind.Utc, lstQueued[0].ConnectionTime.Kind);
			Assert.Equal("2026-12-14T10:00:00Z", lstQueued[0].Timestamp);
			Assert.Equal(14105500, lstQueued[0].Frequency);
		}

		[Fact]
		public void NoBrokerMeansNoConnection()
		{
			Assert.False(new MQTT("127.0.0.2").Connect(Globals.IotTopic));
			Assert.StartsWith("Exception publishing", new MQTT("127.0.0.1").Publish("winlink/programs/version", "{}"));
		}
	}
}
