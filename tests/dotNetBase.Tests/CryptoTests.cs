/*
 * Exercises the Alvovio Crypto class, its text key export through encode and decode, the
 * EncryptDecryptData hex helpers and the UserDataProtection wrappers. A default Crypto and one
 * built with CryptoAlgorithm.TripleDes read each other's data and keys. Misuse of Crypto surfaces
 * as a Result exception whose GetSymName gives the error's symbolic name. UserDataProtection
 * throws the standard argument and IO exceptions instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Alvovio;
using Xunit;

public class CryptoTests
{
	static readonly byte[] Plain = Encoding.UTF8.GetBytes("The quick brown fox, encrypted.");

	[Fact]
	public void TripleDesRoundTripAndKeyExport()
	{
		Crypto first = new Crypto();
		// initialize must come before Encrypt; MisuseGivesNamedResults shows that Encrypt on an
		// uninitialized Crypto throws.
		first.initialize();
		byte[] encrypted = first.Encrypt(Plain);
		Assert.NotEqual(Plain, encrypted);
		Assert.Equal(Plain, first.Decrypt(encrypted));

		// the key travels as text to another Crypto, which reads the first one's data
		string code = first.encode(first.exportKey());
		// Six colon-separated fields: the word encode, the algorithm and format numbers, the IV
		// and key lengths as hex byte counts (8, and 18 for 24 bytes), then the IV as 16 hex
		// digits and the key as 48.
		Assert.Matches("^encode:1:1:8:18:[0-9A-F]{16}:[0-9A-F]{48}$", code);
		Crypto second = new Crypto(CryptoAlgorithm.TripleDes);
		second.importKey(second.decode(code));
		Assert.Equal(Plain, second.Decrypt(encrypted));
		// Encoding the imported key again gives the same text, so encode and decode round-trip
		// exactly.
		Assert.Equal(code, second.encode(second.exportKey()));
	}

	[Fact]
	public void KeyDataIsEncodedWithoutAnIV()
	{
		ExportKeyInfo info = new ExportKeyInfo();
		info.Algo = 1;
		info.format = 1;
		// An empty IV is written as length 0 with an empty field, and decode hands it back as
		// null, not as an empty array.
		info.IV = new byte[0];
		info.keydata = new byte[24];
		for (int i = 0; i < 24; i++)
			info.keydata[i] = (byte)(0xA0 + i);
		Crypto crypto = new Crypto();
		string code = crypto.encode(info);
		Assert.StartsWith("encode:1:1:0:18::A0A1A2", code);
		ExportKeyInfo back = crypto.decode(code);
		Assert.Equal(info.keydata, back.keydata);
		// decode derives LengthInBits from the key bytes: 24 times 8 gives 192.
		Assert.Equal(192, back.LengthInBits);
		Assert.Null(back.IV);
	}

	[Fact]
	public void InternalXorFlipsEveryBit()
	{
		Crypto xor = new Crypto(CryptoAlgorithm.internalXOR);
		xor.initialize();
		byte[] data = { 0x00, 0x0F, 0xFF };
		byte[] encrypted = xor.Encrypt(data);
		// Encrypt leaves its input untouched and returns a new array in which each byte has every
		// bit flipped, so 0x0F becomes 0xF0.
		Assert.Equal(new byte[] { 0x00, 0x0F, 0xFF }, data);
		Assert.Equal(new byte[] { 0xFF, 0xF0, 0x00 }, encrypted);
		Assert.Equal(new byte[] { 0x00, 0x0F, 0xFF }, xor.Decrypt(encrypted));
		// Decrypt does not change the array it is given either.
		Assert.Equal(new byte[] { 0xFF, 0xF0, 0x00 }, encrypted);
		Assert.Null(xor.Encrypt(null));
		// The XOR algorithm refuses exportKey and setIV even after initialize.
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => xor.exportKey()).GetSymName());
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => xor.setIV(new byte[8])).GetSymName());
	}

	[Fact]
	public void MisuseGivesNamedResults()
	{
		Crypto crypto = new Crypto();
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.Encrypt(Plain)).GetSymName());
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.Decrypt(Plain)).GetSymName());
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.exportKey()).GetSymName());
		// A 16-byte key, a 4-byte IV and a 128-bit length are all refused, while the round trip
		// above works with an 8-byte IV and a 24-byte key.
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.initialize(new byte[16])).GetSymName());
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.setIV(new byte[4])).GetSymName());
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.setLengthInBits(128)).GetSymName());
		Assert.Equal("NBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.importKey(null)).GetSymName());
		// decode reports its errors with JBASE_ERR_INVALID_ARGS, not the NBASE_ name of the other
		// calls: here for too few fields and for a prefix other than encode.
		Assert.Equal("JBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.decode("encode:1:1")).GetSymName());
		Assert.Equal("JBASE_ERR_INVALID_ARGS", Assert.Throws<Result>(() => crypto.decode("decode:1:1:0:0::")).GetSymName());
		// equals compares the arrays' contents, not their references.
		Assert.True(crypto.equals(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
		Assert.False(crypto.equals(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
	}

	[Fact]
	public void EncryptDecryptDataRoundTripsThroughHex()
	{
		EncryptDecryptData edd = new EncryptDecryptData();
		// The non-ASCII text checks the string encoding; the hex comes out in upper case as a
		// whole number of 8-byte blocks, 16 digits each.
		string hex = edd.GetHexFromByteArray(edd.EncryptData("Grüße, world"));
		Assert.Matches("^([0-9A-F]{16})+$", hex);
		// GetBytesFromHex accepts lower case, and a second EncryptDecryptData decrypts what the
		// first encrypted.
		Assert.Equal("Grüße, world", new EncryptDecryptData().DecryptData(edd.GetBytesFromHex(hex.ToLower())));
		// An odd count of hex digits gives null, as does the hex of an empty array.
		Assert.Null(edd.GetBytesFromHex("ABC"));
		Assert.Null(edd.GetHexFromByteArray(new byte[0]));
	}

	[Fact]
	public void UserDataProtectionRoundTrips()
	{
		UserDataProtection plain = new UserDataProtection();
		byte[] protectedData = plain.Protect(Plain);
		Assert.NotEqual(Plain, protectedData);
		Assert.Equal(Plain, plain.Unprotect(protectedData));

		UserDataProtection withEntropy = new UserDataProtection(DataProtectionScope.CurrentUser, true, MemoryProtectionScope.SameLogon);
		Assert.Equal(Plain, withEntropy.Unprotect(withEntropy.Protect(Plain)));

		MemoryStream stream = new MemoryStream();
		int written = plain.ProtectToStream(Plain, stream);
		// ProtectToStream returns how many bytes it wrote; UnprotectFromStream needs that count to
		// know how much to read back.
		Assert.Equal(stream.Length, written);
		stream.Position = 0;
		Assert.Equal(Plain, plain.UnprotectFromStream(written, stream));
		// a stream may hand out fewer bytes than asked for in one read
		Assert.Equal(Plain, plain.UnprotectFromStream(written, new TrickleStream(stream.ToArray())));
	}

	/// <summary>A stream that hands out at most five bytes a read.</summary>
	class TrickleStream : MemoryStream
	{
		public TrickleStream(byte[] data) : base(data) { }
		/// <summary>
		/// Capping every read at five bytes makes UnprotectFromStream keep reading until it has all
		/// the bytes it was told to expect.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 5)); }
	}

	[Fact]
	public void UserDataProtectionChecksItsArguments()
	{
		UserDataProtection udp = new UserDataProtection(MemoryProtectionScope.SameProcess);
		// For each of the four byte-array methods, null gives ArgumentNullException and an empty
		// array gives ArgumentException.
		Assert.Throws<ArgumentNullException>(() => udp.Protect(null));
		Assert.Throws<ArgumentException>(() => udp.Protect(new byte[0]));
		Assert.Throws<ArgumentNullException>(() => udp.Unprotect(null));
		Assert.Throws<ArgumentException>(() => udp.Unprotect(new byte[0]));
		Assert.Throws<ArgumentNullException>(() => udp.ProtectInMemoryData(null));
		Assert.Throws<ArgumentException>(() => udp.ProtectInMemoryData(new byte[0]));
		Assert.Throws<ArgumentNullException>(() => udp.UnprotectInMemoryData(null));
		Assert.Throws<ArgumentException>(() => udp.UnprotectInMemoryData(new byte[0]));
		Assert.Equal("stream", Assert.Throws<ArgumentNullException>(() => udp.ProtectToStream(Plain, null)).ParamName);
		Assert.Throws<ArgumentNullException>(() => udp.ProtectToStream(null, new MemoryStream()));
		// A MemoryStream built as not writable makes ProtectToStream throw an IOException.
		Assert.Throws<IOException>(() => udp.ProtectToStream(Plain, new MemoryStream(new byte[4], false)));
		Assert.Equal("stream", Assert.Throws<ArgumentNullException>(() => udp.UnprotectFromStream(4, null)).ParamName);
		// A count of zero bytes to read is refused.
		Assert.Throws<ArgumentException>(() => udp.UnprotectFromStream(0, new MemoryStream()));
	}
}
