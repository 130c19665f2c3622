using System;
using System.IO;
using System.Security.Cryptography;

#pragma warning disable 1591
namespace Alvovio {
    /// <summary>
    /// Encapsulates all methods necessary to encrypt and decrypt data using the Data Protection API (DpAPI)
    /// and methods to encrypt and decrypt data on the local computer using <see cref="MemoryProtectionScope"/>
    /// with shared access between all processes of the same user.
    /// </summary>
    public sealed class UserDataProtection : IDataProtection<byte[]> {
        private const string ERROR_USERDATA = "data byte array length must be greater than zero";
        private byte[] byteEntropy;
        private DataProtectionScope protectionScope;
        private MemoryProtectionScope memProtectionScope;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public UserDataProtection() {
            // The defaults restrict access to the current user: CurrentUser for stored data and
            // SameLogon for in-memory data, with no entropy.
            protectionScope = DataProtectionScope.CurrentUser;
            memProtectionScope = MemoryProtectionScope.SameLogon;
        }

        /// <summary>
        /// Constructor to support the initialization of the required members <see cref="DataProtectionScope"/> and 
        /// <see cref="MemoryProtectionScope"/>
        /// </summary>
        /// <param name="scope">
        /// One of the enumeration values defined in <see cref="DataProtectionScope"/>.
        /// </param>
        /// <param name="useRandomEntropy">
        /// A value that determines whether random entropy to be created or not.
        /// </param>
        /// <param name="memoryProtectionScope">
        /// One of the enumeration values defined in <see cref="MemoryProtectionScope"/>.
        /// </param>
        public UserDataProtection(DataProtectionScope scope,
                bool useRandomEntropy, MemoryProtectionScope memoryProtectionScope) {
            protectionScope = scope;
            memProtectionScope = memoryProtectionScope;
            if (useRandomEntropy) {
                // Entropy is made once per instance and is never stored or exposed, so anything
                // this instance protects can be unprotected only by this same instance; after it
                // is discarded, that ciphertext cannot be recovered.
                byteEntropy = CreateRandomEntropy();
            }
        }

        /// <summary>
        /// Constructor to support the initialization of the required members <see cref="MemoryProtectionScope"/>.
        /// </summary>
        /// <param name="memoryProtectionScope">
        /// One of the enumeration values defined in <see cref="MemoryProtectionScope"/>.
        /// </param>
        public UserDataProtection(MemoryProtectionScope memoryProtectionScope) {
            memProtectionScope = memoryProtectionScope;
            // Stored data always uses CurrentUser scope and no entropy with this constructor, and
            // only the memory scope can be chosen.
            protectionScope = DataProtectionScope.CurrentUser;
        }

        /// <summary>
        /// Encrypts the data in a byte array which is stored in memory, encrypts it and 
        /// does not overwrite the original data.
        /// </summary>
        /// <param name="data">
        /// Array that contains the data to encrypt.
        /// </param>
        /// <returns>
        /// A byte array that represents the encrypted data.
        /// </returns>
        public byte[] ProtectInMemoryData(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            if (data.Length <= 0) {
                throw new ArgumentException(ERROR_USERDATA);
            }
            // The copy keeps the caller's array unchanged, because ProtectedMemory encrypts the
            // buffer it is given in place.
            byte[] orgData = new byte[data.Length];
            Buffer.BlockCopy(data, 0, orgData, 0, data.Length);
            // ProtectedMemory.Protect works in place and requires the length to be a multiple of
            // 16 bytes, so a 20-byte array is rejected by the platform rather than padded here.
            ProtectedMemory.Protect(orgData, memProtectionScope);
            return orgData;
        }

        /// <summary>
        /// Decrypts the specified encrypted data stored in memory and does not overwrite the original data.
        /// </summary>
        /// <param name="data">
        /// Array that contains the encrypted data to decrypt.
        /// </param>
        /// <returns>
        /// A byte array that represents the decrypted data.
        /// </returns>
        public byte[] UnprotectInMemoryData(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            if (data.Length <= 0) {
                throw new ArgumentException(ERROR_USERDATA);
            }
            byte[] orgData = new byte[data.Length];
            Buffer.BlockCopy(data, 0, orgData, 0, data.Length);
            // Decrypts in place on the copy, and only succeeds with the same MemoryProtectionScope
            // that was used to protect the data.
            ProtectedMemory.Unprotect(orgData, memProtectionScope);
            return orgData;
        }

