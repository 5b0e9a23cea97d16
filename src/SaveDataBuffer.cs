using System;
using System.IO;
using System.Text;

namespace QuavoNor
{
	/// <summary>
	/// セーブデータの読み書きバッファ.
	/// Values are written one after another (little endian) and read back in the same order.
	/// A string is written as its UTF-8 byte count (-1 for null) and bytes; ReadString(size) accepts
	/// at most size bytes. Reading past the end or a bad string length throws InvalidDataException.
	/// </summary>
	public class SaveDataBuffer
	{
		private MemoryStream	stream;
		private BinaryWriter	writer;
		private BinaryReader	reader;

		/// <summary>書き込み用 (空).</summary>
		public SaveDataBuffer()
		{
			this.stream = new MemoryStream();
			this.writer = new BinaryWriter(this.stream, Encoding.UTF8);
		}

		/// <summary>読み込み用.</summary>
		public SaveDataBuffer(byte[] bytes)
		{
			this.stream = new MemoryStream(bytes, false);
			this.reader = new BinaryReader(this.stream, Encoding.UTF8);
		}

		/// <summary>書き込んだ内容.</summary>
		public byte[] ToArray()
		{
			this.writer.Flush();
			return this.stream.ToArray();
		}

		public void WriteInt(int v)			{ this.writer.Write(v); }
		public void WriteLong(long v)		{ this.writer.Write(v); }
		public void WriteFloat(float v)		{ this.writer.Write(v); }
		public void WriteBool(bool v)		{ this.writer.Write(v); }

		public void WriteString(string v)
		{
			if (v == null)
			{
				this.writer.Write(-1);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(v);
			this.writer.Write(bytes.Length);
			this.writer.Write(bytes);
		}

		public int ReadInt()		{ return this.read(() => this.reader.ReadInt32()); }
		public long ReadLong()		{ return this.read(() => this.reader.ReadInt64()); }
		public float ReadFloat()	{ return this.read(() => this.reader.ReadSingle()); }
		public bool ReadBool()		{ return this.read(() => this.reader.ReadBoolean()); }

		public string ReadString(int size)
		{
			int length = this.ReadInt();
			if (length == -1)
			{
				return null;
			}
			if (length < 0 || size < length || this.stream.Length - this.stream.Position < length)
			{
				throw new InvalidDataException("bad string length " + length);
			}
			return Encoding.UTF8.GetString(this.reader.ReadBytes(length));
		}

		private T read<T>(Func<T> readValue)
		{
			try
			{
				return readValue();
			}
			catch (EndOfStreamException e)
			{
				throw new InvalidDataException("save data too short", e);
			}
		}
	}
}
