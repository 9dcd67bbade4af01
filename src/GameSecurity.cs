/*
 * Hides data in two ways. Encoder turns bytes or a string into Base64 text made of a 12-byte
 * header followed by the body. The body is changed byte by byte with a random 8-byte key and a
 * rolling value. Decoder reads the key and a checksum back out of the header, reverses the change,
 * and reports an error when the sum of the decoded bytes differs. SBool, SInt32, SInt64 and SFloat
 * hold a value only as an encoded byte array, with each source byte stored beside a fresh random
 * key, and decode it on every read. Their operators that yield a value decode, compute and build a
 * new encoded instance.
 */
using System.Text;
using System;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace GameSecurity {
	#region Security Types
	public class Decoder {
		/// <summary>
		/// Holds the result of the last decode. The three-argument Converter sets it and the string
		/// overload reads it, so overlapping calls on one instance would overwrite each other's
		/// result.
		/// </summary>
		private byte[] _array;

		/// <summary>
		/// Decodes Base64 text back into a UTF-8 string. _array is cleared first, so a header or
		/// length failure leaves output empty. On a checksum mismatch, error is true but output
		/// still holds the decoded text.
		/// </summary>
		public void Converter(string input, out string output, out bool error) {
			output = String.Empty;
			_array = null;

			// The character count of the Base64 text is the size that DataDecodeSize works from.
			Converter(Convert.ToUInt32(input.Length), input, out error);

			if (_array != null) {
				output = new UTF8Encoding().GetString(_array);
			}
		}

		/// <summary>
		/// Takes the Base64 text as UTF-8 bytes; size is the number of Base64 characters, as in the
		/// string overload.
		/// </summary>
		public void Converter(UInt32 size, byte[] input, out bool error) {
			Converter(size, Encoding.UTF8.GetString(input), out error);
		}

		public void Converter(UInt32 size, string input, out bool error) {
			// realDataSize is the body length plus one (see DataDecodeSize). FromBase64String
			// throws FormatException on malformed text, and nothing here catches it.
			var realDataSize = DataDecodeSize(size, input);
			var bytes = Convert.FromBase64String(input);

			const UInt32 headerSize = 12;

			// The data is too short to hold even the key and checksum header.
			if (bytes.Length < Convert.ToInt32(headerSize)) {
				_array = null;
				error = true;
				return;
			}

			var headerByte = new byte[headerSize];
			Array.Copy(bytes, headerByte, headerSize);

			// Removes the extra one that DataDecodeSize leaves. For a 3-byte body the text is 20
			// characters with no padding, so 15 - 11 = 4 and bodySize is 3.
			var bodySize = realDataSize - 1;
			if (bytes.Length < (headerSize + bodySize)) {
				_array = null;
				error = true;
				return;
			}

			var bodyByte = new byte[bodySize];
			Array.Copy(bytes, headerSize, bodyByte, 0, bodySize);

			var key = new byte[8];
			// FindKey fills the 8-byte key and returns the checksum that Encoder stored in header
			// bytes 8 to 11.
			var checkSum = FindKey(headerByte, key);

			_array = new byte[bodySize];
			// Decoding returns the sum of the recovered plain bytes, using the same wrap rule as
			// Encoder.Encoding, so the two sums match only when the data is unchanged.
			var sum = Decoding(bodySize, bodyByte, _array, key);

			error = checkSum != sum ? true : false;
		}


		/// <summary>
		/// 디코딩 키 해더분석하기
		/// </summary>
		private UInt32 FindKey(byte[] header, byte[] key) {
			byte temp = 0;
			byte high = 0;
			byte low = 0;

			var value = new byte[4];

			const byte cryptHexKey = 0x69;

			// Reverses MakeHeader. Casting (temp << 4) ^ (temp >> 4) to byte swaps the two
			// nibbles, so swapping header[i] back and XORing with 0x69 gives key[i]. For example,
			// header 0x21 swaps to 0x12, and 0x12 ^ 0x69 = 0x7B.
			for (var i = 0; i < 8; i++) {
				temp = header[i];
				high = (byte)(temp << 4);
				low = (byte)(temp >> 4);
				key[i] = (byte)(high ^ low ^ cryptHexKey);
			}

			// Each checksum byte was XORed with a constant and two key bytes; XORing the same
			// values again recovers it. BitConverter uses platform byte order on both sides.
			value[0] = (byte)(0x2F ^ key[0] ^ key[4] ^ header[8]);
			value[1] = (byte)(0xB3 ^ key[1] ^ key[5] ^ header[9]);
			value[2] = (byte)(0x58 ^ key[2] ^ key[6] ^ header[10]);
			value[3] = (byte)(0xD8 ^ key[3] ^ key[7] ^ header[11]);

			return (UInt32)BitConverter.ToInt32(value, 0);
		}

		/// <summary>
		/// Reverses Encoder.Encoding for each byte, running its steps in the opposite order. It
		/// first undoes the transform chosen by position modulo 4, using the key byte at position
		/// modulo 8, then XORs with the rolling value. output must hold at least size bytes.
		/// </summary>
		private UInt32 Decoding(UInt32 size, byte[] input, byte[] output, byte[] key) {
			int keyCount = 0;
			int sectionCount = 0;
			int rollingKey = 16;
			UInt32 sum = 0;

			byte temp = 0;
			byte high = 0;
			byte low = 0;

			for (var start = 0; start < size; start++) {
				temp = input[start];

				if (keyCount == 8) {
					keyCount = 0;
				}

				if (sectionCount == 4) {
					sectionCount = 0;
				}

				// Each case reverses the same case in Encoder.Encoding. Cases 0 and 2 pair a
				// nibble swap with an XOR in the opposite order. Case 1 comes down to an XOR with
				// the nibble-swapped key byte in both directions, since swapping distributes over
				// XOR.
				switch (sectionCount) {
					case 0:
						temp = (byte)(temp ^ key[keyCount]);

						high = (byte)(temp << 4);
						low = (byte)(temp >> 4);
						temp = (byte)(high ^ low);

						break;

					case 1:
						high = (byte)(temp << 4);
						low = (byte)(temp >> 4);
						temp = (byte)(high ^ low ^ key[keyCount]);

						high = (byte)(temp << 4);
						low = (byte)(temp >> 4);
						temp = (byte)(high ^ low);

						break;

					case 2:
						high = (byte)(temp << 4);
						low = (byte)(temp >> 4);
						temp = (byte)(high ^ low ^ key[keyCount]);

						break;

					case 3:
						temp = (byte)(temp ^ key[keyCount]);
						break;
				}

				keyCount++;
				sectionCount++;

				// Follows the same sequence as the encoder: 16, 18, ..., 254, then 1, 3, ..., 253,
				// then 0, 2, ..., 254, and so on. Bytes must therefore be processed from the start
				// with none skipped.
				temp = (byte)(temp ^ rollingKey);

				if (rollingKey == 253) {
					rollingKey = 0;
				} else if (rollingKey == 254) {
					rollingKey = 1;
				} else {
					rollingKey += 2;
				}

				// The sum restarts at zero before it can pass Int32.MaxValue. Encoder applies the
				// identical rule, so both sides compute the same value.
				if (sum > Int32.MaxValue - 256 - 1) {
					sum = 0;
				}

				sum += temp;
				output[start] = temp;
			}

			return sum;
		}

		/// <summary>
		/// BitConverter.ToString gives hyphen-separated upper-case hex pairs such as "0A-FF", so
		/// string2 must use that form to match. String.Compare with two strings is
		/// culture-sensitive.
		/// </summary>
		private bool CheckStringCompare(byte[] byte1, string string2) {
			var string1 = BitConverter.ToString(byte1);

			return String.Compare(string1, string2) == 0;
		}

		/// <summary>
		/// Converts the Base64 length into the decoded byte count minus 11, which is the body
		/// length plus one. (size / 4) * 3 overcounts by one for each '=' pad, so 13, 12 or 11 is
		/// subtracted for two, one or no pads. A 1-byte body gives 13 bytes, which encode to 20
		/// characters ending in "==": 15 - 13 = 2.
		/// </summary>
		private UInt32 DataDecodeSize(UInt32 size, string input) {
			var result = (size / 4) * 3;

			if (input.Contains("==")) {
				result -= 13;
			}
			else if (input.Contains( "=" )) {
				result -= 12;
			}
			else {
				result -= 11;
			}
			return result;
		}
	}

	/// <summary>
	/// Holds a bool only in encoded form; a default instance, with _bytes null, reads as false.
	/// _bytes is assigned only in the constructor, so copies of the struct can share the array
	/// without affecting each other.
	/// </summary>
	public struct SBool {
		private byte[] _bytes;

		/// <summary>
		/// Assigning new SBool() first gives every field a definite value before Set runs, as C#
		/// requires in a struct constructor.
		/// </summary>
		private SBool(bool value) {
			this = new SBool();
			Set(value);
		}

		public override string ToString() {
			return Get().ToString();
		}


		public static implicit operator SBool(bool x) {
			return new SBool(x);
		}

		public static explicit operator bool(SBool x) {
			return x.Get();
		}

		public static bool operator ==(SBool x, SBool y) {
			return x.Get() == y.Get() ? true : false;
		}

		public static bool operator !=(SBool x, SBool y) {
			return x.Get() != y.Get() ? true : false;
		}

		public override int GetHashCode() {
			return Get() ? 1 : -1;
		}

		/// <summary>
		/// Casting o to SBool throws for null or any other type, and the catch turns that into
		/// false, so a boxed bool never equals an SBool.
		/// </summary>
		public override bool Equals(object o) {
			try {
				return (this == (SBool)o);
			}
			catch {
				return false;
			}
		}

		public static bool operator !(SBool x) {
			return !(x.Get());
		}

		public static bool operator true(SBool x) {
			return x.Get();
		}
		public static bool operator false(SBool x) {
			return x.Get();
		}


		private void Set(bool value) {
			// BitConverter.GetBytes(bool) yields one byte, so _bytes is three bytes long.
			Encoder(BitConverter.GetBytes(value), out _bytes);
		}

		private bool Get() {
			if (_bytes == null) {
				return false;
			}

			byte[] bytes;
			Decoder(_bytes, out bytes);

			return BitConverter.ToBoolean(bytes, 0);
		}

		/// <summary>
		/// Stores each input byte as three: a random key, the byte XORed with that key, and a
		/// random filler that Decoder skips. For input 0x01 with key 0x30 and filler 0x9C, the
		/// output is 30 31 9C.
		/// </summary>
		private void Encoder(byte[] input, out byte[] output) {
			var makeByteCount = 3;
			var inputCount = (uint)input.Length;
			var outputCount = inputCount * (uint)makeByteCount;

			output = new byte[outputCount];

			for (uint i = 0; i < inputCount; i++) {
				var i3 = i * (uint)makeByteCount;
				var xor = MakeKey();

				output[i3] = xor;
				output[i3 + 1] = (byte)(input[i] ^ xor);
				output[i3 + 2] = MakeKey();
			}
		}

		/// <summary>
		/// Reads every third byte as the key and XORs the next byte with it. Any bytes beyond a
		/// multiple of three are ignored.
		/// </summary>
		private void Decoder(byte[] input, out byte[] output) {
			const int makeByteCount = 3;
			var inputCount = (uint)input.Length;
			var outputCount = inputCount / (uint)makeByteCount;

			output = new byte[outputCount];

			for (uint i = 0; i < outputCount; i++) {
				var i3 = i * (uint)makeByteCount;
				var key = input[i3];

				output[i] = (byte)(key ^ input[i3 + 1]);
			}
		}

		/// <summary>
		/// Random.Range with int arguments excludes its upper bound, so this yields 1 to 255. A key
		/// is never zero, so no stored byte equals its plain value.
		/// </summary>
		private byte MakeKey() {
			return (byte)(UnityEngine.Random.Range(0, 255) + 1);
		}
	}

	/// <summary>
	/// Uses the same scheme as SBool over the four bytes from BitConverter.GetBytes(int); a default
	/// instance reads as 0. Arithmetic decodes both operands and uses plain int arithmetic, so
	/// overflow wraps in an unchecked context and division by zero throws DivideByZeroException, as
	/// for int.
	/// </summary>
	public struct SInt32
	{
		private byte[] _bytes;

		private SInt32(int value) {
			this = new SInt32();
			Set(value);
		}

		public override string ToString() {
			return Get().ToString();
		}



		public static implicit operator SInt32(int x) {
			return new SInt32(x);
		}

		public static implicit operator int(SInt32 x) {
			return x.Get();
		}

		/// <summary>
		/// Keeps only the low 8 bits of the decoded value, as an int-to-byte cast does.
		/// </summary>
		public static explicit operator byte(SInt32 x) {
			return (byte)x.Get();
		}

		public static explicit operator float(SInt32 x) {
			return x.Get();
		}

		public static explicit operator double(SInt32 x) {
			return x.Get();
		}

		/// <summary>
		/// Returns a new instance rather than changing x, so x++ stores a freshly encoded value
		/// with new random keys.
		/// </summary>
		public static SInt32 operator ++(SInt32 x) {
			return new SInt32(x.Get() + 1);
		}

		public static SInt32 operator --(SInt32 x) {
			return new SInt32(x.Get() - 1);
		}

		public static SInt32 operator +(SInt32 x, SInt32 y) {
			return new SInt32(x.Get() + y.Get());
		}

		public static SInt32 operator -(SInt32 x, SInt32 y) {
			return new SInt32(x.Get() - y.Get());
		}

		public static SInt32 operator *(SInt32 x, SInt32 y) {
			return new SInt32(x.Get() * y.Get());
		}

		public static SInt32 operator /(SInt32 x, SInt32 y) {
			return new SInt32(x.Get() / y.Get());
		}

		public static bool operator !=(SInt32 x, SInt32 y) {
			return !(x.Get() == y.Get());
		}

		public static bool operator ==(SInt32 x, SInt32 y) {
			return x.Get() == y.Get();
		}

		/// <summary>
		/// Hashes the decoded value, so instances that compare equal with == also hash alike.
		/// </summary>
		public override int GetHashCode() {
			return Get();
		}

		public override bool Equals(object o) {
			try {
				return (this == (SInt32)o);
			}
			catch {
				return false;
			}
		}

		public static bool operator >=(SInt32 x, SInt32 y) {
			return x.Get() >= y.Get();
		}

		public static bool operator <=(SInt32 x, SInt32 y) {
			return x.Get() <= y.Get();
		}

		public static bool operator >(SInt32 x, SInt32 y) {
			return x.Get() > y.Get();
		}

		public static bool operator <(SInt32 x, SInt32 y) {
			return x.Get() < y.Get();
		}


		private void Set(int value) {
			Encoder(BitConverter.GetBytes(value), out _bytes);
		}

		private int Get() {
			if (_bytes == null) {
				return 0;
			}

			byte[] bytes;
			Decoder(_bytes, out bytes);

			return BitConverter.ToInt32(bytes, 0);
		}

		private void Encoder(byte[] input, out byte[] output) {
			var makeByteCount = 3;
			var inputCount = (uint)input.Length;
			var outputCount = inputCount * (uint)makeByteCount;

			output = new byte[outputCount];

			for (uint i = 0; i < inputCount; i++) {
				var i3 = i * (uint)makeByteCount;
				var xor = MakeKey();

				output[i3] = xor;
				output[i3 + 1] = (byte)(input[i] ^ xor);
				output[i3 + 2] = MakeKey();
			}
		}

		private void Decoder(byte[] input, out byte[] output) {
			const int makeByteCount = 3;
			var inputCount = (uint)input.Length;
			var outputCount = inputCount / (uint)makeByteCount;

			output = new byte[outputCount];

			for (uint i = 0; i < outputCount; i++) {
				var i3 = i * (uint)makeByteCount;
				var key = input[i3];

				output[i] = (byte)(key ^ input[i3 + 1]);
			}
		}

		private byte MakeKey() {
			return (byte)(UnityEngine.Random.Range(0, 255) + 1);
		}
	}

	/// <summary>
	/// Uses the same scheme over the eight bytes of a long. GetHashCode keeps only the low 32 bits
	/// of the decoded value.
	/// </summary>
	public struct SInt64
	{
		private byte[] _bytes;

		private SInt64(long value) {
			this = new SInt64();
			Set(value);
		}

		public override string ToString() {
			return Get().ToString();
		}


		public static implicit operator SInt64(long x) {
			return new SInt64(x);
		}

		public static implicit operator long(SInt64 x) {
			return x.Get();
		}

		public static SInt64 operator ++(SInt64 x) {
			return new SInt64(x.Get() + 1);
		}

		public static SInt64 operator --(SInt64 x) {
			return new SInt64(x.Get() - 1);
		}

		public static SInt64 operator +(SInt64 x, SInt64 y) {
			return new SInt64(x.Get() + y.Get());
		}

		public static SInt64 operator -(SInt64 x, SInt64 y) {
			return new SInt64(x.Get() - y.Get());
		}

		public static SInt64 operator *(SInt64 x, SInt64 y) {
			return new SInt64(x.Get() * y.Get());
		}

		public static SInt64 operator /(SInt64 x, SInt64 y) {
			return new SInt64(x.Get() / y.Get());
		}

		public static bool operator !=(SInt64 x, SInt64 y) {
			return !(x.Get() == y.Get());
		}

		public static bool operator ==(SInt64 x, SInt64 y) {
			return x.Get() == y.Get();
		}

		public override int GetHashCode() {
			return (int)Get();
		}

		public override bool Equals(object o) {
			try {
				return (this == (SInt64)o);
			}
			catch {
				return false;
			}
		}

		public static bool operator >=(SInt64 x, SInt64 y) {
			return x.Get() >= y.Get();
		}

		public static bool operator <=(SInt64 x, SInt64 y) {
			return x.Get() <= y.Get();
		}

		public static bool operator >(SInt64 x, SInt64 y) {
			return x.Get() > y.Get();
		}

		public static bool operator <(SInt64 x, SInt64 y) {
			return x.Get() < y.Get();
		}


		private void Set(long value) {
			Encoder(BitConverter.GetBytes(value), out _bytes);
		}

		private long Get() {
			if (_bytes == null) {
				return 0;
			}

			byte[] bytes;
			Decoder(_bytes, out bytes);

			return BitConverter.ToInt64(bytes, 0);
		}

		private void Encoder(byte[] input, out byte[] output) {
			var makeByteCount = 3;
			var inputCount = (uint)input.Length;
			var outputCount = inputCount * (uint)makeByteCount;

			output = new byte[outputCount];

			for (uint i = 0; i < inputCount; i++) {
				var i3 = i * (uint)makeByteCount;
				var xor = MakeKey();

				output[i3] = xor;
				output[i3 + 1] = (byte)(input[i] ^ xor);
				output[i3 + 2] = MakeKey();
			}
		}

		private void Decoder(byte[] input, out byte[] output) {
			const int makeByteCount = 3;
			var inputCount = (uint)input.Length;
			var outputCount = inputCount / (uint)makeByteCount;

			output = new byte[outputCount];

			for (uint i = 0; i < outputCount; i++) {
				var i3 = i * (uint)makeByteCount;
				var key = input[i3];

				output[i] = (byte)(key ^ input[i3 + 1]);
			}
		}

		private byte MakeKey() {
			return (byte)(UnityEngine.Random.Range(0, 255) + 1);
		}
	}

	/// <summary>
	/// Uses the same scheme over the four bytes of a float. == compares the decoded floats, so a
	/// NaN value never equals itself, and GetHashCode truncates the decoded value to int.
	/// </summary>
	public struct SFloat
	{
		private byte[] _bytes;

		private SFloat(float value) {
			this = new SFloat();
			Set(value);
		}

		public override string ToString() {
			return Get().ToString();
		}


		public static implicit operator SFloat(float x) {
			return new SFloat(x);
		}

		public static implicit operator float(SFloat x) {
			return x.Get();
		}

		public static SFloat operator ++(SFloat x) {
			return new SFloat(x.Get() + 1);
		}

		public static SFloat operator --(SFloat x) {
			return new SFloat(x.Get() - 1);
		}

		public static SFloat operator +(SFloat x, SFloat y) {
			return new SFloat(x.Get() + y.Get());
		}

		public static SFloat operator -(SFloat x, SFloat y) {
			return new SFloat(x.Get() - y.Get());
		}

		public static SFloat operator *(SFloat x, SFloat y) {
			return new SFloat(x.Get() * y.Get());
		}

		public static SFloat operator /(SFloat x, SFloat y) {
			return new SFloat(x.Get() / y.Get());
		}

		public static bool operator !=(SFloat x, SFloat y) {
			return !(x.Get() == y.Get());
		}

		public static bool operator ==(SFloat x, SFloat y) {
			return x.Get() == y.Get();
		}

		public override int GetHashCode() {
			return (int)Get();
		}

		public override bool Equals(object o) {
			try {
				return (this == (SFloat)o);
			}
			catch {
				return false;
			}
		}

		public static bool operator >=(SFloat x, SFloat y) {
			return x.Get() >= y.Get();
		}

		public static bool operator <=(SFloat x, SFloat y) {
			return x.Get() <= y.Get();
		}

		public static bool operator >(SFloat x, SFloat y) {
			return x.Get() > y.Get();
		}

		public static bool operator <(SFloat x, SFloat y) {
			return x.Get() < y.Get();
		}


		private void Set(float value) {
			Encoder(BitConverter.GetBytes(value), out _bytes);
		}

		private float Get() {
			if (_bytes == null) {
				return 0f;
			}

			byte[] bytes;
			Decoder(_bytes, out bytes);

			return BitConverter.ToSingle(bytes, 0);
		}

		private void Encoder(byte[] input, out byte[] output) {
			var makeByteCount = 3;
			var inputCount = (uint)input.Length;
			var outputCount = inputCount * (uint)makeByteCount;

			output = new byte[outputCount];

			for (uint i = 0; i < inputCount; i++) {
				var i3 = i * (uint)makeByteCount;
				var xor = MakeKey();

				output[i3] = xor;
				output[i3 + 1] = (byte)(input[i] ^ xor);
				output[i3 + 2] = MakeKey();
			}
		}

		private void Decoder(byte[] input, out byte[] output) {
			const int makeByteCount = 3;
			var inputCount = (uint)input.Length;
			var outputCount = inputCount / (uint)makeByteCount;

			output = new byte[outputCount];

			for (uint i = 0; i < outputCount; i++) {
				var i3 = i * (uint)makeByteCount;
				var key = input[i3];

				output[i] = (byte)(key ^ input[i3 + 1]);
			}
		}

		private byte MakeKey() {
			return (byte)(UnityEngine.Random.Range(0, 255) + 1);
		}
	}

	/// <summary>
	/// Produces the format that Decoder reads: 12 header bytes, then the transformed body, all as
	/// Base64.
	/// </summary>
	public class Encoder {
		/// <summary>
		/// Working buffers that each Converter call replaces; after it returns they still hold the
		/// last body and the full unencoded output.
		/// </summary>
		private byte[] _body;
		private byte[] _outArray;

		/// <summary>
		/// Fills 8 distinct key bytes in the range 16 to 255, drawing again until a value differs
		/// from every earlier byte.
		/// </summary>
		private void MakeKey(byte[] key) {
			byte temp = 0;

			key[0] = (byte)(UnityEngine.Random.Range(0, 240) + 16);

			for (var i = 1; i < 8; i++) {
				var bCreate = true;

				while (bCreate) {
					bCreate = false;
					temp = (byte)(UnityEngine.Random.Range(0, 240) + 16);

					for (var j = 0; j < i; j++) {
						if (key[j] != temp) {
							continue;
						}

						bCreate = true;
						break;
					}
				}

				key[i] = temp;
			}
		}

		/// <summary>
		/// For each byte, adds the plain value to the checksum, XORs it with the rolling value,
		/// then applies the transform chosen by position modulo 4 with the key byte at position
		/// modulo 8. Decoder.Decoding runs these steps in reverse, so a change here needs the
		/// matching change there.
		/// </summary>
		private uint Encoding(uint size, byte[] input, byte[] output, byte[] key) {
			int start;
			var keyCount = 0;
			var sectionCount = 0;
			var rollingKey = 16;
			uint sum = 0;

			byte temp = 0;
			byte high = 0;
			byte low = 0;

			for (start = 0; start < size; start++) {
				temp = input[start];

				if (sum > Int32.MaxValue - 256 - 1) {
					sum = 0;
				}
				// The sum is taken before any change to the byte, so it matches the plain bytes
				// that Decoder recovers.
				sum += temp;

				temp = (byte)(temp ^ rollingKey);
				if (rollingKey == 0xFD) {
					rollingKey = 0;
				} else if (rollingKey == 0xFE) {
					rollingKey = 1;
				} else {
					rollingKey += 2;
				}

				if (keyCount == 8) {
					keyCount = 0;
				}

				if (sectionCount == 4) {
					sectionCount = 0;
				}

				// Worked example for case 0, with plain 0x41, rolling value 16 and key byte 0x7B:
				// 0x41 ^ 0x10 = 0x51, swapped to 0x15, then 0x15 ^ 0x7B = 0x6E.
				switch (sectionCount) {
					case 0:
						high = (byte)(temp << 4);
						low = (byte)(temp >> 4);
						temp = (byte)(high ^ low ^ key[keyCount]);
						break;

					case 1:
						high = (byte)(temp << 4);
						low = (byte)(temp >> 4);
						temp = (byte)(high ^ low ^ key[keyCount]);

						high = (byte)(temp << 4);
						low = (byte)(temp >> 4);
						temp = (byte)(high ^ low);
						break;

					case 2:
						temp = (byte)(temp ^ key[keyCount]);

						high = (byte)(temp << 4);
						low = (byte)(temp >> 4);
						temp = (byte)(high ^ low);
						break;

					case 3:
						temp = (byte)(temp ^ key[keyCount]);
						break;
				}

				keyCount++;
				sectionCount++;
				output[start] = temp;
			}

			return sum;
		}

		/// <summary>
		/// Writes bytes 0 to 7 as each key byte XORed with 0x69 and nibble-swapped. Bytes 8 to 11
		/// are the checksum bytes masked with fixed constants and two key bytes each. FindKey
		/// reverses both.
		/// </summary>
		private void MakeHeader(UInt32 checksum, byte[] key, byte[] header) {
			byte temp = 0;
			byte high = 0;
			byte low = 0;

			var valueArray = BitConverter.GetBytes(checksum);

			const byte cryptHexKey = 0x69;

			for (var i = 0; i < 8; i++) {
				temp = (byte)(key[i] ^ cryptHexKey);
				high = (byte)(temp << 4);
				low = (byte)(temp >> 4);
				temp = (byte)(high ^ low);
				header[i] = temp;
			}

			header[8] = (byte)(0x2F ^ key[0] ^ key[4] ^ valueArray[0]);
			header[9] = (byte)(0xB3 ^ key[1] ^ key[5] ^ valueArray[1]);
			header[10] = (byte)(0x58 ^ key[2] ^ key[6] ^ valueArray[2]);
			header[11] = (byte)(0xD8 ^ key[3] ^ key[7] ^ valueArray[3]);
		}

		/// <summary>
		/// Encodes the UTF-8 bytes of input; Decoder.Converter(string, out string, out bool)
		/// reverses this.
		/// </summary>
		public void Converter(string input, out string output) {
			var inputArray = new UTF8Encoding().GetBytes(input.ToCharArray());

			Converter(Convert.ToUInt32(inputArray.Length), inputArray, out output);
		}

		/// <summary>
		/// Encodes the first size bytes of input, which must hold at least that many. Before
		/// Base64, the output always has 12 + size bytes.
		/// </summary>
		public void Converter(UInt32 size, byte[] input, out string output) {
			var totalSize = size + 12;
			UInt32 checkSum = 0;
			const byte keyLength = 8;
			var key = new byte[keyLength];

			_body = new byte[size];
			_outArray = new byte[totalSize];

			// The key must exist before Encoding runs, and MakeHeader needs the checksum that
			// Encoding returns, so these calls keep this order. The body then goes after the
			// header, at offset 12.
			MakeKey(key);
			checkSum = Encoding(size, input, _body, key);
			MakeHeader(checkSum, key, _outArray);
			Array.Copy(_body, 0, _outArray, 12, size);

			output = Convert.ToBase64String(_outArray);
		}
	}
	#endregion
}
