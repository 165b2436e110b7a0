using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Sylelia
{
    /// <summary>
    /// General-keeping purpose class containing static utility methods
    /// </summary>
    public class Utils
    {
        #region Locking and Synchronization

        /// <summary>
        /// Parameterless delegate used by synchronized(); funcRv returns a value of type RV.
        /// </summary>
        public delegate void func();
        public delegate RV funcRv<RV>();

        /// <summary>
        /// Synchronize an instruction
        /// </summary>
        /// <param name="_lock"></param>
        /// <param name="_fn"></param>
        public static void synchronized(Optex _lock, Utils.func _fn)
        {
            try
            {
                // Enter sits inside the try, so if Enter itself throws, finally still calls Exit
                // on a lock that was never taken.
                _lock.Enter();
                _fn();
            }
            finally
            {
                _lock.Exit();
            }
        }

        /// <summary>
        /// Synchronize an instruction, supplied as a delegated function
        /// </summary>
        /// <typeparam name="RV"></typeparam>
        /// <param name="_lock"></param>
        /// <param name="_fn"></param>
        /// <returns></returns>
        public static RV synchronized<RV>(Optex _lock, Utils.funcRv<RV> _fn)
        {
            try
            {
                _lock.Enter();
                // The return value is computed while the lock is held; Exit runs after _fn returns
                // or throws.
                return _fn();
            }
            finally
            {
                _lock.Exit();
            }
        }

        /// <summary>
        /// Aggregate singleton implmentation. First usage create
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class Singleton<T> where T : class, new()
        {
            /// <summary>
            /// Protected constructor, so the class serves as a base or is used only through the
            /// static Instance.
            /// </summary>
            protected Singleton() { }
            protected static T m_instance;
            private static object m_thisLock;
            static Singleton() { m_instance = null; m_thisLock = new object(); }
            public static T Instance
            {
                get
                {
                    // Double-checked locking: the outer test skips the lock once the instance
                    // exists, and the inner test stops two threads that both saw null from each
                    // building an instance.
                    if (null == m_instance)
                    {
                        lock (m_thisLock)
                        {
                            if (null == m_instance)
                            {
                                /// lazy construction
                                m_instance = new T();
                            }
                        }
                    }
                    return m_instance;
                }
            }
        }
        #endregion

        #region Comparing and Copying

        /// <summary>
        /// Compare the details of two instances of the same type
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static bool MembersAreEqual<T1, T2>(Type type, T1 lhs, T2 rhs)
        {
            // A null type ends the walk up the base types; that is why object's null BaseType
            // yields false here while the field loop below returns true.
            if (null == type) return false;
            else if (type.IsPrimitive) { return lhs.Equals(rhs); }
            else if ((lhs is IComparable) != (rhs is IComparable))
            {
                return false;
            }
            else if (lhs is IComparable)
            {
                // IComparable takes precedence over IEnumerable, so a string compares as a whole
                // rather than char by char.
                return ((IComparable)lhs).CompareTo(rhs) == 0;
            }
            else if ((lhs is IEnumerable) != (rhs is IEnumerable))
            {
                return false;
            }
            else if (lhs is IEnumerable)
            {
                IEnumerator lhs_enum = ((IEnumerable)lhs).GetEnumerator();
                IEnumerator rhs_enum = ((IEnumerable)rhs).GetEnumerator();
                while (true)
                {
                    bool lhs_move = lhs_enum.MoveNext();
                    bool rhs_move = rhs_enum.MoveNext();
                    // One sequence ended before the other, so their lengths differ.
                    if (lhs_move != rhs_move) return false;
                    if (!lhs_move) return true;
                    object lhs_item = lhs_enum.Current;
                    object rhs_item = rhs_enum.Current;
                    // A null element equals only a null element.
                    if (lhs_item == null || rhs_item == null ? lhs_item != rhs_item : !MembersAreEqual(lhs_item.GetType(), lhs_item, rhs_item)) { return false; }
                }
            }
            else
            {
                // FlattenHierarchy has no effect on instance fields, so each call reads only the
                // fields declared on this type and the base types are reached by recursion below.
                FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy);

                for (int field_idx = 0; field_idx < fields.Length; field_idx++)
                {
                    object lhs_obj = fields[field_idx].GetValue(lhs);
                    object rhs_obj = fields[field_idx].GetValue(rhs);
                    // A null field value equals only a null field value.
                    if (lhs_obj == null || rhs_obj == null ? lhs_obj != rhs_obj : !MembersAreEqual(lhs_obj.GetType(), lhs_obj, rhs_obj)) { return false; }
                }

                if (null != type.BaseType) { return MembersAreEqual(type.BaseType, lhs, rhs); }
                else return true;
            }
        }

        /// <summary>
        /// Copies the fields from one instance to the other, respecting the
        /// inheritance hierarchy
        /// </summary>
        /// <param name="type"></param>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static void MemberwiseCopyFields(Type type, object lhs, object rhs)
        {
            if (type != null)
            {
                // Only the fields declared on this exact type are read; recursing through BaseType
                // copies each level of the hierarchy in turn, ending when BaseType is null.
                FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy);

                for (int field_idx = 0; field_idx < fields.Length; field_idx++)
                {
                    object rhs_obj = fields[field_idx].GetValue(rhs);
                    if (rhs_obj is string)
                    {
                        // Strings are copied into a new instance; every other reference field is
                        // shared between lhs and rhs, so the copy is shallow.
                        rhs_obj = string.Copy(rhs_obj as string);
                    }
                    fields[field_idx].SetValue(lhs, rhs_obj);
                }
                MemberwiseCopyFields(type.BaseType, lhs, rhs);
            }
        }
        #endregion

        #region Sorted lists & binary_search utilities

        /// <summary>
        /// The predicate returns the sign of the probed element relative to the target: positive
        /// means the target lies to the right, negative to the left, zero means found. Any positive
        /// value, +2 included, moves right.
        /// </summary>
        public delegate int compare_predicate<T>(T _item);
        public delegate int compare_predicate_pos<T>(T _item, int _pos);

        /// <summary>
        /// Iterative/non-recursive binary_search on a sorted/ordered list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list">list to be searched</param>
        /// <param name="_found">if found, is this the element in the list</param>
        /// <param name="_predicate">4 states: -1, 0, +1 and +2
        /// Interpretation: -1: go left; +1: go right; 0: found; +2: not found, stop</param>
        /// <returns>true, if element matching the predicate has been found</returns>
        public static bool binary_search<T>(IList<T> _list, out T _found, Utils.compare_predicate<T> _predicate)
        {
            // An empty list gives _end = -1, so the search returns false at once with _found =
            // default(T).
            return _binsearch<T>(_list, 0, _list.Count - 1, out _found, _predicate);
        }

        public static bool binary_search<T>(IList<T> _list, out T _found, compare_predicate_pos<T> _predicate)
        {
            return _binsearch<T>(_list, 0, _list.Count - 1, out _found, _predicate);
        }

        /// <summary>
        /// Binary search for an element that is of an ordered type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <param name="_item"></param>
        /// <param name="_found"></param>
        /// <returns></returns>
        public static bool binary_search<T>(IList<T> _list, T _item, out T _found)
            where T : IComparable<T>
        {
            // _item compares itself with the probe, so a probe smaller than _item gives a positive
            // value and the search moves right, as a list sorted in ascending order needs.
            return _binsearch<T>(_list, 0, _list.Count - 1, out _found, delegate(T _i) { return _item.CompareTo(_i); });
        }

        private static bool _binsearch<T>(IList<T> _list, int _start, int _end, out T _found, Utils.compare_predicate<T> _predicate)
        {
            _found = default(T);
            while (true)
            {
                if (_start > _end)
                {
                    // not found
                    return false;
                }

                // (_start + _end) / 2 overflows only when the sum passes int.MaxValue, which needs
                // more than about a billion elements. Example: _start 0, _end 9 probes 4.
                int middle = (_start + _end) / 2;
                int val_predi = _predicate(_list[middle]);
                if (val_predi > 0)
                {
                    // right
                    _start = middle + 1; /// iterate - next use next smaller segment
                }
                else if (val_predi < 0)
                {
                    // left
                    _end = middle - 1; /// iterate - next use next smaller segment
                }
                else
                {
                    // With duplicate matches, whichever one the halving reaches first is returned,
                    // not necessarily the first in order.
                    _found = _list[middle];
                    return true;
                }
            }
        }
        private static bool _binsearch<T>(IList<T> _list, int _start, int _end, out T _found, compare_predicate_pos<T> _predicate)
        {
            _found = default(T);
            while (true)
            {
                if (_start > _end)
                {
                    // not found
                    return false;
                }

                int middle = (_start + _end) / 2;
                // The position-aware variant also passes the probed index, so the predicate can
                // compare against neighbouring elements.
                int val_predi = _predicate(_list[middle], middle);
                if (val_predi > 0)
                {
                    // right
                    _start = middle + 1; /// iterate - next use next smaller segment
                }
                else if (val_predi < 0)
                {
                    // left
                    _end = middle - 1; /// iterate - next use next smaller segment
                }
                else
                {
                    _found = _list[middle];
                    return true;
                }
            }
        }

        // -------------------------- arrays -----------------------
        /// <summary>
        /// Iterative binary search on array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <param name="_found"></param>
        /// <param name="_predicate"></param>
        /// <returns>true/false, depending if element was found/not found in the array</returns>
        public static bool binary_search<T>(T[] _list, out T _found, compare_predicate<T> _predicate)
        {
            return _binsearch<T>(_list, 0, _list.Length - 1, out _found, _predicate);
        }

        public static bool binary_search<T>(T[] _list, out T _found, compare_predicate_pos<T> _predicate)
        {
            return _binsearch<T>(_list, 0, _list.Length - 1, out _found, _predicate);
        }

        /// <summary>
        /// Binary search on an array with support for IComparable interface
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <param name="_item"></param>
        /// <param name="_found"></param>
        /// <returns></returns>
        public static bool binary_search<T>(T[] _list, T _item, out T _found)
            where T : IComparable<T>
        {
            // Same sign convention as the IList form: a probe below _item steers right.
            return _binsearch<T>(_list, 0, _list.Length - 1, out _found, delegate(T _i) { return _item.CompareTo(_i); });
        }

        private static bool _binsearch<T>(T[] _list, int _start, int _end, out T _found, Utils.compare_predicate<T> _predicate)
        {
            _found = default(T);
            while (true)
            {
                if (_start > _end)
                {
                    // not found
                    return false;
                }

                int middle = (_start + _end) / 2;
                int val_predi = _predicate(_list[middle]);
                if (val_predi > 0)
                {
                    // right
                    _start = middle + 1; /// iterate - next use next smaller segment
                }
                else if (val_predi < 0)
                {
                    // left
                    _end = middle - 1; /// iterate - next use next smaller segment
                }
                else
                {
                    _found = _list[middle];
                    return true;
                }
            }
        }
        private static bool _binsearch<T>(T[] _list, int _start, int _end, out T _found, compare_predicate_pos<T> _predicate)
        {
            _found = default(T);
            while (true)
            {
                if (_start > _end)
                {
                    // not found
                    return false;
                }

                int middle = (_start + _end) / 2;
                int val_predi = _predicate(_list[middle], middle);
                if (val_predi > 0)
                {
                    // right
                    _start = middle + 1; /// iterate - next use next smaller segment
                }
                else if (val_predi < 0)
                {
                    // left
                    _end = middle - 1; /// iterate - next use next smaller segment
                }
                else
                {
                    _found = _list[middle];
                    return true;
                }
            }
        }

        /// <summary>
        /// Overwrites _dst in place so the same list instance is kept, then trims the leftover
        /// tail. Example: _dst of 5 items and _src of 3 leaves 3 items.
        /// </summary>
        public static void list_set<T>(IList<T> _dst, ICollection<T> _src)
        {
            int count = 0;
            foreach (T item in _src)
            {
                if (_dst.Count > count) { _dst[count] = item; }
                else { _dst.Add(item); }
                count++;
            }
            while (count < _dst.Count)
            {
                // Always removes at the same index so the tail drops from the end until Count
                // equals count.
                _dst.RemoveAt(count);
            }
        }

        public static void list_set(IList _dst, ICollection _src)
        {
            int count = 0;
            foreach (Object item in _src)
            {
                if (_dst.Count > count) { _dst[count] = item; }
                else { _dst.Add(item); }
                count++;
            }
            while (count < _dst.Count)
            {
                _dst.RemoveAt(count);
            }
        }

        public static void list_set<T>(IList _dst, ICollection<T> _src)
        {
            // A copy, because a typed collection need not also be an ICollection.
            list_set(_dst, (ICollection)new List<T>(_src));
        }

        public static void list_set<T>(IList<T> _dst, ICollection _src)
        {
            list_set((IList)_dst, _src);
        }

        /// <summary>
        /// Snapshot of the given ICollection
        /// </summary>
        /// <typeparam name="T">Element type</typeparam>
        /// <param name="_src">Source collection, guaranteed to return me up to _count elements</param>
        /// <param name="_count">Number of elements to return, defaults to all</param>
        /// <returns></returns>
        public static T[] snapshot<T>(ICollection<T> _src, int _offset, int _count)
        {
            // The array always has _count slots; if the source has fewer elements, the rest stay
            // default(T).
            T[] snapshot = new T[_count];
            int count = -1;
            foreach (T item in _src)
            {
                count++;
                if (count < _offset)
                {
                    continue;
                }
                // The slot counts from _offset, so the items after _offset fill the array from 0.
                if (count - _offset >= _count)
                {
                    break;
                }
                snapshot[count - _offset] = item;
            }
            return snapshot;
        }

        public static T[] snapshot<T>(ICollection<T> _src, int _count)
        {
            return snapshot<T>(_src, 0, _count);
        }

        public static T[] snapshot<T>(ICollection<T> _src)
        {
            return snapshot<T>(_src, 0, _src.Count);
        }

        /// <summary>
        /// Snapshot of the given collection
        /// </summary>
        /// <typeparam name="T">Element type</typeparam>
        /// <typeparam name="CollectionType">Typed collection, using 'where' clause to specify the
        /// collection type should be derived from ICollection</typeparam>
        /// <param name="_src">Source collection, guaranteed to return me up to _count elements</param>
        /// <param name="_count">Number of elements to return, defaults to all</param>
        /// <returns></returns>
        public static T[] snapshot<T, CollectionType>(CollectionType _src, int _offset, int _count)
            where CollectionType : ICollection
        {
            // The first _offset items are skipped: count stays negative until they have passed.
            T[] snapshot = new T[_count];
            int count = -_offset;
            foreach (T item in _src)
            {
                if (count >= _count)
                {
                    break;
                }
                if (count < 0) { count++; continue; }
                snapshot[count++] = item;
            }
            return snapshot;
        }

        public static T[] snapshot<T, CollectionType>(CollectionType _src, int _count)
            where CollectionType : ICollection
        {
            return snapshot<T, CollectionType>(_src, 0, _count);
        }

        public static T[] snapshot<T, CollectionType>(CollectionType _src)
            where CollectionType : ICollection
        {
            return snapshot<T, CollectionType>(_src, 0, _src.Count);
        }

        /// <summary>
        /// Snapshot of an untyped ICollection
        /// </summary>
        /// <param name="_src">Source untyped collection, guaranteed to return me up to _count elements</param>
        /// <param name="_count">Number of elements to return, defaults to all</param>
        /// <returns></returns>
        public static object[] snapshot(ICollection _src, int _offset, int _count)
        {
            // The first _offset items are skipped; slots past the source's length stay null.
            object[] snapshot = new object[_count];
            int count = -_offset;
            foreach (object item in _src)
            {
                if (count >= _count)
                {
                    break;
                }
                if (count < 0) { count++; continue; }
                snapshot[count++] = item;
            }
            return snapshot;
        }

        public static object[] snapshot(ICollection _src, int _count) { return snapshot(_src, 0, _count); }

        public static object[] snapshot(ICollection _src) { return snapshot(_src, 0, _src.Count); }

        /// <summary>
        /// Snapshot of IEnumerable<T>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_src"></param>
        /// <param name="_count"></param>
        /// <returns></returns>
        public static T[] snapshot<T>(IEnumerable<T> _src, int _offset, int _count)
        {
            List<T> snaplist = new List<T>();
            int count = -1;
            foreach (T item in _src)
            {
                count++;
                if (count < _offset)
                {
                    continue;
                }
                // As with the ICollection form, this returns at most _count items after _offset.
                if (count - _offset >= _count)
                {
                    break;
                }
                snaplist.Add(item);
            }
            return snaplist.ToArray();
        }

        public static T[] snapshot<T>(IEnumerable<T> _src, int _count) { return snapshot<T>(_src, 0, _count); }

        public static T[] snapshot<T>(IEnumerable<T> _src)
        {
            List<T> snaplist = new List<T>();
            foreach (T item in _src)
            {
                snaplist.Add(item);
            }
            return snaplist.ToArray();
        }

        public static object[] snapshot(IEnumerable _src)
        {
            List<object> snaplist = new List<object>();
            foreach (object item in _src)
            {
                snaplist.Add(item);
            }
            return snaplist.ToArray();
        }

        /// <summary>
        /// Consumes the enumerator from its current position to the end; no Reset is called.
        /// </summary>
        public static T[] snapshot<T>(IEnumerator<T> _src)
        {
            List<T> snaplist = new List<T>();
            while (_src.MoveNext())
            {
                snaplist.Add(_src.Current);
            }
            return snaplist.ToArray();
        }
        #endregion

        #region Buffer conversion, structure marshalling and Endianness re-ordering

        #region Byte / word re-ordering (endian swaps)

        /// <summary>
        /// Return the low byte of a 16 bit word
        /// </summary>
        /// <param name="_word"></param>
        /// <returns></returns>
        public static byte lo_byte(ushort _word) { return (byte)(_word & 0xFF); }
        /// <summary>
        /// Return the high byte of a 16 bit word
        /// </summary>
        /// <param name="_word"></param>
        /// <returns></returns>
        public static byte hi_byte(ushort _word) { return (byte)((_word >> 8) & 0xFF); }

        /// <summary>
        /// Constructs a 16 bit word out of 2 bytes
        /// using the 2 respective parameters
        /// </summary>
        /// <param name="_hi"></param>
        /// <param name="_lo"></param>
        /// <returns></returns>
        public static ushort make_word(byte _hi, byte _lo) { return (ushort)(((_hi << 8) | _lo & 0xff)); }

        /// <summary>
        /// Returns the high word of a 32bit integer
        /// </summary>
        /// <param name="_dword"></param>
        /// <returns></returns>
        public static ushort hi_word(uint _dword) { return (ushort)((_dword >> 16) & 0xFFFF); }
        /// <summary>
        /// Returns the low word of a 32bit integer
        /// </summary>
        /// <param name="_dword"></param>
        /// <returns></returns>
        public static ushort lo_word(uint _dword) { return (ushort)(_dword & 0xFFFF); }

        /// <summary>
        /// Constructs a 32 bit integer out of 2 16bit words
        /// Symmetric representation for
        /// hi_word(make_dword(x,y)) = x
        /// and
        /// lo_word(make_dword(x,y)) = y
        /// </summary>
        /// <param name="_wordhi"></param>
        /// <param name="_wordlo"></param>
        /// <returns></returns>
        public static uint make_dword(ushort _wordhi, ushort _wordlo) { return ((uint)_wordhi << 16) | _wordlo; }

        /// <summary>
        /// Reverses the byte order within a word, so that
        /// when returning, wordreturn shall have the hi-byte equal
        /// to the lo-byte of the original _word parameter and the other way around
        /// </summary>
        /// <param name="_word"></param>
        /// <returns></returns>
        public static ushort swap_hilo(ushort _word) { return make_word(lo_byte(_word), hi_byte(_word)); }

        /// <summary>
        /// Constructs a new dword by swapping the 2 16-bit words
        /// and then each 16-bit word
        /// </summary>
        /// <param name="_dword"></param>
        /// <returns></returns>
        public static uint swap_endian(uint _dword) { return make_dword(swap_hilo(lo_word(_dword)), swap_hilo(hi_word(_dword))); }
        #endregion Byte / word re-ordering

        #region CRC Utilities

        /// <summary>
        /// Calculates a CRC16 checksum for the given byte array
        /// </summary>
        /// <param name="_data">Checksummed data buffer</param>
        /// <param name="_length">Length in bytes</param>
        /// <returns></returns>
        public static UInt16 crc16(Byte[] _data, Int32 _length)
        {
            UInt16 CRC = 0xFFFF;
            // Starts from 0xFFFF and processes _length bytes, which must not exceed _data.Length.
            for (Int32 i = 0; i < _length; i++) { CRC = crc16_update(CRC, _data[i]); }
            return CRC;
        }

        /// <summary>
        /// Perform a signle step of the CRC16 check
        /// </summary>
        /// <param name="crc"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static UInt16 crc16_update(UInt16 crc, Byte val)
        {
            // 0xA001 is the bit-reversed 0x8005 polynomial, shifted right LSB-first. Starting from
            // 0xFFFF this is the CRC-16/MODBUS form; no final XOR is applied.
            const UInt16 polynom = 0xA001;
            crc ^= val;
            for (byte pos = 0; pos < 8; pos++)
            {
                // Each of the 8 shifts, one per bit, XORs in the polynomial when the bit shifted
                // out is set.
                if ((crc & 0x1) != 0) { crc = (ushort)((crc >> 1) ^ polynom); }
                else { crc >>= 1; }
            }
            return crc;
        }
        #endregion

        /// <summary>
        /// Calculates a hashcode for a byte array
        /// </summary>
        /// <param name="_arr"></param>
        /// <returns></returns>
        public static Int32 hashcode(Byte[] _arr)
        {
            UInt32 hashcode = 0xBEEFCACE;
            int count = 0;
            foreach (Byte b in _arr)
            {
                // The byte is shifted by 0, 8, 16 or 24 bits. C# promotes b - 1 to int, so a zero
                // byte gives -1 % 11 = -1, which casts to 0xFFFFFFFF.
                hashcode ^= (((UInt32)b) << (count * 8)) + (UInt32)((b - 1) % 11);
                // The next shift depends on the byte value. Example: after byte 5, count becomes
                // (0 + 5) & 3 = 1.
                count = (count + b) & 0x3;
            }
            return (Int32)hashcode;
        }

        #region CF Compact Flash / HDD Direct binary sector access

        /// <summary>
        /// Method to convert a byte array into a struct,
        /// for example after a direct binary disk read access
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_buffer"></param>
        /// <returns></returns>
        public static T buffer_to_struct<T>(Byte[] _buffer) where T : struct
        {
            // Pinning stops the GC from moving the array while its address is read. _buffer must
            // hold at least Marshal.SizeOf(T) bytes, or the read goes past its end.
            GCHandle handle = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
            T retStruct = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            // Free is not in a finally, so if PtrToStructure throws, the pin stays.
            handle.Free();
            return retStruct;
        }

        public static T buffer_to_struct<T>(Byte[] _buffer, Int32 _offset) where T : struct
        {
            // A fixed-size copy means a short tail of the buffer is padded with zeros instead of
            // being read past its end.
            Byte[] arr_cp = new Byte[size_of<T>.Size];
            // Example: Size 16, buffer length 20, offset 10 copies 6 bytes, and the last 10 stay
            // zero.
            int cp_length = Math.Min(arr_cp.Length, _buffer.Length - _offset);
            Buffer.BlockCopy(_buffer, _offset, arr_cp, 0, cp_length);
            GCHandle handle = GCHandle.Alloc(arr_cp, GCHandleType.Pinned);
            T retStruct = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return retStruct;
        }

        /// <summary>
        /// Method to convert a struct into a byte array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_obj"></param>
        /// <returns></returns>
        public static Byte[] struct_to_buffer<T>(ref T _obj) where T : struct
        {
            Byte[] arr = new Byte[size_of<T>.Size];
            GCHandle handle = GCHandle.Alloc(arr, GCHandleType.Pinned);
            // false: the buffer is fresh, so there is no old unmanaged content to free first.
            Marshal.StructureToPtr(_obj, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return arr;
        }

        /// <summary>
        /// Method to convert a struct into a byte array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_obj"></param>
        /// <returns></returns>
        public static Byte[] struct_to_buffer<T>(T _obj) where T : struct
        {
            Byte[] arr = new Byte[size_of<T>.Size];
            GCHandle handle = GCHandle.Alloc(arr, GCHandleType.Pinned);
            Marshal.StructureToPtr(_obj, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return arr;
        }

        public static T create_struct<T>() where T : struct
        {
            // Gives a struct whose marshalled fields all decode from zero bytes.
            Byte[] buf = new Byte[size_of<T>.Size];
            return buffer_to_struct<T>(buf);
        }

        /// <summary>
        /// Make a deep copy of a structure
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_obj"></param>
        /// <returns></returns>
        public static T clone_struct<T>(ref T _obj) where T : struct
        {
            // The round trip through a byte buffer copies by marshalling layout. Members that do
            // not marshal to the struct's own memory do not keep their managed identity.
            Byte[] buf = struct_to_buffer(ref _obj);
            return buffer_to_struct<T>(buf);
        }

        public sealed class size_of<T> where T : struct
        {
            /// <summary>
            /// The static constructor computes the size once per T, and every later use of Size
            /// reads the cached value.
            /// </summary>
            static size_of() { m_size = 0; m_size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)); }
            private static Int32 m_size;
            public static Int32 Size { get { return m_size; } }
        }
        #endregion
        #endregion

        #region Conversion and type copy

        public static int array_compare<T>(T[] _array1, T[] _array2)
            where T : IComparable
        {
            // A difference in length decides first, so a shorter array always orders before a
            // longer one, whatever its contents.
            int res = _array1.Length - _array2.Length;
            for (int ii = 0; (res == 0) && (ii < _array1.Length); ii++)
            {
                res = _array1[ii].CompareTo(_array2[ii]);
            }
            return res;
        }

        public static bool arrays_equal<T>(T[] _array1, T[] _array2)
            where T : IComparable
        {
            return array_compare(_array1, _array2) == 0;
        }

        public static string array_toString<T>(T[] _array, string _elementFormat, string _separator, bool _suppressLastSeparator)
        {
            return array_toString(_array, _array.Length, _elementFormat, _separator, _suppressLastSeparator);
        }

        public static string array_toString<T>(T[] _array, int _count, string _elementFormat, string _separator, bool _suppressLastSeparator)
        {
            return array_toString(_array, _count, _elementFormat, _separator, _suppressLastSeparator, false);
        }

        public static string array_toString<T>(T[] _array, int _count, string _elementFormat, string _separator, bool _suppressLastSeparator, bool _reverseElements)
        {
            int index, end, step;

            int element_count = Math.Min(_array.Length, _count);
            // This only presizes the builder; the 4 is an estimate of the average element width.
            StringBuilder result = new StringBuilder(_count * (4 + _separator.Length)); // 4: char length of most Expression types
            if (element_count > 0)
            {
                if (_reverseElements)
                {
                    index = element_count - 1;
                    // end is one step past the last element, so the loop stops once it has
                    // visited index 0 or element_count - 1.
                    end = -1;
                    step = -1;
                }
                else
                {
                    index = 0;
                    end = element_count;
                    step = 1;
                }
                if (index != end)
                {
                    result.AppendFormat(_elementFormat, _array[index]);
                    index += step;
                }
                while (index != end)
                {
                    result.Append(_separator);
                    result.AppendFormat(_elementFormat, _array[index]);
                    index += step;
                }
                // Unless suppressed, the separator is also appended after the last element.
                // Example: {1,2} with "," gives "1,2,".
                if (!_suppressLastSeparator)
                {
                    result.Append(_separator);
                }
            }
            return result.ToString();
        }

        public static void array_convert_copy<T1, T2>(T1[] _src, T2[] _dst)
        {
            long len_to_conv = Math.Min(_src.LongLength, _dst.LongLength);
            array_convert_copy<T1, T2>(_src, _dst, len_to_conv);
        }
        public static void array_convert_copy<T1, T2>(T1[] _src, T2[] _dst, long _length)
        {
            // _length must not exceed either array's length. The int counter suits arrays shorter
            // than int.MaxValue.
            for (int i = 0; i < _length; i++)
            {
                // ChangeType needs IConvertible values and throws on conversions that fail or
                // overflow.
                object conv = System.Convert.ChangeType(_src[i], typeof(T2));
                _dst[i] = (T2)conv;
            }
        }
        public static void array_convert_copy<T1, T2>(T1[] _src, T2[] _dst, Converter<T1, T2> _convert)
        {
            long len_to_conv = Math.Min(_src.LongLength, _dst.LongLength);
            array_convert_copy<T1, T2>(_src, _dst, len_to_conv, _convert);
        }
        public static void array_convert_copy<T1, T2>(T1[] _src, T2[] _dst, long _length, Converter<T1, T2> _convert)
        {
            for (int i = 0; i < _length; i++)
            {
                _dst[i] = _convert(_src[i]);
            }
        }

        public static T2[] array_convert_copy<T1, T2>(T1[] _src)
        {
            return array_convert_copy<T1, T2>(_src, _src.LongLength);
        }

        public static T2[] array_convert_copy<T1, T2>(T1[] _src, long _length)
        {
            T2[] dst = new T2[_length];
            for (int i = 0; i < _length; i++)
            {
                object conv = System.Convert.ChangeType(_src[i], typeof(T2));
                dst[i] = (T2)conv;
            }
            return dst;
        }

        /// <summary>
        /// Converts any .NET type Array instance into a T[] strongly typed array.
        /// This variant matches types natively.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_systemArray"></param>
        /// <returns></returns>
        public static T[] array_from_systemtype<T>(Array _systemArray)
        {
            return array_from_systemtype<T>(_systemArray, null);
        }
        /// <summary>
        /// Converts any .NET type Array instance into a T[] strongly typed array
        /// This variant matches types using a Predicate matching function
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_systemArray"></param>
        /// <param name="_match">Predicate matching delegate. Pass null to skip the matching of elements</param>
        /// <returns></returns>
        public static T[] array_from_systemtype<T>(Array _systemArray, Predicate<T> _match)
        {
            if (null != _match)
            {
                List<T> result = new List<T>();
                for (long i = 0, lim = _systemArray.LongLength; i < lim; i++)
                {
                    T elem = (T)_systemArray.GetValue(i);
                    if (_match(elem))
                    {
                        result.Add(elem);
                    }
                }
                return result.ToArray();
            }
            else
            {
                T[] result = new T[_systemArray.LongLength];
                // Array.Copy throws when an element cannot be stored as T.
                Array.Copy(_systemArray, result, _systemArray.LongLength);
                return result;
            }
        }

        public static System.Collections.Generic.IEnumerable<T> array_to_enumerable<T>(Array _systemArray)
        {
            foreach (object item in _systemArray)
            {
                yield return (T)item;
            }
        }

        public static decimal CheckValue(decimal _value, decimal _max, decimal _min)
        {
            // Clamps into [_min, _max]; if _min > _max, _min wins.
            return Math.Max(Math.Min(_value, _max), _min);
        }
        public static int CheckValue(int _value, int _max, int _min)
        {
            return Math.Max(Math.Min(_value, _max), _min);
        }
        public static void SetNumericUpDownValue(NumericUpDown _control, decimal _value)
        {
            // Clamping first avoids the ArgumentOutOfRangeException that NumericUpDown.Value
            // throws outside its range.
            _control.Value = CheckValue(_value, _control.Maximum, _control.Minimum);
        }
        #endregion

        /// <summary>
        /// The Threestate enum
        /// </summary>
        public enum Threestate
        {
            /// <summary>
            /// True, yes, green etc
            /// </summary>
            True,
            /// <summary>
            /// False, no, red etc
            /// </summary>
            False,
            /// <summary>
            /// Unknown, signal... signal is lost
            /// </summary>
            Unknown
        }

        /// <summary>
        /// The Synchronized class implements basic multi-threading
        /// controlling synchronized access to shared resources protected by locks.
        /// 
        /// This structure model encapsules the garbage collectable Optex thread lock
        /// into a scoped-bounds supported structure. Use with as(n) construct
        /// syntax and one-line instanticiation, i.e.
        /// 
        /// using (new Synchronized(m_lock)) { ... }
        /// 
        /// you may declare more nested scoped Locks sequentially inside the same
        /// scope of a method, with them being executed upon entering and leaving
        /// the scope after a 'using' construct is over or its variable goes as
        /// unused
        /// </summary>
        public sealed class Synchronized : IDisposable
        {
            private Optex m_lock;

            /// <summary>
            /// Constructor - locks out
            /// </summary>
            /// <param name="_lock"></param>
            public Synchronized(Optex _lock)
            {
                m_lock = _lock;
                m_lock.Enter();
            }

            /// <summary>
            /// Unlock!
            /// </summary>
            public void Dispose()
            {
                // Dispose exits every time it is called, so disposing twice releases the lock
                // twice.
                m_lock.Exit();
            }
        } // class synchronized

        /// <summary>
        /// Implements an EqualityComparer for Dictionary&lt;T&gt; that allows
        /// reference-types of T to be used as Dictionary keys.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class ReferenceEqualityComparer<T> : IEqualityComparer<T>
        {
            /// <summary>
            /// Late bound Equals() proxy
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns>
            /// true, if the given instances are referred among themselves
            /// false, if x and y reside at totally different memory locations
            /// </returns>
            public bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }
            /// <summary>
            /// Implements a simple hashcode wrapper over the inner hashcode provider
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public int GetHashCode(T obj)
            {
                // The identity hash, like Equals, ignores overrides, so a key whose own hash
                // changes with its state is still found.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        } // class ReferenceEqualityComparer<T>

        /// <summary>
        /// Invoker utility class
        /// </summary>
        public sealed class Invoker
        {
            /// <summary>
            /// Delegate for namespace simplification
            /// </summary>
            public delegate void Function();

            public static void Invoke(Control _control, Function _function)
            {
                try
                {
                    // If no handle exists yet, the function runs on the calling thread instead of
                    // marshalling.
                    if (_control.IsHandleCreated && _control.InvokeRequired)
                    {
                        MethodInvoker methodInvoker = new MethodInvoker(_function);
                        _control.Invoke(methodInvoker);
                    }
                    else
                    {
                        _function();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }

            public static void InvokeAsync(Control _control, Function _function)
            {
                try
                {
                    // Unlike Invoke, this does not check IsHandleCreated, and BeginInvoke throws
                    // InvalidOperationException when there is no handle. It returns without
                    // waiting.
                    if (_control.InvokeRequired)
                    {
                        MethodInvoker methodInvoker = new MethodInvoker(_function);
                        _control.BeginInvoke(methodInvoker);
                    }
                    else
                    {
                        _function();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
