using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// A simple wrapper around a file, which allows reading and writing encrypted info.
    /// </summary>
	public class SaveFile
	{
		string _name;
		string _path;

		public string FullPath
		{
			get
			{
				return _path + "/" + _name;
			}
		}

		public bool Exists
		{
			get
			{
				// An empty or null name reports false without touching the disk.
				return !string.IsNullOrEmpty( _name ) && File.Exists( FullPath );
			}
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIBEVEL.Core.SaveFile"/> class.
        /// </summary>
        /// <param name="name">The file name.</param>
        /// <param name="path">The save path.</param>
		public SaveFile( string name, string path )
		{
			_name = name;
			_path = path;
		}

        /// <summary>
        /// Deletes the current file.
        /// </summary>
        public void Delete()
        {
            File.Delete(FullPath);
        }

        /// <summary>
        /// Writes encrypted content to the file. This is not save tamper-proof, a savvy user
        /// can still inject its encrypted content (if secret is known); but should protect the
        /// game from most naive users.
        /// </summary>
        /// <param name="secret">The secret key.</param>
        /// <param name="content">The contents to write.</param>
        public void Write(string secret, string content)
		{
			// Key and IV are derived from the secret alone with a fixed salt. The same secret
			// therefore gives the same key and IV on every write and read, and Read must repeat
			// these steps exactly.
			using(var crypt = Rijndael.Create())
			{
				var salt = new byte[8];
				var rfc = new Rfc2898DeriveBytes(secret, salt);
				// The 32-byte key and then the 16-byte IV are drawn in sequence from one
				// derivation. Changing the order or the sizes changes both and makes existing
				// files unreadable.
				crypt.Key = rfc.GetBytes(256 / 8);
				crypt.IV = rfc.GetBytes(128 / 8);
			
				var encryptor = crypt.CreateEncryptor(crypt.Key, crypt.IV);
				// File.Create truncates an existing file, so the previous content is replaced, not
				// appended to.
				using(var os = File.Create(FullPath))
				{
					using(var cs = new CryptoStream(os, encryptor, CryptoStreamMode.Write))
					{
						using(var w = new StreamWriter(cs))
						{
							w.Write(content);
						}
					}
				}
			}
		}

        /// <summary>
        /// Reads encrypted content from the previously written file.
        /// </summary>
        /// <param name="secret">The secret key.</param>
        /// <returns>The read string.</returns>
        public string Read(string secret)
		{
			// Must mirror Write: same salt, same draw order and same sizes, or decryption fails or
			// yields garbled text.
			using(var crypt = Rijndael.Create())
			{
				var salt = new byte[8];
				var rfc = new Rfc2898DeriveBytes(secret, salt);
				crypt.Key = rfc.GetBytes(256 / 8);
				crypt.IV = rfc.GetBytes(128 / 8);

				var decryptor = crypt.CreateDecryptor(crypt.Key, crypt.IV);
				using(var os = File.OpenRead(FullPath))
				{
					using(var cs = new CryptoStream(os, decryptor, CryptoStreamMode.Read))
					{
						using(var r = new StreamReader(cs))
						{
							return r.ReadToEnd();
						}
					}
				}
			}
		}
	}
}
