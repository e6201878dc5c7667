/*
 * Passes blocks of bytes from a writing thread to a reading thread through one in-memory slot,
 * buffer1, taking turns with the two events of a HandShakeEvents. A Write waits for
 * AcknowledgeEvent, fills the slot, records its size and signals SentEvent. A Read waits for
 * SentEvent, copies out the block and the last-block flag, then signals AcknowledgeEvent so the
 * next Write may overwrite the slot. Every wait polls in 500 ms steps and stops waiting once
 * exitThread is signaled.
 */
using System;
using WelmeVio.Zip;

namespace WelmeVio.Zip.Pipe
{
    public class RAMPipeWithBlocking : Pipe
    {
        /// <summary>
        /// Size of the block now in buffer1; each Write replaces it, while the inherited length
        /// accumulates across writes.
        /// </summary>
        int bytesWritten = 0;
        byte[] buffer1 = new byte[PipeConstants.RAMPipeWithBlockingBufferSize];
        HandShakeEvents handShakeEvents;
        System.Threading.EventWaitHandle exitThread;

        public RAMPipeWithBlocking(ulong maxLengthExpected, HandShakeEvents handShake, System.Threading.EventWaitHandle exitThread)
        {
            this.exitThread = exitThread;
            this.pipeType = PipeConstants.PipeType.RAMPipeWithBlocking;
            this.maxLengthExpected = maxLengthExpected;
            this.defaultPipeLength = PipeConstants.DefaultRAMPipeLength;
            this.LastBlockDone = false;
            this.handShakeEvents = handShake;
            // Blocks pass through buffer1; the empty stream is only there for the inherited Reset.
            this.stream = System.IO.Stream.Null;
        }

        public override byte[] Read(int numberOfBytes, ref bool lastBlock)
        {
            // Polls SentEvent every 500 ms; if exitThread is set, the loop ends and the method
            // goes on to copy whatever the slot holds.
            while (!handShakeEvents.SentEvent.WaitOne(500, false))
            {
                if (exitThread.WaitOne(0, false))
                {
                    break;
                }
            }
            byte[] retBuffer;
            lock (this)
            {
                retBuffer = new byte[bytesWritten];
                Array.Copy(buffer1, retBuffer, bytesWritten);
                lastBlock = LastBlockDone;
            }
            // Signaling only after the copy lets the writer overwrite buffer1 without losing this
            // block.
            handShakeEvents.AcknowledgeEvent.Set();
            return retBuffer;
        }

        public override int Read(byte[] buffer, int numberOfBytes, ref bool lastBlock)
        {
            while (!handShakeEvents.SentEvent.WaitOne(500, false))
            {
                if (exitThread.WaitOne(0, false))
                {
                    break;
                }
            }
            int retLen;
            lock (this)
            {
                Array.Copy(buffer1, buffer, bytesWritten);
                lastBlock = LastBlockDone;
                retLen = bytesWritten;
            }
            handShakeEvents.AcknowledgeEvent.Set();
            return retLen;
        }

        public override void Write(byte[] buffer)
        {
            Write(buffer, buffer.Length);
        }

        public override void Write(byte[] buffer, int n)
        {
            while (!handShakeEvents.AcknowledgeEvent.WaitOne(500, false))
            {
                if (exitThread.WaitOne(0, false))
                {
                    break;
                }
            }
            Array.Copy(buffer, buffer1, n);
            // Example: writes of 100 then 50 bytes leave length at 150 and bytesWritten at 50.
            length += n;
            bytesWritten = n;
            handShakeEvents.SentEvent.Set();
        }

        public override void Write(byte[] buffer, int n, bool lastBlock)
        {
            while (!handShakeEvents.AcknowledgeEvent.WaitOne(500, false))
            {
                if (exitThread.WaitOne(0, false))
                {
                    break;
                }
            }
            lock (this)
            {
                Array.Copy(buffer, buffer1, n);
                length += n;
                bytesWritten = n;
                LastBlockDone = lastBlock;
            }
            handShakeEvents.SentEvent.Set();
        }
    }

}
