/*
 * Masks file contents and short strings with XOR and converts bytes to and from hex. Files use a
 * repeating 16-byte key hashed from the lower-cased file name and a fixed suffix, so reading
 * undoes writing under the same name. String helpers apply a mask based on length and position,
 * and then hex-encode the result.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace BelroRex.Utils {
	internal static class Security {

		internal static void XORBuffer(byte[] buf, byte[] clave, int pos = 0) {
			XORBuffer(buf, clave, pos, buf.Length);
		}

		internal static void XORBuffer(byte[] buf, byte[] clave, int pos, int len) {
			// The key index wraps by modulo, and pos shifts the starting key byte. XOR with the
			// same key and pos undoes itself. An empty key throws on the division by zero.
			for (int i = 0; i < len; i++) buf[i] ^= clave[(pos + i) % clave.Length];
		}

		private static void XORBuffer(byte[] buf, string filename) {

			byte[] clave = GetEncryptKey(filename);
			XORBuffer(buf, clave);

		}

		internal static byte[] GetEncryptKey(string fname) {
			// Using only the lower-cased file name makes the key independent of folder and letter
			// case.
			fname = Path.GetFileName(fname).ToLower();
			return MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(fname + "_cae_content"));
		}

		internal static void WriteEncryptedBytes(string path, byte[] buffer) {

			// Masks a clone, so the caller's buffer stays unchanged.
			byte[] datos = (byte[])buffer.Clone();
			XORBuffer(datos, path);
			File.WriteAllBytes(path, datos);

		}

		internal static byte[] ReadEncryptedBytes(string path) {

			byte[] datos = File.ReadAllBytes(path);
			XORBuffer(datos, path);
			return datos;

		}

		internal static byte[] ReadEncryptedBytes(string path, int pos, int len) {

			byte[] datos = new byte[len];
			using (FileStream fs = File.OpenRead(path)) {
				fs.Position = pos;
				fs.Read(datos, 0, len);
				fs.Close();
				XORBuffer(datos, path);
			}

			return datos;

		}

		//--------------------- passwords

		internal static byte[] EncryptDecrypt(string buffer) {

			int n = buffer.Length;
			byte[] key = new byte[n];
			// The mask byte depends only on the length n and the position x, so running the result
			// through again restores the input. The cast keeps only each char's low byte.
			for (int x = 0; x < n; x++) key[x] = (byte)(buffer[x] ^ (byte)(286331153 * (n + x + 1)));
			return key;
		}

		internal static byte[] EncryptDecrypt(byte[] buffer) {

			int n = buffer.Length;
			byte[] key = new byte[n];
			for (int x = 0; x < n; x++) key[x] = (byte)(buffer[x] ^ (byte)(286331153 * (n + x + 1)));
			return key;
		}

		internal static string Hexadecimar(byte[] buffer) {
			StringBuilder hex = new StringBuilder();
			foreach (byte b in buffer) {
				hex.Append(b.ToString("X2"));
				//The "X2" part is what does the trick, it tells the String.Format() function to convert the int to a hexadecimal representation.
			}
			return hex.ToString();

		}

		internal static byte[] Deshexadecimar(string buffer) {


			int n = buffer.Length / 2;
			// Odd-length input gives null, which DecryptAndDeHex turns into an empty string. A
			// non-hex digit throws from Convert.ToByte.
			if (n * 2 != buffer.Length)
				return null;

			int j;
			byte[] key = new byte[n];
			for (int x = 0; x < n; x++) {
				j = x * 2;
				key[x] = Convert.ToByte("0X" + buffer[j] + buffer[j + 1], 16);
			}

			return key;
		}

		internal static string EncryptAndHex(string buffer) {

			if (string.IsNullOrEmpty(buffer)) return "";
			byte[] res = EncryptDecrypt(Encoding.UTF8.GetBytes(buffer));
			if (res == null) return "";
			return Hexadecimar(res);

		}

		internal static string DecryptAndDeHex(string buffer) {

			if (string.IsNullOrEmpty(buffer)) return "";
			byte[] res = Deshexadecimar(buffer);
			if (res == null) return "";
			return Encoding.UTF8.GetString(EncryptDecrypt(res), 0, res.Length);

		}

		internal static string ComputeMD5(string str) {

			// https://stackoverflow.com/questions/5088975/create-md5-hash-in-c-sharp
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			byte[] hash = new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(encoding.GetBytes(str));
			StringBuilder sb = new StringBuilder();
			foreach (byte bt in hash) {
				sb.Append(bt.ToString("x2"));
			}

			return sb.ToString();

		}

	}
}
