// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt.Messages): the QoS constants and the
// event-argument classes raised by the stand-in MqttClient.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Unlike M2Mqtt's MqttMsgBase, this stub defines no QOS_LEVEL_EXACTLY_ONCE (0x02) constant.
    /// </summary>
    public abstract class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_MOST_ONCE = 0x00;
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
    }

    public class MqttMsgPublishEventArgs : EventArgs
    {
        public string Topic { get; private set; }
        public byte[] Message { get; private set; }

        public MqttMsgPublishEventArgs(string strTopic, byte[] bytMessage)
        {
            Topic = strTopic;
            Message = bytMessage;
        }
    }

    public class MqttMsgSubscribedEventArgs : EventArgs
    {
        public ushort MessageId { get; private set; }

        public MqttMsgSubscribedEventArgs(ushort intMessageId)
        {
            MessageId = intMessageId;
        }
    }

    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
        public ushort MessageId { get; private set; }

        public MqttMsgUnsubscribedEventArgs(ushort intMessageId)
        {
            MessageId = intMessageId;
        }
    }

    public class MqttMsgPublishedEventArgs : EventArgs
    {
        public ushort MessageId { get; private set; }

        public MqttMsgPublishedEventArgs(ushort intMessageId)
        {
            MessageId = intMessageId;
        }
    }
}
