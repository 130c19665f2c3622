/*
 * Holds one key and uses it to encrypt and decrypt byte arrays, either with Triple DES (24-byte
 * key, 8-byte IV, TripleDESCryptoServiceProvider) or with a mode that inverts every bit; keys can
 * also be written to and read from a colon-separated hex text form. An instance must first be
 * initialized, with a random key and IV or with a key the caller supplies, and the mInitialize
 * flag makes Encrypt, Decrypt and exportKey refuse to run before that. On the export side,
 * exportKey fills an ExportKeyInfo and encode turns it into text. On the import side, decode
 * parses that text back and importKey loads it into another instance. KeyFormat numbers the key
 * formats, and importKey accepts only raw.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Collections;
using System.Text;
using Alvovio.UI.Localization;
/**
* @fileoverview This file defines the Key format  and Crypto class.
*/

/** @constructor
  * Represents the Key format class
  */
public class KeyFormat
{
    /// <summary>
    /// The number is a format's identity: Equals compares only num, so new KeyFormat(1) equals
    /// KeyFormat.raw although they are distinct objects, and importKey relies on this.
    /// </summary>
    public int num;

    public KeyFormat(int value)
    {
        num = value;
    }

    public Boolean Equals(KeyFormat keyf)
    {
        return (keyf.num == this.num);
    }

    /*
    * Key type raw
    */
    public static KeyFormat raw = new KeyFormat(1);

    /*
     * Key type 509
    */
    public static KeyFormat x509 = new KeyFormat(2);

    /*
    * Key type pkcs8
    */
    public static KeyFormat pkcs8 = new KeyFormat(3);

    /*
    * Key type Unknown
    */
    public static KeyFormat unknown = new KeyFormat(4);
}

/** @constructor
  * This class represents the ExportKeyInfo 
  */
public class ExportKeyInfo
{
    /// <summary>
    /// Algo holds a CryptoAlgorithm number and format a KeyFormat number; importKey requires
    /// LengthInBits to be 192.
    /// </summary>
    public int Algo;
    public int format;
    public int LengthInBits;
    public byte[] IV;
    public byte[] keydata;
}

public class Crypto
{
    /** @constructor
     * This class represents the Crypto Class  
     */
    public Crypto()
    {
        // Starts in Triple DES mode with the fixed internal IV until initialize or setIV replaces
        // it.
        mIV = internalIV;
        mAlgorithm = CryptoAlgorithm.TripleDes;
    }

    public Crypto(CryptoAlgorithm algotype)
    {
        mIV = internalIV;

        // A null algorithm falls back to Triple DES.
        if ((algotype != null))
        {
            mAlgorithm = algotype;
        }
        else
        {
            mAlgorithm = CryptoAlgorithm.TripleDes;
        }
    }

    /**  
     * Static routine to check the equality of two given data's.
     */
    static int arraycompare(byte[] a, byte[] b)
    {
        // Returns the number of equal leading bytes, bounded by the shorter array: {1,2,3} against
        // {1,2,9} gives 2, and {1,2} against {1,2,3} also gives 2.
        int minlen;
        int i;

        minlen = a.Length;
        if (minlen > b.Length)
        {
            minlen = b.Length;
        }

        for (i = 0; i < minlen; i++)
        {
            if (a[i] != b[i])
            {
                break;
            }
        }
        return i;
    }

    /**  
     * This method validates the given input
     * and return the True/False depends on the 
     * two given inputs are match or not.
     */
    public Boolean equals(byte[] a, byte[] b)
    {
        // Arrays match only when the lengths agree and the equal prefix spans the whole array; two
        // empty arrays compare equal, since 0 == 0.
        return ((a.Length == b.Length) &&
                (arraycompare(a, b) == a.Length));
    }

    /**  
     * Displays all the values of a given data.
     */
    static void DisplayBytes(byte[] data)
    {
        // Counting from 1 makes i % 16 zero right after every 16th byte, so a line break follows
        // data[15], data[31] and so on.
        for (int i = 1; i <= data.Length; i++)
        {
            Console.Write("{0:x2}  ", data[i - 1]);
            if ((i % 16) == 0) Console.WriteLine("");
        }
        Console.WriteLine();
    }

