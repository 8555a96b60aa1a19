/*
 * Carries length-prefixed byte messages over local named pipes between a server, set up with
 * CreatePipes, and a client, set up with OpenPipes. Either side must then call ConnectPipes before
 * reading or writing. When both directions use one name, a single duplex stream serves as both
 * Input and Output. Two names give a one-way In pipe and a one-way Out pipe. WriteToPipe frames
 * each message with a 4-byte length and ReadFromPipe reads one frame back, while the nested
 * parameter classes pack and unpack a message body as a sequence of length-prefixed fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace WinDebloat.Helpers
{
    public class SellazaPipeHelper
    {
        public const string TAG = "SellazaPipeHelper";

        /// <summary>
        /// Read by ReadFromPipe and written through Output by WriteToPipe; when both pipe names
        /// match it is the same object as Output, which ClosePipes and Cancel check so the shared
        /// stream is closed only once.
        /// </summary>
        PipeStream Input = null;
        PipeStream Output = null;
        /// <summary>
        /// Set by CreatePipes or OpenPipes; it chooses server waits or client timeouts in
        /// ConnectPipes, and whether ReconnectPipes recreates or reopens the pipes.
        /// </summary>
        bool IsServer;
        /// <summary>
        /// Kept so RecreatePipes and ReconnectPipes can rebuild the same pipes.
        /// </summary>
        string PipeNameInput;
        string PipeNameOutput;
        /// <summary>
        /// Set by Cancel and cleared by CreatePipes and OpenPipes; while it is set, ConnectPipes
        /// and ReadFromPipe do not log the exceptions that cancelling causes.
        /// </summary>
        bool Canceling;
        /// <summary>
        /// Cancelled by Cancel to end a server's pending WaitForConnectionAsync on the matching
        /// stream.
        /// </summary>
        CancellationTokenSource InputCancellationToken = new CancellationTokenSource();
        CancellationTokenSource OutputCancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Builds or parses a message body made of fields, each a 4-byte length in BitConverter
        /// byte order followed by that many bytes. For example, WriteParameterInt(5) followed by
        /// WriteParameterString("ab") gives two 4-byte fields, so GetOutput returns 16 bytes. Reads
        /// consume fields in order through Position, so they must follow the writer's order and
        /// types.
        /// </summary>
        public class SellazaPipeParameters
        {
            byte[] Data;
            int Position;
            /// <summary>
            /// Fields queued by the Write methods, in the order they will be sent.
            /// </summary>
            List<SellazaPipeParameter> Output = new List<SellazaPipeParameter>();

            public SellazaPipeParameters()
            {
            }

            public SellazaPipeParameters(byte[] cbData)
            {
                this.Data = cbData;
            }

            byte[] ReadParameter(out int iSize)
            {
                return ReadParameter(out iSize, 0);
            }

            /// <summary>
            /// Returns the next field and moves Position past it, or null when fewer than 4 bytes
            /// remain or the stored length is negative or runs past the end. A bad length still
            /// advances Position by 4 and leaves iSize at that length. iExtraSize adds zeroed bytes
            /// after the copied data.
            /// </summary>
            byte[] ReadParameter(out int iSize, int iExtraSize)
            {
                byte[] cbRet = null;
                if (Data != null && Data.Length > 0 && Position <= Data.Length - 4)
                {
                    iSize = BitConverter.ToInt32(Data, Position);
                    Position += 4;
                    if (iSize >= 0 && iSize <= Data.Length - Position)
                    {
                        cbRet = new byte[iSize + iExtraSize];
                        Array.Copy(Data, Position, cbRet, 0, iSize);
                        Position += iSize;
                    }
                }
                else
                {
                    iSize = 0;
                }
                return cbRet;
            }
            public bool ReadParameterString(out string sResult)
            {
                byte[] cbResult = null;
                bool bRet = false;
                int iSize = 0;

                sResult = "";
                cbResult = ReadParameter(out iSize);
                // A field of 0 or 1 bytes counts as failure, so an empty string written by
                // WriteParameterString reads back as false with an empty result.
                if (cbResult != null && iSize >= 2)
                {
                    sResult = Encoding.Unicode.GetString(cbResult);
                    bRet = true;
                }
                return bRet;
            }

            public bool ReadParameterInt(out int iResult)
            {
                bool bRet = false;
                byte[] cbResult = null;
                int iSize;

                iResult = 0;
                cbResult = ReadParameter(out iSize);
                if (cbResult != null && cbResult.Length == 4)
                {
                    iResult = BitConverter.ToInt32(cbResult, 0);
                    bRet = true;
                }
                return bRet;
            }

            public bool ReadParameterBinary(out byte[] cbResult)
            {
                bool bRet = false;
                byte[] cbResultTemp = null;
                int iSize;

                cbResult = null;
                cbResultTemp = ReadParameter(out iSize);
                // A zero-length field counts as failure and leaves the result null.
                if (cbResultTemp != null && cbResultTemp.Length > 0)
                {
                    cbResult = cbResultTemp;
                    bRet = true;
                }
                return bRet;
            }

            /// <summary>
            /// Works in two passes. The first sums each field's length plus 4 to size the buffer,
            /// and the second copies each length prefix followed by its data. Fields whose Data is
            /// null are skipped, so the reader sees the next field in their place. With no fields
            /// the result is an empty array, not null.
            /// </summary>
            public byte[] GetOutput()
            {
                byte[] cbData = null;
                int iItemCount = 0;
                int i = 0;
                int iSize = 0;
                int iPos = 0;
                SellazaPipeParameter pipeParameter = null;

                iItemCount = Output.Count;
                for (i = 0; i < iItemCount; i++)
                {
                    pipeParameter = Output[i];
                    if (pipeParameter.Data != null)
                    {
                        iSize += pipeParameter.Data.Length + 4;
                    }
                }
                iPos = 0;
                cbData = new byte[iSize];
                for (i = 0; i < iItemCount; i++)
                {
                    pipeParameter = Output[i];
                    if (pipeParameter.Data != null)
                    {
                        Array.Copy(BitConverter.GetBytes(pipeParameter.Data.Length), 0,
                            cbData, iPos, 4);
                        iPos += 4;

                        Array.Copy(pipeParameter.Data, 0,
                            cbData, iPos, pipeParameter.Data.Length);
                        iPos += pipeParameter.Data.Length;
                    }
                }
                return cbData;
            }

            public void WriteParameterString(string sValue)
            {
                // Strings travel as UTF-16 with no terminator; their length comes from the field
                // prefix.
                SellazaPipeParameter SellazaPipeParameter = new SellazaPipeParameter(Encoding.Unicode.GetBytes(sValue));
                Output.Add(SellazaPipeParameter);
            }

            public void WriteParameterInt(int iValue)
            {
                SellazaPipeParameter SellazaPipeParameter = new SellazaPipeParameter(BitConverter.GetBytes(iValue));
                Output.Add(SellazaPipeParameter);
            }

            public void WriteParameterBinary(byte[] cbValue)
            {
                SellazaPipeParameter SellazaPipeParameter = new SellazaPipeParameter(cbValue);
                Output.Add(SellazaPipeParameter);
            }
        }

        public class SellazaPipeParameter
        {
            public byte[] Data;

            public SellazaPipeParameter()
            {
            }

            public SellazaPipeParameter(byte[] cbData)
            {
                this.Data = cbData;
            }
        }

        public SellazaPipeHelper()
        {
        }

        /// <summary>
        /// Starts the server side. It builds the security descriptor, closes any streams already
        /// held, then creates asynchronous byte-mode server pipes with 1024-byte buffers and the
        /// maximum allowed number of instances. If creation throws, it logs and returns false.
        /// </summary>
        public bool CreatePipes(string sPipeNameInput, string sPipeNameOutput)
        {
            bool bRet = false;
            PipeSecurity ps;

            try
            {
                Canceling = false;
                // Fresh token sources, as those of an earlier Cancel stay cancelled.
                InputCancellationToken = new CancellationTokenSource();
                OutputCancellationToken = new CancellationTokenSource();
                PipeNameInput = sPipeNameInput;
                PipeNameOutput = sPipeNameOutput;
                ps = new PipeSecurity();
                // Grants the built-in Users group rights to read, write, read and write
                // attributes, read permissions and synchronize, so processes running as ordinary
                // users can open the pipes.
                ps.AddAccessRule(new PipeAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes
                     | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes
                     | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions
                     | PipeAccessRights.Synchronize,
                    AccessControlType.Allow));
                if (Input != null || Output != null)
                {
                    ClosePipes();
                }
                // Equal names make one duplex stream that serves both directions; the Equals check
                // needs both names to be non-null.
                if (sPipeNameInput != null && sPipeNameOutput != null && sPipeNameInput.Equals(sPipeNameOutput))
                {
                    Input = new NamedPipeServerStream(sPipeNameInput, PipeDirection.InOut, -1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024, ps);
                    Output = Input;
                }
                else
                {
                    Input = new NamedPipeServerStream(sPipeNameInput, PipeDirection.In, -1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024, ps);
                    Output = new NamedPipeServerStream(sPipeNameOutput, PipeDirection.Out, -1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024, ps);
                }
                IsServer = true;
                bRet = true;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "CreatePipes()", ex);
            }
            return bRet;
        }

        /// <summary>
        /// Starts the client side on the local machine ("."). The streams are only built here and
        /// ConnectPipes opens them. A client In stream must meet a server Out pipe, so the client's
        /// input name is the server's output name, and the reverse.
        /// </summary>
        public bool OpenPipes(string sPipeNameInput, string sPipeNameOutput)
        {
            bool bRet = false;

            try
            {
                Canceling = false;
                PipeNameInput = sPipeNameInput;
                PipeNameOutput = sPipeNameOutput;
                if (sPipeNameInput != null && sPipeNameOutput != null && sPipeNameInput.Equals(sPipeNameOutput))
                {
                    Input = new NamedPipeClientStream(".", sPipeNameInput, PipeDirection.InOut);
                    Output = Input;
                }
                else
                {
                    Input = new NamedPipeClientStream(".", sPipeNameInput, PipeDirection.In);
                    Output = new NamedPipeClientStream(".", sPipeNameOutput, PipeDirection.Out);
                }
                IsServer = false;
                bRet = true;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "OpenPipes()", ex);
            }
            return bRet;
        }

        /// <summary>
        /// Clears Output first when it is the same object as Input, so the shared stream is closed
        /// and disposed only once. Returns false after logging if closing throws.
        /// </summary>
        public bool ClosePipes()
        {
            bool bRet = false;

            try
            {
                if (Output == Input)
                {
                    Output = null;
                }
                if (Input != null)
                {
                    Input.Close();
                    Input.Dispose();
                    Input = null;
                }
                if (Output != null)
                {
                    Output.Close();
                    Output.Dispose();
                    Output = null;
                }
                bRet = true;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ClosePipes()", ex);
            }
            return bRet;
        }

        /// <summary>
        /// Server streams wait with no timeout until a client connects or Cancel fires the tokens,
        /// so on the server iTimeoutMS only affects the log level. Client streams each get the full
        /// iTimeoutMS. Input is always connected before Output.
        /// </summary>
        public bool ConnectPipes(int iTimeoutMS = 10000)
        {
            bool bRet = false;

            try
            {
                if (IsServer)
                {
                    if (Input == Output)
                    {
                        ((NamedPipeServerStream)Input).WaitForConnectionAsync(InputCancellationToken.Token).Wait();
                    }
                    else
                    {
                        ((NamedPipeServerStream)Input).WaitForConnectionAsync(InputCancellationToken.Token).Wait();
                        ((NamedPipeServerStream)Output).WaitForConnectionAsync(OutputCancellationToken.Token).Wait();
                    }
                    bRet = true;
                }
                else
                {
                    if (Input == Output)
                    {
                        ((NamedPipeClientStream)Input).Connect(iTimeoutMS);
                    }
                    else
                    {
                        ((NamedPipeClientStream)Input).Connect(iTimeoutMS);
                        ((NamedPipeClientStream)Output).Connect(iTimeoutMS);
                    }
                    bRet = true;
                }
            }
            catch (System.IO.IOException ex)
            {
                // An IOException returns false without logging.
                int hr = ex.HResult;
            }
            catch (Exception ex)
            {
                // A failed or cancelled server wait arrives here as an AggregateException thrown
                // by Wait. Timeouts under 10000 ms, such as the 2000 ms used by WriteToPipe's
                // retry, log at debug level, and longer ones at error level. Nothing is logged
                // while Canceling is set.
                if (!Canceling)
                {
                    if (iTimeoutMS < 10000)
                    {
                        Log.d(TAG, "ConnectPipes(" + iTimeoutMS.ToString() + ", " + PipeNameInput + ")", ex);
                    }
                    else
                    {
                        Log.e(TAG, "ConnectPipes(" + iTimeoutMS.ToString() + ", " + PipeNameInput + ")", ex);
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Builds fresh server pipes under the stored names without connecting them; the result of
        /// CreatePipes is dropped.
        /// </summary>
        public void RecreatePipes()
        {
            CreatePipes(PipeNameInput, PipeNameOutput);
        }

        /// <summary>
        /// Closes and rebuilds the pipes in the same role, then connects. A server always passes
        /// 10000, which there only selects error-level logging, because its wait has no timeout.
        /// </summary>
        public bool ReconnectPipes(int iTimeoutMS = 10000)
        {
            bool bRet = false;
            string sPipeNameInput, sPipeNameOutput;

            sPipeNameInput = PipeNameInput;
            sPipeNameOutput = PipeNameOutput;
            if (!IsServer)
            {
                ClosePipes();
                if (OpenPipes(sPipeNameInput, sPipeNameOutput))
                {
                    bRet = ConnectPipes(iTimeoutMS);
                }
            }
            else
            {
                ClosePipes();
                if (CreatePipes(sPipeNameInput, sPipeNameOutput))
                {
                    bRet = ConnectPipes(10000);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Sends one frame: a 4-byte length in BitConverter byte order, then the data, so a 16-byte
        /// body becomes a 20-byte frame. On any failure it reconnects once with a 2000 ms timeout
        /// and resends the whole frame. It returns false if that also fails.
        /// </summary>
        public bool WriteToPipe(byte[] cbData)
        {
            bool bRet = false;
            byte[] cbLen = null;

            try
            {
                cbLen = BitConverter.GetBytes(cbData.Length);
                Output.Write(cbLen, 0, cbLen.Length);
                Output.Write(cbData, 0, cbData.Length);
                bRet = true;
            }
            catch (Exception ex)
            {
                try
                {
                    Log.d(TAG, "WriteToPipe() failed, reconnecting and trying again. " + ex.ToString());
                    if (ReconnectPipes(2000))
                    {
                        Output.Write(cbLen, 0, cbLen.Length);
                        Output.Write(cbData, 0, cbData.Length);
                        bRet = true;
                        Log.d(TAG, "WriteToPipe() succeeded after reconnect");
                    }
                }
                catch (Exception ex2)
                {
                    Log.e(TAG, "WriteToPipe()", ex2);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Frames the parameters' body; a message with no fields still sends a 4-byte zero length.
        /// </summary>
        public bool WriteToPipe(SellazaPipeParameters pipeParameters)
        {
            bool bRet = false;
            byte[] cbData = null;

            cbData = pipeParameters.GetOutput();
            if (cbData != null)
            {
                bRet = WriteToPipe(cbData);
            }
            return bRet;
        }

        /// <summary>
        /// Reads one frame written by WriteToPipe. Returns null after any exception, including a
        /// negative length. With no Input stream, the length stays zero from the fresh buffer and
        /// an empty array comes back.
        /// </summary>
        public byte[] ReadFromPipe()
        {
            byte[] cbLen = new byte[4];
            byte[] cbData = null;
            int iLen;

            try
            {
                if (Input != null)
                {
                    Input.Read(cbLen, 0, cbLen.Length);
                }
                iLen = BitConverter.ToInt32(cbLen, 0);
                if (iLen < 0)
                {
                    throw new InvalidDataException("Invalid packet length " + iLen.ToString());
                }
                if (Input != null)
                {
                    cbData = ReadBlock(iLen);
                }
                else
                {
                    cbData = new byte[0];
                }
            }
            catch (Exception ex)
            {
                if (!Canceling)
                {
                    Log.e(TAG, "ReadFromPipe()", ex);
                }
            }
            return cbData;
        }

        /// <summary>
        /// Reads iLen bytes in chunks of at most 4096, each capped to what remains. It stops early
        /// if Read returns 0, which happens when the pipe closes, so the result can be shorter than
        /// iLen. For iLen 10000 with full reads, the chunks are 4096, 4096 and 1808 bytes; for iLen
        /// 0 the loop never runs.
        /// </summary>
        private byte[] ReadBlock(int iLen)
        {
            byte[] cbChunk = new byte[Math.Min(iLen, 4096)];
            int iRead;

            using (MemoryStream ms = new MemoryStream())
            {
                while (ms.Length < iLen
                    && (iRead = Input.Read(cbChunk, 0, (int)Math.Min(cbChunk.Length, iLen - ms.Length))) > 0)
                {
                    ms.Write(cbChunk, 0, iRead);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns null both for a failed read and for a zero-length message.
        /// </summary>
        public SellazaPipeParameters ReadParametersFromPipe()
        {
            byte[] cbData = ReadFromPipe();
            if (cbData != null && cbData.Length > 0)
            {
                return new SellazaPipeParameters(cbData);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Checks only Input, which is the whole connection when one duplex stream is used.
        /// </summary>
        public bool IsInputAvailable()
        {
            return Input.IsConnected;
        }

        public bool IsConnected
        {
            get
            {
                bool bRet = (Input != null) && Input.IsConnected && (Output != null) && Output.IsConnected;
                return bRet;
            }
        }

        /// <summary>
        /// Stops the server side. A stream still waiting for a client has its token cancelled,
        /// which ends the wait in ConnectPipes, and a connected stream is disconnected; each is
        /// then disposed. Both streams are cast to NamedPipeServerStream, so this applies to pipes
        /// made by CreatePipes. The shared duplex stream is handled once by clearing Output first.
        /// </summary>
        public void Cancel()
        {
            Canceling = true;
            if (Output == Input)
            {
                Output = null;
            }
            if (Input != null)
            {
                if (!((NamedPipeServerStream)Input).IsConnected)
                {
                    InputCancellationToken.Cancel();
                }
                else
                {
                    ((NamedPipeServerStream)Input).Disconnect();
                }
                Input.Dispose();
                Input = null;
            }
            if (Output != null)
            {
                if (!((NamedPipeServerStream)Output).IsConnected)
                {
                    OutputCancellationToken.Cancel();
                }
                else
                {
                    ((NamedPipeServerStream)Output).Disconnect();
                }
                Output.Dispose();
                Output = null;
            }
        }
    }
}
