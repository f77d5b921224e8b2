/*
 * Builds device reply bodies in memory and checks how PipeMessage reads them and how
 * SqlCeException and SqlCeErrorCollection turn them into errors. MessageWriter chains Int, Str and
 * Error calls into one stream, and Message wraps the bytes with a command code. A body with code
 * 31 is read as a count followed by error records; one with code 11 starts with its own result and
 * text. Reads past the end give zeros and empty strings.
 */
using System;
using System.IO;
using System.Text;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace Dallerex.DesktopSqlCe.Tests
{
	/// <summary>
	/// Device errors as exceptions, from the messages the device sends.
	/// </summary>
	public class DeviceErrorTests
	{
		/// <summary>
		/// Writes a message body as the device does: strings as a byte count and UTF-16 text,
		/// padded to a multiple of four bytes.
		/// </summary>
		internal class MessageWriter
		{
			readonly MemoryStream m_stream = new MemoryStream();
			readonly BinaryWriter m_writer;

			public MessageWriter() { m_writer = new BinaryWriter(m_stream); }

			public MessageWriter Int(int n) { m_writer.Write(n); return this; }

			public MessageWriter Str(string s)
			{
				byte[] text = Encoding.Unicode.GetBytes(s);
				m_writer.Write(text.Length);
				m_writer.Write(text);
				// Each string is padded to end on a four-byte boundary. "p1" is a 4-byte count
				// plus 4 bytes of text and needs no padding; a three-character string takes 10
				// bytes and gets 2 padding bytes.
				while (m_stream.Position % 4 != 0)
					m_writer.Write((byte)0);
				return this;
			}

			public MessageWriter Error(int hr, int nNative, string strMessage, string strSource)
			{
				// An error record holds the result, native code, message and source, then three
				// ints and three strings that come back in order as the error's Parameters.
				return Int(hr).Int(nNative).Str(strMessage).Str(strSource)
					.Int(1).Int(2).Int(3).Str("p1").Str("").Str("p3");
			}

			public PipeMessage Message(int nCode) { return new PipeMessage(nCode, m_stream.ToArray()); }
		}

		[Fact]
		public void PipeMessageReadsNumbersAndAlignedStringsAndZerosPastTheEnd()
		{
			// The 24 bytes are int 7, short -2, byte 5 and one spare byte. At 8 comes a string
			// whose byte count 6 holds "ab" and a NUL; it ends at 18 and is padded to 20. Int 9
			// follows.
			byte[] data = new byte[24];
			BitConverter.GetBytes(7).CopyTo(data, 0);
			BitConverter.GetBytes((short)-2).CopyTo(data, 4);
			data[6] = 5;
			BitConverter.GetBytes(6).CopyTo(data, 8);
			Encoding.Unicode.GetBytes("ab\0").CopyTo(data, 12);
			BitConverter.GetBytes(9).CopyTo(data, 20);
			PipeMessage msg = new PipeMessage(10, data);

			Assert.Equal(CommandCode.Ok, msg.CommandCode);
			Assert.Equal(7, msg.ReadInt32());
			Assert.Equal(-2, msg.ReadInt16());
			Assert.Equal(5, msg.ReadInt8());
			// The spare byte is read so that the string read starts at offset 8.
			msg.ReadInt8();
			// The trailing NUL is dropped, and reading continues from the padded offset 20.
			Assert.Equal("ab", msg.ReadString());
			Assert.Equal(9, msg.ReadInt32());
			// Past the end, numbers read as zero and strings as empty instead of throwing.
			Assert.Equal(0, msg.ReadInt32());
			Assert.Equal(0, msg.ReadInt16());
			Assert.Equal(0, msg.ReadInt8());
			Assert.Equal("", msg.ReadString());

			// Reset goes back to offset 0.
			msg.Reset();
			Assert.Equal(7, msg.ReadInt32());
		}

		[Fact]
		public void ExceptionFromErrorListTakesTheFirstError()
		{
			PipeMessage msg = new MessageWriter().Int(2)
				.Error(unchecked((int)0x80040E14), 25501, "Syntax error.", "SQL CE")
				.Error(-1, 2, "Second.", "Other").Message(31);

			// Message, HResult, NativeError and Source come from the first error only. Both errors
			// stay in Errors.
			SqlCeException exc = new SqlCeException(msg);

			Assert.Equal("Syntax error.", exc.Message);
			Assert.Equal(unchecked((int)0x80040E14), exc.HResult);
			Assert.Equal(25501, exc.NativeError);
			Assert.Equal("SQL CE", exc.Source);
			Assert.Equal(2, exc.Errors.Count);
			Assert.Equal("Second.", exc.Errors[1].Message);
			Assert.Equal(new object[] { 1, 2, 3, "p1", "", "p3" }, exc.Errors[0].Parameters);
		}

		[Fact]
		public void ExceptionFromOtherCodeReadsItsOwnResultAndTextFirst()
		{
			// Code 11 carries result -5 and its text, then a zero count, so Errors is empty and
			// NativeError stays 0.
			PipeMessage msg = new MessageWriter().Int(-5).Str("Failed.").Int(0).Message(11);

			SqlCeException exc = new SqlCeException(msg);

			Assert.Equal(-5, exc.HResult);
			Assert.Equal("Failed.", exc.Message);
			Assert.Empty(exc.Errors);
			Assert.Equal(0, exc.NativeError);
		}

		[Fact]
		public void ErrorCollectionReadsEveryError()
		{
			PipeMessage msg = new MessageWriter().Int(2)
				.Error(-1, 7, "First.", "A").Error(-2, 8, "Second.", "B").Message(31);

			SqlCeErrorCollection errors = new SqlCeErrorCollection(msg);

			Assert.Equal(2, errors.Count);
			Assert.Equal(8, errors[1].NativeError);
			Assert.Equal("B", errors[1].Source);
			// An empty body reads as a count of zero, since reads past the end give 0.
			Assert.Empty(new SqlCeErrorCollection(new PipeMessage(31, new byte[0])));
		}

		[Fact]
		public void PipeStatusMessagesAndResultCodes()
		{
			Assert.Equal("Invalid license.", Pipe.GetPipeStatusMessage(PipeStatus.InvalidLicense));
			Assert.Equal("Ok", Pipe.GetPipeStatusMessage(PipeStatus.Ok));
			// A status with no text of its own falls back to its number.
			Assert.Equal("57", Pipe.GetPipeStatusMessage((PipeStatus)57));

			// A negative result counts as an error, and zero as a status.
			Assert.True(new HResult(-1).IsError);
			Assert.True(new HResult(0).IsStatus);
		}
	}
}
