/*
 * One stored value of any of the kinds the game keeps (int, long, float, bool, string). It converts to
 * whichever kind the reader asks for, so a bool reads as int 1 or 0, an int reads as a bool, and a number
 * reads as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelriLor.Core.Storage
{
    public struct Value
    {
        private readonly object m_data;

        public Value(object data)
        {
            m_data = data;
        }

        internal object Data
        {
            get { return m_data; }
        }

        internal T To<T>()
        {
            return m_data == null ? default(T) : (T)Convert.ChangeType(m_data, typeof(T), CultureInfo.InvariantCulture);
        }

        public static implicit operator Value(int value) { return new Value(value); }
        public static implicit operator Value(long value) { return new Value(value); }
        public static implicit operator Value(float value) { return new Value(value); }
        public static implicit operator Value(bool value) { return new Value(value); }
        public static implicit operator Value(string value) { return new Value(value); }

        public static implicit operator int(Value value) { return value.To<int>(); }
        public static implicit operator long(Value value) { return value.To<long>(); }
        public static implicit operator float(Value value) { return value.To<float>(); }
        public static implicit operator bool(Value value) { return value.To<bool>(); }
        public static implicit operator string(Value value) { return value.To<string>(); }
    }

    /// <summary>
    /// A stored dictionary of values under one key.
    /// </summary>
    public class DictionaryValue : Dictionary<string, Value>
    {
    }
}
