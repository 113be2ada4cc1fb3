// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): the message buffers. A writer or
// reader is a struct holding a reference to one shared store, so copies passed by value share
// the bytes and the position, as the callers rely on.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Unity.Collections;

namespace Unity.Netcode
{
    internal sealed class BufferStore
    {
        public byte[] Data;
        public int Pos;
        public int Max;
    }

    public struct FastBufferWriter : IDisposable
    {
        private readonly BufferStore store;

        /// <summary>
        /// The allocator is ignored here and the bytes live in a managed array, whereas Netcode
        /// allocates native memory with it.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            store = new BufferStore { Data = new byte[size], Max = Math.Max(size, maxSize) };
        }

        /// <summary>
        /// The UTF-8 byte count goes first as an int, then the bytes; Netcode writes the character
        /// count as a uint, then two bytes per character, or one each when asked.
        /// </summary>
        public void WriteValueSafe(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteValueSafe(bytes.Length);
            Put(bytes);
        }

        public void WriteValueSafe<T>(in T value) where T : unmanaged
        {
            T copy = value;
            Put(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref copy, 1)));
        }

        private void Put(ReadOnlySpan<byte> bytes)
        {
            int end = store.Pos + bytes.Length;
            if (end > store.Max) throw new OverflowException($"Writing past the buffer's maximum of {store.Max} bytes");
            if (end > store.Data.Length) Array.Resize(ref store.Data, Math.Min(store.Max, Math.Max(end, store.Data.Length * 2)));
            bytes.CopyTo(store.Data.AsSpan(store.Pos));
            store.Pos = end;
        }

        public byte[] ToArray() => store.Data.AsSpan(0, store.Pos).ToArray();

        public void Dispose()
        {
            if (store != null) store.Data = Array.Empty<byte>();
        }
    }

    public struct FastBufferReader
    {
        private readonly BufferStore store;

        internal FastBufferReader(byte[] data)
        {
            store = new BufferStore { Data = data };
        }

        public void ReadValueSafe(out string value)
        {
            ReadValueSafe(out int n);
            value = Encoding.UTF8.GetString(Take(n));
        }

        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            value = default;
            Span<byte> dst = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));
            Take(dst.Length).CopyTo(dst);
        }

        private ReadOnlySpan<byte> Take(int n)
        {
            if (n < 0 || store.Pos + n > store.Data.Length) throw new OverflowException("Reading past the end of the message");
            var span = new ReadOnlySpan<byte>(store.Data, store.Pos, n);
            store.Pos += n;
            return span;
        }
    }
}
