/*
 * Declares string encryption and decryption, decryption of text or files into a typed value,
 * callback-based encryption, and access to an Encrypter.
 */
using System;
using UnityEngine;
using Fox;
using Fox.Helpers;
using System.IO;

namespace Fox
{
    public interface IEncryptionService
    {
		string Encrypt(string content);
        string Decrypt(string encryptedContent);
        T DecryptFile<T>(string encryptedContent);
        T DecryptFile<T>(FileInfo file);
        void EncryptAsync(string content, Action<string> callback);

        Encrypter GetEncrypter();
    }
}
