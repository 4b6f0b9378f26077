using System;

namespace UsbLibrary
{
	/// <summary>
	/// Summary description for Report.
	/// </summary>
	internal abstract class Report 
	{
        /// <summary>
        /// Constructor of Report class, parameter is input of HIDDevice
        /// </summary>
		public Report(HIDDevice oDev)
		{
            
		}

		/// <summary>
		/// The length is captured here from the new array; a null array throws.
		/// </summary>
		protected void SetBuffer( byte[] arrBytes )
		{
			m_arrBuffer = arrBytes;
			m_nLength = m_arrBuffer.Length;
		}
		
		public byte[] Buffer
		{
			get { return m_arrBuffer; }
			// This setter does not update BufferLength, which keeps the length of the array last
			// passed to SetBuffer.
			set { m_arrBuffer = value; }
		}

		public int BufferLength
		{
			get { return m_nLength; }
		}
		
		private byte[] m_arrBuffer;
		private int m_nLength;

	}

    /// <summary>
    /// Summary description for OutputReport.
    /// </summary>
    internal abstract class OutputReport : Report
    {
        /// <summary>
        /// Constructor of OutputReport class, parameter is input of HIDDevice
        /// </summary>
        public OutputReport( HIDDevice oDev ) 
            : base( oDev )
        {
            // allocate only once
            SetBuffer( new byte[oDev.OutputReportLength] );

        }
    }

    /// <summary>
    /// Summary description for InputReport.
    /// </summary>
    internal abstract class InputReport : Report
    {
        /// <summary>
        /// virtual method to be overriden by subclasses of <c>InputReport</c>
        /// </summary>
        public abstract void ProcessData();

        /// <summary>
        /// Constructor of InputReport class, parameter is input of HIDDevice
        /// </summary>
        public InputReport( HIDDevice oDev ) : base( oDev )
        {
            
        }

        public void SetData (byte[] arrData)
        {
            // Buffer must be set before ProcessData, since subclasses read it there.
            SetBuffer(arrData);
            ProcessData();
        }
    }

    internal class DataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the caller's array itself, not a copy.
        /// </summary>
        public readonly byte[] data;

        public DataReceivedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    internal class DataSendEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataSendEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// Summary description for SpecifiedInputReport.
    /// </summary>
    internal class SpecifiedInputReport : InputReport
    {
        /// <summary>
        /// Constructor of SpecifiedInputReport class, parameter is input of HIDDevice
        /// </summary>
        public SpecifiedInputReport(HIDDevice oDev) : base(oDev)
        {
            
        }


        /// <summary>
        /// override abstract method to process input report
        /// </summary>
        public override void ProcessData()
        {
            // Data shares the array with Buffer, so a change to one shows in the other.
            arrData = Buffer;
        }

        public byte[] Data
        {
            get { return arrData; }
        }
        byte[] arrData;
    }

    /// <summary>
    /// Summary description for SpecifiedOutputReport.
    /// </summary>
    internal class SpecifiedOutputReport : OutputReport
    {
        /// <summary>
        /// Constructor of SpecifiedOutputReport class, parameter is input of HIDDevice
        /// </summary>
        public SpecifiedOutputReport(HIDDevice oDev) : base(oDev)
        {
            
        }

        /// <summary>
        /// fills the report buffer with the given data
        /// </summary>
        /// <returns>
        /// true for success, false for fail
        /// </returns>
        public bool SendData(byte[] data)
        {
            // Writes into the buffer that OutputReport allocates once, sized to the device's
            // output report length.
            byte[] report = Buffer;
            // Copying starts at index 1, so byte 0 of the buffer is left unchanged. Bytes past the
            // end of a shorter data array are sent as zero.
            for( int i = 1; i < report.Length; ++i )
            {
                report[i] = i < data.Length ? data[i] : (byte)0;
            }
            if (report.Length < data.Length)
            {
                return false;
            }
            return true;
        }

    }
}
