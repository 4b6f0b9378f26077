using System;

namespace EvmeMex
{
	/// <summary>
	/// CRC-16/CCITT (polynomial 0x1021) over a byte array, starting from the chosen initial value.
	/// </summary>
	public class CRC16
	{
		public enum InitialCrcValue { Zeros = 0 }

		const ushort poly = 0x1021;
		ushort[] table = new ushort[256];
		ushort initialValue;

		public CRC16 ( InitialCrcValue initialValue )
		{
			this.initialValue = (ushort)initialValue;
			for ( int i = 0; i < table.Length; i++ )
			{
				ushort temp = 0;
				ushort a = (ushort)( i << 8 );
				for ( int j = 0; j < 8; j++ )
				{
					if ( ( ( temp ^ a ) & 0x8000 ) != 0 )
						temp = (ushort)( ( temp << 1 ) ^ poly );
					else
						temp <<= 1;
					a <<= 1;
				}
				table[i] = temp;
			}
		}

		/// <summary>
		/// The checksum as two bytes, low byte first.
		/// </summary>
		public byte[] ComputeChecksumBytes ( byte[] bytes )
		{
			ushort crc = initialValue;
			for ( int i = 0; i < bytes.Length; i++ )
				crc = (ushort)( ( crc << 8 ) ^ table[( crc >> 8 ) ^ bytes[i]] );
			return BitConverter.GetBytes ( crc );
		}
	}
}
