/*
 * Carries a private copy of incoming data to the handlers of a pending change, without any
 * fingerprint.
 */
using System;

namespace MD5lib
{
    public class MD5ChangingEventArgs: EventArgs
    {
        public readonly byte[] NewData;

        /// <summary>
        /// Copies element by element, so later edits to the caller's array don't reach handlers.
        /// </summary>
        public MD5ChangingEventArgs(byte[] data)
        {
            byte[] tempData = new byte[data.Length];
            for(int i =0; i < data.Length; i++)
            {
                tempData[i] = data[i];
            }
            NewData = tempData;
        }
        public MD5ChangingEventArgs(string data)
        {
            byte[] tempData = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                tempData[i] = (byte)data[i];
            }
            NewData = tempData;
        }
    }
}
