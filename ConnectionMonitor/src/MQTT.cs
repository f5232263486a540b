/*
 * Connects to an MQTT broker, subscribes to a set of topics and turns each incoming HF session
 * message into a Connection, which it adds to the shared queue Globals.queConnections. Connect
 * must run before Publish or Close. Connect builds the client, hooks the receive handler and
 * stores the topic list, so Close can later unsubscribe from the same topics. The receive handler
 * takes Globals.objQueueLock before touching the queue. Publish sends UTF-8 text and reports a
 * failure as a returned string rather than an exception.
 */
using System;
using System.Linq;
using System.Text;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Connection_Monitor
{
    public class MQTT
    {
        MqttClient client;
        string[] strCurrentTopic;

        String strHost;
        Int32 intPort;
        String strAccount;
        String strPassword;

        /// <summary>
        /// Every argument has a default, so new MQTT() targets the default broker and account; the
        /// values are only stored here and nothing connects until Connect is called.
        /// </summary>
        public MQTT(String HostArg = "iot.winlink.org", Int32 PortArg = 1883, String AccountArg = "Client-user", String PasswordArg = "<MQTT_PASSWORD>")
        {
            strHost = HostArg;
            intPort = PortArg;
            strAccount = AccountArg;
            strPassword = PasswordArg;
        }
        /// <summary>
        /// Returns false if creating or connecting the client fails, or if subscribing fails; after
        /// a subscribe failure the connected client stays assigned, so Close still applies to it.
        /// </summary>
        public bool Connect(string[] strTopic)
        {
            try
            {
                client = new MqttClient(strHost);
                client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;
                client.MqttMsgSubscribed += client_MqttMsgSubscribed;
                client.MqttMsgUnsubscribed += client_MqttMsgUnsubscribed;
                client.MqttMsgPublished += client_MqttMsgPublished;
                // A fresh GUID as the client id keeps each run distinct on the broker even when
                // several sessions share the same account.
                client.Connect(Guid.NewGuid().ToString(), strAccount, strPassword);
                // The topics are stored only after a successful connect, so Close unsubscribes
                // from the list this client actually used.
                strCurrentTopic = strTopic;
            }

            catch
            {
                return false;
            }

            try
            {
                // One QoS entry for every topic.
                client.Subscribe(strTopic, Enumerable.Repeat(
                        MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, strTopic.Length).ToArray());

            }
            catch
            {
                return false;
            }
            return true;
        }
        public void Close()
        {
            if (client != null)
            {
                try
                {
                    // Any exception in this block is swallowed; client is cleared only when
                    // unsubscribe and disconnect both finish without throwing.
                    client.Unsubscribe(strCurrentTopic);
                    if (client.IsConnected)
                    {
                        client.Disconnect();
                    }
                    client = null;
                }
                catch { }

            }
        }
        /// <summary>
        /// Returns an empty string on success, or text starting with "Exception publishing:" on
        /// failure, including when Connect never ran and client is null.
        /// </summary>
        public string Publish(string strTopic, string strMessage)
        {
            byte[] messageinBytes = System.Text.Encoding.UTF8.GetBytes(strMessage);

            try
            {
                // At-least-once delivery with retain false, so the broker does not keep this
                // message for later subscribers.
                client.Publish(strTopic, messageinBytes, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            }
            catch (Exception ex)
            {
                return "Exception publishing: " + ex.Message;
            }

            return "";

        }
        void client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            String strReceived = Globals.ByteArrayToString(e.Message);
            // Only topics under winlink/session/hf are handled; messages on any other subscribed
            // topic are ignored before deserializing.
            if (!e.Topic.StartsWith("winlink/session/hf"))
                return;
            Connection objConnection;
            objConnection = WinlinkInterop.JsonSerializer<Connection>.DeSerialize(strReceived);
            try
            {
                // A missing or unparsable Timestamp throws here and the message is dropped without
                // being queued; a timestamp without an offset is treated as local time when
                // converted to UTC.
                objConnection.ConnectionTime = DateTime.Parse(objConnection.Timestamp);
                objConnection.ConnectionTime = objConnection.ConnectionTime.ToUniversalTime();

                // Radio-only wins over P2P: an IdTag "P2P-..." whose client SSID is radio-only
                // becomes RO with blnP2P false, and only connections matching neither RO nor P2P
                // fall through to CMS.
                if (objConnection.IdTag.StartsWith("RO-") || Globals.RadioOnlySSID(objConnection.Client) || Globals.RadioOnlySSID(objConnection.Server))
                {
                    objConnection.blnRadioOnly = true;
                    objConnection.ConnectionType = "RO";
                    objConnection.blnP2P = false;
                }

                else
                {
                    objConnection.blnRadioOnly = false;
                    if (objConnection.IdTag.StartsWith("P2P-"))
                    {
                        objConnection.ConnectionType = "P2P";
                        objConnection.blnP2P = true;
                    }
                    else
                    {
                        objConnection.ConnectionType = "CMS";
                        objConnection.blnP2P = false;
                    }
                }
            }
            catch
            {
                return;
            }

            // The lock keeps this enqueue from racing any other code that uses the same lock on
            // the queue.
            lock (Globals.objQueueLock)
            {
                Globals.queConnections.Enqueue(objConnection);
            }




            return;

        }
        void client_MqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs e)
        {

        }
        void client_MqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs e)
        {

        }
        void client_MqttMsgPublished(object sender, MqttMsgPublishedEventArgs e)
        {

        }

    }
}