    /**  
     * This method initializes the crypto algorithm by default.
     */
    public void initialize()
    {
        // In Triple DES mode this draws a random 24-byte (192-bit) key and an 8-byte IV, one DES
        // block, from the system random generator.
        if ((mAlgorithm.Equals(CryptoAlgorithm.TripleDes)))
        {
            try
            {
                byte[] desKey = new byte[24];
                byte[] IV = new byte[8];

                using (RandomNumberGenerator Rng = RandomNumberGenerator.Create())
                {
                    Rng.GetBytes(desKey);
                    mDESKey = desKey;

                    Rng.GetBytes(IV);
                    // Going through setIV applies its 8-byte length check to the new IV.
                    setIV(IV);
                }

                setLengthInBits(192);
                provider = new TripleDESCryptoServiceProvider();
            }
            catch (Exception ex)
            {
                // On any failure the instance is marked uninitialized and the exception is wrapped
                // in Result.
                mInitialize = false;
                throw new Result("NBASE_ERR_EXCEPTION", ex);
            }
            mInitialize = true;
        }
        else if ((mAlgorithm.Equals(CryptoAlgorithm.internalXOR)))
        {
            // The bit-inverting mode needs no key material.
            mInitialize = true;
        }
        else
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }
    }

    /**  
     * This method initializes the crypto algorithm.
     *  
     * @param password a 24 byte key
     */
    public void initialize(byte[] password)
    {
        // A null key falls back to generating a random key and IV.
        if ((password == null))
        {
            initialize();
            return;
        }

        if ((mAlgorithm.Equals(CryptoAlgorithm.TripleDes)))
        {
            // Exactly 24 bytes are required. The array is stored by reference, so later changes to
            // the caller's array change this key.
            if (password.Length != 24)
            {
                throw new Result("NBASE_ERR_INVALID_ARGS");
            }
            try
            {
                // The IV is left as it is: the internal IV unless setIV or importKey replaced it.
                mDESKey = password;
                provider = new TripleDESCryptoServiceProvider();
            }
            catch (Exception ex)
            {
                mInitialize = false;
                throw new Result("NBASE_ERR_EXCEPTION", ex);
            }
            mInitialize = true;
        }
        else if ((mAlgorithm.Equals(CryptoAlgorithm.internalXOR)))
        {
            mInitialize = true;
        }
        else
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }
    }

    /**  
     * This method source the IV for the crypto algorithm.
     *  
     * @param IV as initialization input
     */
    public void setIV(byte[] IV)
    {
        // An IV is accepted only in Triple DES mode. Null restores the internal IV, and any length
        // other than 8 throws.
        if ((mAlgorithm.Equals(CryptoAlgorithm.TripleDes)))
        {
            if (IV != null)
            {
                if (IV.Length != 8)
                {
                    throw new Result("NBASE_ERR_INVALID_ARGS");
                }
                mIV = IV;
            }
            else
            {
                mIV = internalIV;
            }
        }
        else
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }
    }

    /**  
     * This method source the bit length input for the Crypto algorithm.
     *  
     * @param bitLength as initialization input
     */
    public void setLengthInBits(int bitLength)
    {
        // 192 is the only length accepted, and only in Triple DES mode.
        if ((mAlgorithm.Equals(CryptoAlgorithm.TripleDes)))
        {
            if (bitLength != 192)
            {
                throw new Result("NBASE_ERR_INVALID_ARGS");
            }
            mLengthInBits = bitLength;
        }
        else
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }
    }

    /**  
     * This method converts the input byte array into a string.
     *  
     * @param bArray as an input
     */
    static string byteArrayToHexString(byte[] bArray)
    {
        // Null or empty input returns null; otherwise each byte becomes two uppercase hex digits.
        byte temp = 0;
        int loop = 0;
        StringBuilder sb;

        if ((bArray == null) || (bArray.Length <= 0))
        {
            return null;
        }

        string[] hex = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };

        sb = new StringBuilder(bArray.Length * 2);

        for (; loop < bArray.Length; loop++)
        {
            // Takes the high nibble, then the low one: for 0x3C, 0x3C & 0xF0 = 0x30, shifted right
            // by 4 gives 3, so "3"; 0x3C & 0x0F = 0x0C gives "C".
            temp = (byte)(bArray[loop] & 0xf0);
            temp >>= 4;
            temp &= 0x0f;
            sb.Append(hex[temp]);
            temp = (byte)(bArray[loop] & 0x0f);
            sb.Append(hex[temp]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Splits data at every occurrence of token and keeps empty pieces: "a::b" on ":" gives "a",
    /// "", "b". A trailing token adds a final empty string, because the position then equals
    /// data.Length and passes the &lt;= check.
    /// </summary>
    private ArrayList parse(string data, string token)
    {
        ArrayList BrkBuf;
        int firstIndex, crypParse, bufcount;
        string crypSrc;

        crypParse = 0;
        bufcount = token.Length;
        BrkBuf = new ArrayList();
        while ((firstIndex = data.IndexOf(token, crypParse)) != -1)
        {
            // Turns the absolute index into the length of the piece that starts at crypParse.
            firstIndex -= crypParse;
            crypSrc = data.Substring(crypParse, firstIndex);
            BrkBuf.Add(crypSrc);
            // Moves past the piece and the token, so the next search starts just after the
            // separator.
            crypParse = crypParse + firstIndex + bufcount;
        }
        if (crypParse <= data.Length)
        {
            BrkBuf.Add(data.Substring(crypParse)); // last part 
        }

        return BrkBuf;
    }

    /**  
     * This method decodes the encoded key.
     *  
     * @param encoded key as a string
     * @return ExportKeyInfo decoded key.
     */
    public ExportKeyInfo decode(string code)
    {
        ExportKeyInfo info = new ExportKeyInfo();
        // The expected layout is encode:ALGO:FORMAT:IVLEN:KEYLEN:IVHEX:KEYHEX, exactly seven
        // fields; a raw Triple DES key reads encode:<algo>:1:8:18:<16 hex digits>:<48 hex digits>.
        ArrayList brkBuf = parse(code, ":");

        if (brkBuf.Count != 7)
        {
            throw new Result("JBASE_ERR_INVALID_ARGS");
        }

        string hdr = ((string)brkBuf[0]);
        if (!hdr.Equals("encode"))
        {
            throw new Result("JBASE_ERR_INVALID_ARGS");
        }
        info.Algo = int.Parse(((string)brkBuf[1]), System.Globalization.NumberStyles.HexNumber);
        info.format = int.Parse(((string)brkBuf[2]), System.Globalization.NumberStyles.HexNumber);

        int IVlength, keyDatalength;
        // Both lengths are byte counts in hex, so "18" means 24 bytes.
        IVlength = int.Parse((string)brkBuf[3], System.Globalization.NumberStyles.HexNumber);
        keyDatalength = int.Parse((string)brkBuf[4], System.Globalization.NumberStyles.HexNumber);

        // A zero length leaves IV null. Each byte is read from two hex digits, and a field shorter
        // than twice the length makes Substring throw ArgumentOutOfRangeException.
        if (IVlength != 0)
        {
            string val = (string)brkBuf[5];
            int start = 0;
            info.IV = new Byte[IVlength];
            for (int i = 0; i < IVlength; i++)
            {
                string str = val.Substring(start, 2);
                info.IV[i] = (byte)int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                start = start + 2; // for Hex no extra characters
            }
        }

        if (keyDatalength != 0)
        {
            // LengthInBits comes from the key size: 24 bytes × 8 = 192, the only value importKey
            // accepts; a zero key length leaves it at 0, so importKey then throws.
            info.LengthInBits = keyDatalength * 8;
            string val = (string)brkBuf[6];
            int start = 0;

            info.keydata = new byte[keyDatalength];

            for (int i = 0; i < keyDatalength; i++)
            {
                string str = val.Substring(start, 2);
                info.keydata[i] = (byte)int.Parse(str, System.Globalization.NumberStyles.HexNumber);
                start = start + 2; // for Hex no extra characters
            }
        }
        return info;
    }

    /**  
     * This method encodes the key.
     *  
     * @param key data
     * @return string encode key
     */
    public string encode(ExportKeyInfo Info)
    {
        // Numbers are written with ToString("X"), uppercase hex with no leading zeros, which
        // decode reads back with HexNumber. IV and keydata must not be null.
        string status = "encode:";

        status = status + Info.Algo.ToString("X");
        status = status + ":";

        status = status + Info.format.ToString("X"); // convert to Hex
        status = status + ":";

        status = status + Info.IV.Length.ToString("X");
        status = status + ":";

        status = status + Info.keydata.Length.ToString("X");
        status = status + ":";

        // An empty array leaves its field blank, but the ':' separators are still written, so
        // decode still finds seven fields.
        if (Info.IV.Length != 0) // skip an empty IV
        {
            status = status + byteArrayToHexString(Info.IV);
        }
        status = status + ":";

        if (Info.keydata.Length != 0) // skip empty key data
        {
            status = status + byteArrayToHexString(Info.keydata);
        }
        return (status);
    }

    /**  
     * This method imports the key.
     *  
     * @param Key data as input
     */
    public void importKey(ExportKeyInfo info)
    {
        if (mAlgorithm.Equals(CryptoAlgorithm.internalXOR))
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }

        if (info == null)
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }

        CryptoAlgorithm algo = new CryptoAlgorithm(info.Algo);
        KeyFormat format = new KeyFormat(info.format);

        // A key whose length is not 192 bits is rejected here, before any key is loaded.
        setLengthInBits(info.LengthInBits);
        mIV = info.IV;

        if (algo.Equals(CryptoAlgorithm.TripleDes) &&
            format.Equals(KeyFormat.raw))
        {
            // setIV checks the 8-byte IV, or restores the internal IV when it is null; initialize
            // then checks the 24-byte key and creates the provider.
            setIV(info.IV);
            initialize(info.keydata);
        }
        else
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }
    }

    /**  
     * This method exports the key.
     *  
     * @param void
     */
    public ExportKeyInfo exportKey()
    {
        // Export works only after initialization and only in Triple DES mode; other modes throw.
        if (!mInitialize)
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }
        if (mAlgorithm.Equals(CryptoAlgorithm.internalXOR))
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }

        ExportKeyInfo info = null;

        if (mAlgorithm.Equals(CryptoAlgorithm.TripleDes))
        {
            info = new ExportKeyInfo();

            info.Algo = mAlgorithm.num;
            info.format = KeyFormat.raw.num;
            info.LengthInBits = mLengthInBits;
            // The arrays are shared, not copied, so changes to the exported arrays change this
            // instance's key and IV.
            info.keydata = mDESKey;
            info.IV = mIV;
        }
        return info;
    }

    /**  
     * This method is used to encrypt the given data
     */
    public byte[] Encrypt(byte[] data)
    {

        if (!mInitialize)
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }

        if (data == null)
        {
            return null;
        }

        if (mAlgorithm.Equals(CryptoAlgorithm.TripleDes))
        {
            ICryptoTransform desencrypt;

            // Each call builds a new encryptor from the stored key and IV, using the provider's
            // default CBC mode and PKCS7 padding, so the output is rounded up to the next multiple
            // of 8: 10 bytes give 16, and 16 bytes give 24.
            desencrypt = provider.CreateEncryptor(mDESKey, mIV);

            CryptoStream cs;
            using (MemoryStream ms = new MemoryStream())
            {
                using (cs = new CryptoStream(ms, desencrypt, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                    // FlushFinalBlock writes the padded last block. Disposing the CryptoStream
                    // also closes ms, but MemoryStream.ToArray still works on a closed stream.
                    cs.FlushFinalBlock();
                }
                return (ms.ToArray());
            }
        }
        else if ((mAlgorithm == CryptoAlgorithm.internalXOR))
        {
            byte[] plaintBytes;

            // The input is cloned so the caller's array stays unchanged. XOR with 0xFF undoes
            // itself, so Encrypt and Decrypt do the same thing: 0x0F becomes 0xF0 and back again.
            plaintBytes = (byte[])data.Clone();

            for (int i = 0; i < plaintBytes.Length; i++)
            {
                plaintBytes[i] ^= 0xFF;
            }
            return plaintBytes;
        }
        else
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }
    }

    /**  
     * This method is used to decrypt the given data  
     */
    public byte[] Decrypt(byte[] data)
    {
        if (!mInitialize)
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }

        if (data == null)
        {
            return null;
        }

        if (mAlgorithm.Equals(CryptoAlgorithm.TripleDes))
        {
            ICryptoTransform desencrypt;

            // The key and IV must be the ones used to encrypt; FlushFinalBlock strips the padding
            // and can throw CryptographicException when they differ.
            desencrypt = provider.CreateDecryptor(mDESKey, mIV);

            CryptoStream cs;
            using (MemoryStream ms = new MemoryStream())
            {
                using (cs = new CryptoStream(ms, desencrypt, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                    cs.FlushFinalBlock();
                }
                return (ms.ToArray());
            }
        }
        else if ((mAlgorithm == CryptoAlgorithm.internalXOR))
        {
            byte[] plaintBytes;

            // This is the same inversion as Encrypt, which restores the original bytes.
            plaintBytes = (byte[])data.Clone();

            for (int i = 0; i < plaintBytes.Length; i++)
            {
                plaintBytes[i] ^= 0xFF;
            }

            return plaintBytes;
        }
        else
        {
            throw new Result("NBASE_ERR_INVALID_ARGS");
        }
    }

    [STAThread]
    static void Main(string[] args)
    {
    }

    /// <summary>
    /// Set at construction and never changed afterwards; it selects the branch in every method.
    /// </summary>
    private CryptoAlgorithm mAlgorithm;
    private byte[] mIV;
    private byte[] mDESKey;
    private int mLengthInBits;
    /// <summary>
    /// Set to true only by a successful initialize, and checked by Encrypt, Decrypt and exportKey.
    /// </summary>
    Boolean mInitialize;
    TripleDESCryptoServiceProvider provider;

    /// <summary>
    /// The IV used until initialize, setIV or importKey replaces it.
    /// </summary>
    static byte[] internalIV = { 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39 };
}
