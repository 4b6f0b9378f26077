using System;
using System.IO;
using System.Text;

using System.Security.Cryptography;



namespace EvmeMex
{
	/// <summary>
	/// MD5 Hash Code generator.
	/// </summary>
	public static class MD5
	{
		/// <summary>
		/// Returns an MD5 hash as a string
		/// </summary>
		public static string GetMD5 ( string input )
		{
			byte[]   	buffer          = Encoding.ASCII.GetBytes( input );

            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] hashed = md5.ComputeHash(buffer);

			// The 16 digest bytes are formatted as a Guid, which reorders the first groups rather
			// than giving plain hex.
			Guid         md5HashCode     = new Guid( hashed );

			string       s               = md5HashCode.ToString();
			return ( s );
		}
	}
}
