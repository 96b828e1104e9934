/*
 * Holds a block of raw bytes and reinterprets it as arrays of signed or unsigned 8-, 16-, 32- or
 * 64-bit integers, floats or doubles. Data enters through a constructor, FromStream or FromFile,
 * and all of them fill the byte array bulk. Typed arrays are flattened to bytes with BitConverter,
 * and the To* methods cut bulk back into fixed-size elements the same way, so byte order is the
 * machine's. A stream is kept in bulkStream only while it is open: FromFile and ToFile close and
 * clear it, GetStream builds a MemoryStream over bulk on demand, and Close disposes whichever
 * stream is held.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Bulk
{
    /// <summary>
    /// Builds a bulk object from an address or stream and converts it to another data type when getting data
    /// </summary>
    public class Bulk
    {
        /// <summary>
        /// Stream the bytes came from or were written to, or null when none is held. Close disposes
        /// it, and that includes a stream the caller handed to FromStream.
        /// </summary>
        private Stream bulkStream;
        /// <summary>
        /// Backing bytes for every conversion. It stays null until a constructor, FromStream or
        /// FromFile supplies data, and the To* methods need it set.
        /// </summary>
        private byte[] bulk;

        /// <summary>
        /// With both fields null, GetStream yields an empty MemoryStream and GetStreamLength
        /// returns 0.
        /// </summary>
        public Bulk()
        {
            bulk = null;
            bulkStream = null;
        }

        public Bulk(Stream bulkStream)
        {
            FromStream(bulkStream);
        }

        /// <summary>
        /// Reads the whole stream into a new array sized from its Length, and keeps the stream open
        /// and referenced afterwards.
        /// </summary>
        public void FromStream(Stream bulkStream)
        {
            if (bulkStream == null)
                throw new InvalidOperationException("Stream = null is not allowed");

            bulk = new byte[bulkStream.Length];
            // The field must be assigned before the Read below. GetStreamLength measures
            // this.bulkStream, so it would return 0 or a stale length while the field still held
            // null or an older stream.
            this.bulkStream = bulkStream;
            // Rewinds so the copy starts at byte 0, even if the caller left the stream positioned
            // elsewhere.
            this.bulkStream.Position = 0;
            this.bulkStream.Read(bulk, 0, GetStreamLength());
        }

        /// <summary>
        /// Byte input needs no conversion, so the caller's array itself becomes bulk, and later
        /// writes to either one are seen by both.
        /// </summary>
        private byte[] GetBytes(byte[] values)
        {
            return values;
        }
        private byte[] GetBytes(sbyte[] values)
        {
            // Reinterprets each value's bits, so -1 becomes 0xFF, and the byte count equals the
            // value count.
            return values.Select(value => (byte)value).ToArray();
        }

        private byte[] GetBytes(ushort[] values)
        {
            // Concatenates each value's two bytes in BitConverter order; on a little-endian
            // machine {0x0102, 0x0304} becomes 02 01 04 03.
            return values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
        }

        private byte[] GetBytes(short[] values)
        {
            return values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
        }

        private byte[] GetBytes(uint[] values)
        {
            // Four bytes per value, so n values give 4n bytes.
            return values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
        }

        private byte[] GetBytes(int[] values)
        {
            return values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
        }

        private byte[] GetBytes(ulong[] values)
        {
            // Eight bytes per value.
            return values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
        }

        private byte[] GetBytes(long[] values)
        {
            return values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
        }

        private byte[] GetBytes(float[] values)
        {
            // Float bits go out as four bytes each and doubles below as eight, in the same order
            // as the integer overloads.
            return values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
        }

        private byte[] GetBytes(double[] values)
        {
            return values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
        }

        /// <summary>
        /// Returns bulk itself rather than a copy, so changes to the result change this object's
        /// data.
        /// </summary>
        public byte[] ToUInt8()
        {
            return bulk;
        }

        public sbyte[] ToInt8()
        {
            // Bit reinterpretation: 0xFF becomes -1 and 0x80 becomes -128.
            return bulk.Select(value => (sbyte)value).ToArray();
        }

        /// <summary>
        /// Walks bulk two bytes at a time: i indexes the result and j is the byte offset. The loop
        /// tests i, so a trailing odd byte is ignored; 7 bytes give 3 values from offsets 0, 2 and
        /// 4.
        /// </summary>
        public ushort[] ToUInt16()
        {
            int i = 0;
            ushort[] value = new ushort[bulk.Length / 2];
            for (int j = 0; i < value.Length; j += 2)
            {
                value[i++] = BitConverter.ToUInt16(bulk, j);
            }
            return value;
        }

        public short[] ToInt16()
        {
            int i = 0;
            short[] value = new short[bulk.Length / 2];
            for (int j = 0; i < value.Length; j += 2)
            {
                value[i++] = BitConverter.ToInt16(bulk, j);
            }
            return value;
        }

        public uint[] ToUInt32()
        {
            // Same walk in steps of 4; a 10-byte bulk yields 2 values and drops its last 2 bytes.
            int i = 0;
            uint[] value = new uint[bulk.Length / 4];
            for (int j = 0; i < value.Length; j += 4)
            {
                value[i++] = BitConverter.ToUInt32(bulk, j);
            }
            return value;
        }

        public int[] ToInt32()
        {
            int i = 0;
            int[] value = new int[bulk.Length / 4];
            for (int j = 0; i < value.Length; j += 4)
            {
                value[i++] = BitConverter.ToInt32(bulk, j);
            }
            return value;
        }

        public ulong[] ToUInt64()
        {
            // Steps of 8; fewer than 8 bytes gives an empty array.
            int i = 0;
            ulong[] value = new ulong[bulk.Length / 8];
            for (int j = 0; i < value.Length; j += 8)
            {
                value[i++] = BitConverter.ToUInt64(bulk, j);
            }
            return value;
        }

        public long[] ToInt64()
        {
            int i = 0;
            long[] value = new long[bulk.Length / 8];
            for (int j = 0; i < value.Length; j += 8)
            {
                value[i++] = BitConverter.ToInt64(bulk, j);
            }
            return value;
        }

        public float[] ToSingle()
        {
            // Decodes four bytes per float in the byte order GetBytes(float[]) wrote them, so a
            // float array round-trips unchanged.
            int i = 0;
            float[] value = new float[bulk.Length / 4];
            for (int j = 0; i < value.Length; j += 4)
            {
                value[i++] = BitConverter.ToSingle(bulk, j);
            }
            return value;
        }

        public double[] ToDouble()
        {
            int i = 0;
            double[] value = new double[bulk.Length / 8];
            for (int j = 0; i < value.Length; j += 8)
            {
                value[i++] = BitConverter.ToDouble(bulk, j);
            }
            return value;
        }

        /// <summary>
        /// Loads the whole file into bulk and closes it, so no stream is held afterwards.
        /// </summary>
        public Bulk(String path)
        {
            FromFile(path);
        }

        /// <summary>
        /// Each typed constructor flattens its array through the matching GetBytes overload.
        /// bulkStream stays null until GetStream or ToFile sets it.
        /// </summary>
        public Bulk(byte[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(sbyte[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(ushort[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(short[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(uint[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(int[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(ulong[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(long[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(float[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }
        public Bulk(double[] bulk)
        {
            this.bulk = GetBytes(bulk);
        }

        /// <summary>
        /// Creates the stream lazily. With no data it is an empty MemoryStream; otherwise it is one
        /// over bulk itself, which cannot grow and whose writes change bulk. An existing stream,
        /// such as one given to FromStream, is returned as it is.
        /// </summary>
        public Stream GetStream()
        {
            if (bulkStream == null)
            {
                if (bulk == null)
                    bulkStream = new MemoryStream();
                else
                    bulkStream = new MemoryStream(bulk);
            }
            return this.bulkStream;
        }

        /// <summary>
        /// Reports the held stream's length, not bulk's. It is 0 after FromFile or ToFile, which
        /// close and clear the stream. It is also 0 after a typed-array constructor until GetStream
        /// is called.
        /// </summary>
        public int GetStreamLength()
        {
            if (bulkStream == null)
                return 0;
            return ((int)bulkStream.Length);
        }

        /// <summary>
        /// Disposes and forgets the held stream; a second call finds null and does nothing.
        /// </summary>
        public void Close()
        {
            if (bulkStream != null)
            {
                bulkStream.Dispose();
                bulkStream = null;
            }
        }

        /// <summary>
        /// Writes all of bulk to path, creating or overwriting the file, and then closes it. Does
        /// nothing when no data is loaded.
        /// </summary>
        public void ToFile(String path)
        {
            if (bulk != null)
            {
                bulkStream = File.Create(path);
                bulkStream.Write(bulk, 0, bulk.Length);
                Close();
            }
        }

        public void FromFile(String path)
        {
            // FileMode.Open requires the file to exist and throws when it is missing.
            bulkStream = File.Open(path, FileMode.Open);
            bulk = new byte[bulkStream.Length];
            // GetStreamLength must run before Close, because afterwards the field is null and it
            // would return 0.
            bulkStream.Read(bulk, 0, GetStreamLength());
            // Releases the file handle; the data stays in bulk.
            Close();
        }

    }
}
