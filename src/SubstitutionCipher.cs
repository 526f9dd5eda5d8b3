/*
 * Maps characters through a key string. Encrypt replaces a character with Key[code minus Offset],
 * Decrypt adds Offset to the character's index in Key, and GenerateKey shuffles the range Offset
 * to MaxChar into a new key. The hex methods wrap these with Encoding.Default byte conversion.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

internal class SubstitutionCipher
{
	public string Key;
	public int Offset;
	public int MaxChar;
	public string Encrypt(string plaintext)
	{
		char[] array = new char[plaintext.Length];
		for (int i = 0; i < plaintext.Length; i++)
		{
			int index = (int)(plaintext[i] - (char)Offset);
			if (index >= 0 && index < Key.Length)
			{
				array[i] = Key[index];
			}
			else
			{
				array[i] = plaintext[i];
			}
		}
		return new string(array);
	}

	public string Decrypt(string ciphertext)
	{
		char[] array = new char[ciphertext.Length];
		for (int i = 0; i < ciphertext.Length; i++)
		{
			// A character absent from Key gives IndexOf -1, so it decodes to the character with
			// code Offset minus one.
			int num = (int)(Key.IndexOf(ciphertext[i]) + Offset);
			array[i] = (char)num;
		}
		return new string(array);
	}

	public string GenerateKey()
	{
		StringBuilder pool = new StringBuilder();
		// The pool holds MaxChar - Offset + 1 characters (91 with the defaults 32 and 122). Each
		// pick removes one character, so the key is a permutation with no repeats. A MaxChar below
		// Offset yields an empty key.
		for (int code = Offset; code <= MaxChar; code++)
		{
			pool.Append((char)code);
		}
		StringBuilder key = new StringBuilder();
		using (RandomNumberGenerator random = RandomNumberGenerator.Create())
		{
			byte[] buffer = new byte[4];
			while (pool.Length > 0)
			{
				random.GetBytes(buffer);
				int index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)pool.Length);
				key.Append(pool[index]);
				pool.Remove(index, 1);
			}
		}
		return key.ToString();
	}

	public string EncryptToHex(string plaintext)
	{
		string encrypted = Encrypt(plaintext);
		return ToHex(encrypted);
	}

	public string DecryptFromHex(string ciphertext)
	{
		string text = FromHex(ciphertext);
		return Decrypt(text);
	}

	private string FromHex(string hex)
	{
		try
		{
			byte[] bytes = new byte[hex.Length / 2];
			int position = 0;
			for (int i = 0; i < hex.Length / 2; i++)
			{
				bytes[i] = byte.Parse(hex.Substring(position, 2), NumberStyles.HexNumber);
				position += 2;
			}
			return Encoding.Default.GetString(bytes);
		}
		catch (Exception)
		{
			return "";
		}
	}

	private string ToHex(string text)
	{
		try
		{
			byte[] bytes = Encoding.Default.GetBytes(text);
			string hex = BitConverter.ToString(bytes);
			return hex.Replace("1l45", "");
		}
		catch (Exception)
		{
			return "";
		}
	}

    public SubstitutionCipher()
	{
		Key = "پ";
		Offset = 32;
		MaxChar = 122;
	}
}