        /// <summary>
        /// Encrypts the data in a byte array, encrypt it and writes it to a stream.
        /// </summary>
        /// <param name="data">
        /// Array that contains the data to encrypt.
        /// </param>
        /// <param name="stream">
        /// The <see cref="Stream"/> to write the encrypted data.
        /// </param>
        /// <returns>
        /// Returns the count of bytes written to the stream.
        /// </returns>
        public int ProtectToStream(byte[] data, Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            int bytesWritten = 0;
            // Protect runs before the CanWrite check, so a null or empty input throws
            // ArgumentNullException or ArgumentException even when the stream is not writable.
            byte[] encrypedData = Protect(data);
            if (!stream.CanWrite) {
                throw new IOException("Cannot write to the stream.");
            }
            // Protect either returns an array or throws, so in practice this branch is always
            // taken, and the return value equals the ciphertext length.
            if (encrypedData != null) {
                stream.Write(encrypedData, 0, encrypedData.Length);
                bytesWritten = encrypedData.Length;
            } 
            return bytesWritten;
        }

        /// <summary>
        /// Decrypts an encrypted a byte array read from stream.
        /// </summary>
        /// <param name="bytesLengthToRead">Number of bytes to read from the stream and decrypt.</param>
        /// <param name="stream">
        /// The <see cref="Stream"/> to read data from.
        /// </param>
        /// <returns>
        /// Returns decrypted data.
        /// </returns>
        public byte[] UnprotectFromStream(int bytesLengthToRead, Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            // A negative count throws OverflowException here, and zero produces an empty buffer,
            // which Unprotect rejects with ArgumentException.
            byte[] encrypedData = new byte[bytesLengthToRead];
            if (!stream.CanRead) {
                throw new IOException("Could not read the stream.");
            }
            // A stream may return fewer bytes than asked for in one call, so reading goes on until
            // the count is reached or the stream ends.
            int bytesRead = 0, count;
            while (bytesRead < bytesLengthToRead && (count = stream.Read(encrypedData, bytesRead, bytesLengthToRead - bytesRead)) > 0)
                bytesRead += count;
            return Unprotect(encrypedData);
        }

        /// <summary>
        /// Encrypts the data in a byte array.
        /// </summary>
        /// <param name="data">
        /// Array that contains the data to encrypt.
        /// </param>
        /// <returns>
        /// A byte array that represents the encrypted data.
        /// </returns>
        public byte[] Protect(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            if (data.Length <= 0) {
                throw new ArgumentException(ERROR_USERDATA);
            }
            // byteEntropy stays null unless random entropy was requested, in which case the data
            // is protected with the scope alone.
            byte[] encryptedData = ProtectedData.Protect(data, byteEntropy, protectionScope);
            return encryptedData;
        }

        /// <summary>
        /// Decrypts the specified encrypted byte array.
        /// </summary>
        /// <param name="encryptedData">
        /// Array that contains the encrypted data to decrypt.
        /// </param>
        /// <returns>
        /// A byte array that represents the decrypted data.
        /// </returns>
        public byte[] Unprotect(byte[] encryptedData) {
            if (encryptedData == null) {
                throw new ArgumentNullException("encryptedData");
            }
            if (encryptedData.Length <= 0) {
                throw new ArgumentException("encryptedData byte array length must be greater than zero");
            }
            // Must use the same entropy and scope as the matching Protect call, otherwise
            // ProtectedData.Unprotect throws a CryptographicException.
            byte[] decryptedData = ProtectedData.Unprotect(encryptedData, byteEntropy, protectionScope);
            return decryptedData;
        }

        /// <summary>
        /// Method to generate a random 16-byte entropy to use to encrypt and decrypt the data. 
        /// </summary>
        /// <remarks>
        /// Using entropy when you protect the data, obtaining the protected data from memory will not reveal 
        /// the data if the entropy is still in memory. Because of this the same entropy value must be provided
        /// to the method that will unprotect the data.
        /// </remarks>
        /// <returns>Random byte array for entropy.</returns>
        public static byte[] CreateRandomEntropy() {
           // 16 bytes of entropy; the same array must be passed to Unprotect, so data protected by
           // one instance can only be unprotected by an instance holding this exact array.
           byte[] byteRandomEntropy = new byte[0x10];
           using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
               rng.GetBytes(byteRandomEntropy);
           return byteRandomEntropy;
        }
    }
}
#pragma warning restore 1591
