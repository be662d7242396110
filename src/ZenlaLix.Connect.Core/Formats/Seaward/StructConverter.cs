using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats.Seaward
{
	/// <summary>
	/// Packs and unpacks fixed-size integers as the GAR container lays them out: big-endian unless the format
	/// string starts with '&lt;'. Format characters: B/b (8 bits), H/h (16), I/i and L/l (32), Q/q (64); upper case is unsigned.
	/// </summary>
	public static class StructConverter
	{
		public static object[] Unpack(string format, byte[] bytes)
		{
			bool littleEndian = format.StartsWith("<");
			var items = new List<object>();
			int offset = 0;
			foreach (char code in format.TrimStart('<', '>', '!', '='))
			{
				int size = SizeOf(code);
				if (offset + size > bytes.Length)
					throw new ArgumentException("Not enough bytes for format \"" + format + "\".", nameof(bytes));
				ulong value = 0;
				for (int i = 0; i < size; i++)
					value |= (ulong)bytes[offset + i] << (8 * (littleEndian ? i : size - 1 - i));
				offset += size;
				items.Add(ToType(code, value));
			}
			return items.ToArray();
		}

		/// <summary>
		/// Packs each item at the size of its own type, big-endian.
		/// </summary>
		public static byte[] Pack(object[] items)
		{
			var bytes = new List<byte>();
			foreach (var item in items)
			{
				int size;
				ulong value;
				switch (item)
				{
					case byte b: size = 1; value = b; break;
					case sbyte sb: size = 1; value = (byte)sb; break;
					case ushort us: size = 2; value = us; break;
					case short s: size = 2; value = (ushort)s; break;
					case uint ui: size = 4; value = ui; break;
					case int i: size = 4; value = (uint)i; break;
					case ulong ul: size = 8; value = ul; break;
					case long l: size = 8; value = (ulong)l; break;
					default: throw new ArgumentException("Cannot pack a value of type " + item?.GetType().Name + ".", nameof(items));
				}
				for (int i = size - 1; i >= 0; i--)
					bytes.Add((byte)(value >> (8 * i)));
			}
			return bytes.ToArray();
		}

		private static int SizeOf(char code)
		{
			switch (char.ToUpperInvariant(code))
			{
				case 'B': return 1;
				case 'H': return 2;
				case 'I':
				case 'L': return 4;
				case 'Q': return 8;
				default: throw new ArgumentException("Unknown format character '" + code + "'.", nameof(code));
			}
		}

		private static object ToType(char code, ulong value)
		{
			switch (code)
			{
				case 'B': return (byte)value;
				case 'b': return (sbyte)(byte)value;
				case 'H': return (ushort)value;
				case 'h': return (short)(ushort)value;
				case 'I':
				case 'L': return (uint)value;
				case 'i':
				case 'l': return (int)(uint)value;
				case 'Q': return value;
				default: return (long)value;
			}
		}
	}
}
