/*
 * Carries a private copy of the changed data and its fingerprint string to the handlers of a
 * change event.
 */
using System;

namespace MD5lib
{
    public class MD5ChangedEventArgs : EventArgs
    {
        public readonly byte[] NewData;
        public readonly string FingerPrint;

        public MD5ChangedEventArgs(byte[] data, string HashedValue)
        {
            byte[] tempData = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                tempData[i] = data[i];
            }
            NewData = tempData;
            FingerPrint = HashedValue;
        }
        /// <summary>
        /// Each char is cast to a byte, keeping only its low 8 bits: 'é' (U+00E9) becomes 0xE9 and
        /// '€' (U+20AC) becomes 0xAC.
        /// </summary>
        public MD5ChangedEventArgs(string data, string HashedValue)
        {
            byte[] tempData = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                tempData[i] = (byte)data[i];
            }
            NewData = tempData;
            FingerPrint = HashedValue;
        }
    }
}
