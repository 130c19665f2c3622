using System.IO;

#pragma warning disable 1591
namespace Alvovio {
    /// <summary>
    /// Provides an interface to encrypt and decrypt data.
    /// </summary>
    /// <typeparam name="T">
    /// Generic type to support encryption and decryption of any sensitive data.
    /// </typeparam>
    public interface IDataProtection<T> {
        /// <summary>
        /// Encrypts the data and stores it in-memory.
        /// </summary>
        /// <param name="data">
        /// Data to encrypt.
        /// </param>
        /// <returns>
        /// Returns encrypted data stored in memory.
        /// </returns>
        byte[] ProtectInMemoryData(T data);

        /// <summary>
        /// Decrypts an in-memory data.
        /// </summary>
        /// <param name="data">
        /// Data to decrypt.
        /// </param>
        /// <returns>
        /// Returns decrypted data stored in memory.
        /// </returns>
        byte[] UnprotectInMemoryData(T data);

        /// <summary>
        /// Encrypts the data to a stream.
        /// </summary>
        /// <param name="data">
        /// The data to encrypt.
        /// </param>
        /// <param name="stream">
        /// <see cref="Stream"/> to write the data to.
        /// </param>
        /// <returns>
        /// Returns count of bytes written to the stream.
        /// </returns>
        int ProtectToStream(T data, Stream stream);

        /// <summary>
        /// Decrypts data from a stream.
        /// </summary>
        /// <param name="bytesLengthToRead">
        /// Bytes length to read from stream and decrypt.
        /// </param>
        /// <param name="stream">
        /// The stream to read from.
        /// </param>
        /// <returns>
        /// Returns decrypted data that strems from a stream.
        /// 
        /// </returns>
        byte[] UnprotectFromStream(int bytesLengthToRead, Stream stream);

        /// <summary>
        /// Encrypts the data.
        /// </summary>
        /// <param name="data">
        /// Data to encrypt.
        /// </param>
        /// <returns>
        /// Returns encrypted data.
        /// </returns>
        byte[] Protect(T data);

        /// <summary>
        /// Decrypts the data.
        /// </summary>
        /// <param name="encryptedData">
        /// Encrypted data to decrypt.
        /// </param>
        /// <returns>
        /// Returns the decrypted data.
        /// </returns>
        byte[] Unprotect(T encryptedData);
    }
}
#pragma warning restore 1591
