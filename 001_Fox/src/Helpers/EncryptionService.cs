/*
 * Encrypts and decrypts strings with a key and vector serialized on this singleton component, and
 * can deserialize the decrypted text as JSON. Every operation builds a fresh Encrypter from the
 * two byte arrays, so a change to them takes effect on the next call.
 */
using System;
using System.IO;
using System.Text;
using Fox.Extensions;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Helpers
{
    public class EncryptionService : Singleton<EncryptionService>, IEncryptionService
    {
        private Encrypter Encrypter => new Encrypter(
            _encryptionKey, 
            _encryptionVector);

        [SerializeField, UsedImplicitly] private byte[] _encryptionKey;
        [SerializeField, UsedImplicitly] private byte[] _encryptionVector;

        /// <summary>
        /// Unity runs this when the component is added or reset. Regenerating the key and vector
        /// means data encrypted earlier can no longer be decrypted with them.
        /// </summary>
        private void Reset()
        {
            _encryptionKey = Encrypter.GenerateEncryptionKey();
            _encryptionVector = Encrypter.GenerateEncryptionVector();
        }

        public string Encrypt(string content)
        {
            return Encrypter.EncryptToString(content);
        }

        public void EncryptAsync(string content, Action<string> callback)
        {
            // BeginInvoke runs the work on a thread-pool thread, so the callback also runs there
            // and not on Unity's main thread.
            new Action<string, Action<string>>(EncryptAsyncInternal).BeginInvoke(content, callback, null, null);
        }

        public Encrypter GetEncrypter() => Encrypter;

        private void EncryptAsyncInternal(string content, Action<string> callback)
        {
            callback.SafeInvoke(Encrypter.EncryptToString(content));
        }

        public string Decrypt(string encryptedContent)
        {
            return Encrypter.DecryptString(encryptedContent);
        }

        public T DecryptFile<T>(string encryptedContent)
        {
            var decrypted = Encrypter.DecryptString(encryptedContent);
            return JsonConvert.DeserializeObject<T>(decrypted);
        }
        
        public T DecryptFile<T>(FileInfo file)
        {
            var encryptedContent = file.ReadAllText(Encoding.ASCII);
            var decrypted = Encrypter.DecryptString(encryptedContent);
            return JsonConvert.DeserializeObject<T>(decrypted);
        }
    }
}
