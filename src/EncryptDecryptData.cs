using System;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Summary description for EncryptDecryptData
/// </summary>
public class EncryptDecryptData
{

    /// <summary>
    /// Holds no state; each call builds its own cipher.
    /// </summary>
    public EncryptDecryptData()
    {
    }

    /// <summary>
    /// Hex adecimal to integer.
    /// </summary>
    /// <param name="ch">A char.</param>
    /// <returns>If ch is 0-9 it returns integer corresponding to that.
    /// If ch is a-f or A-F it returns corrresponding integer. If ch is other than
    /// above then it returns -1.</returns>
    private Int32 HexToInt(Char ch)
    {
        // Digits give 0-9 and letters a-f or A-F give 10-15. The -1 lets callers reject any other
        // character.
        if (ch >= '0' && ch <= '9') return (ch - '0');
        if (ch >= 'a' && ch <= 'f') return (ch - 'a' + 10);
        if (ch >= 'A' && ch <= 'F') return (ch - 'A' + 10);
        return -1;
    }

    /// <summary>
    /// This method generates hex representation of individual bytes in byte array.
    /// Resultant length of returing string is twice of length of parameter byte array.
    /// </summary>
    /// <param name="bArray">Byte array.</param>
    /// <returns>String of hex representing byte array.</returns>
    public string GetHexFromByteArray(Byte[] bArray)
    {
        Byte b;
        Int32 i;

        // Null or empty input gives null, not an empty string.
        if (bArray == null || bArray.Length <= 0) return null;

        string[] mapArray = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
        StringBuilder sb;
        sb = new StringBuilder(bArray.Length * 2);

        for (i = 0; i < bArray.Length; i++)
        {
            // The high nibble comes first and digits are uppercase: 0x3C gives "3C". The output is
            // twice the input length.
            b = (Byte)(bArray[i] & 0xF0);
            b >>= 4;
            b &= 0x0F;
            sb.Append(mapArray[b]);
            b = (Byte)(bArray[i] & 0x0F);
            sb.Append(mapArray[b]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// This method genertae byte array from hex representation of bytes.
    /// It converts hex chars to respective byte.
    /// </summary>
    /// <param name="encryptedString">String representing hex</param>
    /// <returns>A byte array. Length of returned byte array is half of the length of
    /// passed string.</returns>
    public Byte[] GetBytesFromHex(string encryptedString)
    {
        Int32 i;

        try
        {
            // Odd lengths are rejected because every byte needs two digits.
            if (encryptedString.Length % 2 != 0)
                throw new Exception("Length of hex string is not valid");

            Byte[] d = new Byte[encryptedString.Length / 2];
            Int32 j = 0;

            for (i = 0; i < encryptedString.Length; i++)
            {
                // i is even here, and the length is even, so i + 1 is in range.
                if (HexToInt(encryptedString[i]) < 0 || HexToInt(encryptedString[i + 1]) < 0)
                    throw new Exception("Hex string holds a character that is not hex");
                // The i++ inside the index consumes the second digit. Together with the loop's
                // i++, each pass moves on two characters: "a0" gives 10*16+0 = 160.
                d[j] = (Byte)(HexToInt(encryptedString[i++]) * 16 + HexToInt(encryptedString[i]));
                j++;
            }

            return d;
        }
        catch (Exception e)
        {
            // Any failure, null input included, is written to the console and reported as null.
            System.Console.WriteLine(e.Message);
        }
        return null;

    }

    /// <remarks>
    /// This method decrypts the supplied byte array and returns the
    /// decrypted string.
    /// </remarks>
    /// <param name="encryptedDataInBytes">
    /// Byte array to be decrypted.
    /// </param>
    /// <returns>The decrypted string extracted from the input byte array.</returns>
    public String DecryptData(byte[] encryptedDataInBytes)
    {
        try
        {
            //p_key is 24 bytes as we are following 3DES algo. 
            byte[] p_key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 
                    0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 
                    0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
            
            byte[] iv = { 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39 };

            // Key, IV and 192-bit length must match EncryptData exactly, or the decrypted bytes
            // will differ.
            Crypto cod = new Crypto(CryptoAlgorithm.TripleDes);
            cod.setIV(iv);

            // set the key length
            cod.setLengthInBits(192);

            cod.initialize(p_key);

            // decrypt data
            byte[] decryptedDataInBytes;
            decryptedDataInBytes = cod.Decrypt(encryptedDataInBytes);
            // Bytes are read as UTF-8, the same encoding EncryptData writes.
            String szDecryptedData = UTF8Encoding.UTF8.GetString(decryptedDataInBytes);
            return szDecryptedData;
        }

        catch (Exception e)
        {
            // A null result covers bad input and failed decryption alike.
            System.Console.WriteLine(e.Message);
        }
        return null;

    }
    /// <remarks>
    /// This method encryted the supplied string in a byte array and
    /// returns it to the caller.
    /// </remarks>
    /// <param name="dataToEncrypt">
    /// String to be encrypted.
    /// </param>
    /// <returns>The encrypted byte array extracted from the input data.</returns>
    public byte[] EncryptData(string dataToEncrypt)
    {
        try
        {
            //p_key is 24 bytes as we are following 3DES algo. 
            byte[] p_key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 
                    0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 
                    0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };

            byte[] iv = { 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39 };

            Crypto cod = new Crypto(CryptoAlgorithm.TripleDes);
            cod.setIV(iv);

            // set the key length
            cod.setLengthInBits(192);

            cod.initialize(p_key);
            
            // A null string throws ArgumentNullException here. The catch below turns that into a
            // null return.
            byte[] plainDataInBytes= UTF8Encoding.UTF8.GetBytes(dataToEncrypt);
            // encrypt data
            byte[] encryptedDataInBytes = cod.Encrypt(plainDataInBytes);
            return encryptedDataInBytes;
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.Message);
        }
        return null;
    }
}
