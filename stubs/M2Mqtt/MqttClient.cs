// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt): a small MQTT 3.1.1 client over TCP
// port 1883 (clean session, no keep-alive, QoS 0 and 1) with a background receive thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttClient
    {
        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;
        public event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;

        private const int intTimeoutMs = 5000;
        private readonly string strHost;
        private readonly object objWriteLock = new object();
        private readonly object objAckLock = new object();
        // Acknowledgements seen, keyed by packet type << 16 | packet id; the value is the return code.
        private readonly Dictionary<int, byte> dicAcks = new Dictionary<int, byte>();
        private TcpClient objTcp;
        private NetworkStream objStream;
        private Thread objReceiver;
        private ushort intLastId;
        private volatile bool blnConnected;

        public bool IsConnected
        {
            get { return blnConnected; }
        }

        public MqttClient(string strBrokerHostName)
        {
            strHost = strBrokerHostName;
        }

        public byte Connect(string strClientId, string strUsername, string strPassword)
        {
            objTcp = new TcpClient();
            IAsyncResult objResult = objTcp.BeginConnect(strHost, 1883, null, null);
            if (!objResult.AsyncWaitHandle.WaitOne(intTimeoutMs))
            {
                objTcp.Close();
                throw new IOException("Timed out connecting to " + strHost + ":1883");
            }
            objTcp.EndConnect(objResult);
            objStream = objTcp.GetStream();
            blnConnected = true;
            objReceiver = new Thread(ReceiveLoop) { IsBackground = true, Name = "MqttClient receive" };
            objReceiver.Start();

            // M2Mqtt's three-argument Connect asks the broker for a 60-second keep-alive and pings
            // it, while this stub asks for none.
            MemoryStream objBody = new MemoryStream();
            objBody.Write(new byte[] { 0, 4, (byte)'M', (byte)'Q', (byte)'T', (byte)'T', 4 }, 0, 7);
            objBody.WriteByte((byte)(0x02 | (strUsername != null ? 0x80 : 0) | (strPassword != null ? 0x40 : 0)));
            objBody.Write(new byte[] { 0, 0 }, 0, 2);     // keep-alive 0: the broker never expects pings
            WriteString(objBody, strClientId);
            if (strUsername != null)
                WriteString(objBody, strUsername);
            if (strPassword != null)
                WriteString(objBody, strPassword);
            Send(0x10, objBody);

            byte bytCode;
            if (!WaitAck(0x20 << 16, out bytCode))
            {
                Close();
                throw new IOException("No CONNACK from " + strHost);
            }
            // M2Mqtt's Connect returns a non-zero CONNACK code without throwing, while this stub
            // closes the socket and throws IOException.
            if (bytCode != 0)
            {
                Close();
                throw new IOException("Broker refused the connection, code " + bytCode);
            }
            return bytCode;
        }

        /// <summary>
        /// M2Mqtt's Subscribe returns the message id at once and reports the SUBACK only through
        /// MqttMsgSubscribed, while this one blocks up to 5 s for it and throws if none comes or
        /// the broker answers 0x80.
        /// </summary>
        public ushort Subscribe(string[] strTopics, byte[] bytQosLevels)
        {
            ushort intId = NextId();
            MemoryStream objBody = new MemoryStream();
            objBody.Write(new byte[] { (byte)(intId >> 8), (byte)intId }, 0, 2);
            for (int intIndex = 0; intIndex < strTopics.Length; intIndex++)
            {
                WriteString(objBody, strTopics[intIndex]);
                objBody.WriteByte(bytQosLevels[intIndex]);
            }
            Send(0x82, objBody);
            byte bytCode;
            if (!WaitAck(0x90 << 16 | intId, out bytCode) || bytCode == 0x80)
                throw new IOException("Subscription failed or no SUBACK from " + strHost);
            return intId;
        }

        /// <summary>
        /// This Unsubscribe waits up to 5 s for the UNSUBACK and ignores a timeout, while M2Mqtt's
        /// returns the message id at once.
        /// </summary>
        public ushort Unsubscribe(string[] strTopics)
        {
            ushort intId = NextId();
            MemoryStream objBody = new MemoryStream();
            objBody.Write(new byte[] { (byte)(intId >> 8), (byte)intId }, 0, 2);
            foreach (string strTopic in strTopics)
                WriteString(objBody, strTopic);
            Send(0xA2, objBody);
            byte bytCode;
            WaitAck(0xB0 << 16 | intId, out bytCode);
            return intId;
        }

        /// <summary>
        /// QoS 2 gets no PUBREC/PUBREL/PUBCOMP exchange here, so M2Mqtt's exactly-once delivery is
        /// not given, and a QoS 1 message is never resent when no PUBACK comes, unlike M2Mqtt,
        /// which retries.
        /// </summary>
        public ushort Publish(string strTopic, byte[] bytMessage, byte bytQosLevel, bool blnRetain)
        {
            ushort intId = bytQosLevel > 0 ? NextId() : (ushort)0;
            MemoryStream objBody = new MemoryStream();
            WriteString(objBody, strTopic);
            if (bytQosLevel > 0)
                objBody.Write(new byte[] { (byte)(intId >> 8), (byte)intId }, 0, 2);
            objBody.Write(bytMessage, 0, bytMessage.Length);
            Send((byte)(0x30 | (bytQosLevel << 1) | (blnRetain ? 1 : 0)), objBody);
            if (bytQosLevel == 0)
                Raise(MqttMsgPublished, new MqttMsgPublishedEventArgs(intId));
            return intId;
        }

        public void Disconnect()
        {
            try
            {
                Send(0xE0, new MemoryStream());
            }
            finally
            {
                Close();
                if (objReceiver != null && objReceiver != Thread.CurrentThread)
                    objReceiver.Join(intTimeoutMs);
            }
        }

        private void ReceiveLoop()
        {
            try
            {
                byte[] bytHeader = new byte[1];
                while (ReadFully(bytHeader))
                {
                    int intLength = 0;
                    byte[] bytDigit = new byte[1];
                    for (int intShift = 0; ; intShift += 7)
                    {
                        if (!ReadFully(bytDigit))
                            return;
                        intLength |= (bytDigit[0] & 0x7F) << intShift;
                        if ((bytDigit[0] & 0x80) == 0)
                            break;
                    }
                    byte[] bytBody = new byte[intLength];
                    if (!ReadFully(bytBody))
                        return;
                    int intType = bytHeader[0] & 0xF0;
                    if (intType == 0x30)
                    {
                        int intQos = (bytHeader[0] >> 1) & 3;
                        int intTopicLength = bytBody[0] << 8 | bytBody[1];
                        string strTopic = Encoding.UTF8.GetString(bytBody, 2, intTopicLength);
                        int intStart = 2 + intTopicLength + (intQos > 0 ? 2 : 0);
                        byte[] bytMessage = new byte[intLength - intStart];
                        Array.Copy(bytBody, intStart, bytMessage, 0, bytMessage.Length);
                        if (intQos == 1)
                            Send(0x40, new MemoryStream(bytBody, 2 + intTopicLength, 2));
                        Raise(MqttMsgPublishReceived, new MqttMsgPublishEventArgs(strTopic, bytMessage));
                        continue;
                    }
                    ushort intId = intLength >= 2 ? (ushort)(bytBody[0] << 8 | bytBody[1]) : (ushort)0;
                    if (intType == 0x20)
                        SetAck(0x20 << 16, bytBody[1]);
                    else if (intType == 0x40)
                        Raise(MqttMsgPublished, new MqttMsgPublishedEventArgs(intId));
                    else if (intType == 0x90)
                    {
                        SetAck(0x90 << 16 | intId, bytBody[2]);
                        Raise(MqttMsgSubscribed, new MqttMsgSubscribedEventArgs(intId));
                    }
                    else if (intType == 0xB0)
                    {
                        SetAck(0xB0 << 16 | intId, 0);
                        Raise(MqttMsgUnsubscribed, new MqttMsgUnsubscribedEventArgs(intId));
                    }
                    // PINGRESP (0xD0) and anything else needs no answer.
                }
            }
            catch
            {
                // The socket closed or broke; the loop ends quietly.
            }
            finally
            {
                Close();
            }
        }

        private bool ReadFully(byte[] bytBuffer)
        {
            int intRead = 0;
            while (intRead < bytBuffer.Length)
            {
                int intCount = objStream.Read(bytBuffer, intRead, bytBuffer.Length - intRead);
                if (intCount <= 0)
                    return false;
                intRead += intCount;
            }
            return true;
        }

        private void Send(byte bytHeader, MemoryStream objBody)
        {
            MemoryStream objPacket = new MemoryStream();
            objPacket.WriteByte(bytHeader);
            objBody.Position = 0;
            long lngLength = objBody.Length;
            do
            {
                byte bytDigit = (byte)(lngLength % 128);
                lngLength /= 128;
                objPacket.WriteByte(lngLength > 0 ? (byte)(bytDigit | 0x80) : bytDigit);
            } while (lngLength > 0);
            objBody.CopyTo(objPacket);
            lock (objWriteLock)
            {
                if (!blnConnected)
                    throw new IOException("Not connected to the broker");
                objStream.Write(objPacket.GetBuffer(), 0, (int)objPacket.Length);
            }
        }

        private static void WriteString(MemoryStream objBody, string strText)
        {
            byte[] bytText = Encoding.UTF8.GetBytes(strText);
            objBody.WriteByte((byte)(bytText.Length >> 8));
            objBody.WriteByte((byte)bytText.Length);
            objBody.Write(bytText, 0, bytText.Length);
        }

        private ushort NextId()
        {
            lock (objWriteLock)
            {
                if (++intLastId == 0)
                    intLastId = 1;
                return intLastId;
            }
        }

        private void SetAck(int intKey, byte bytCode)
        {
            lock (objAckLock)
            {
                dicAcks[intKey] = bytCode;
                Monitor.PulseAll(objAckLock);
            }
        }

        private bool WaitAck(int intKey, out byte bytCode)
        {
            DateTime dtmEnd = DateTime.UtcNow.AddMilliseconds(intTimeoutMs);
            lock (objAckLock)
            {
                while (!dicAcks.TryGetValue(intKey, out bytCode))
                {
                    TimeSpan tsLeft = dtmEnd - DateTime.UtcNow;
                    if (!blnConnected || tsLeft <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(objAckLock, tsLeft);
                }
                dicAcks.Remove(intKey);
                return true;
            }
        }

        private void Raise<T>(EventHandler<T> objHandler, T objArgs) where T : EventArgs
        {
            try
            {
                if (objHandler != null)
                    objHandler(this, objArgs);
            }
            catch
            {
                // A failing handler must not end the receive thread.
            }
        }

        private void Close()
        {
            blnConnected = false;
            if (objTcp != null)
                objTcp.Close();
            lock (objAckLock)
            {
                Monitor.PulseAll(objAckLock);
            }
        }
    }
}
