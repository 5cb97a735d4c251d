/*
 * Exercises several model pieces in isolation. The read stream is expected to wait on a growing
 * file until a shared StreamState reports new data or completion. A cancelled read returns zero
 * without marking the stream done. Print ticket types are mapped to document MIME types and then
 * to file extensions. Custom data tags survive a round trip through their XML string. A cancelled
 * waiter on the async lock does not keep the lock from a later caller.
 */
using System.IO;
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation;
using IXVEVO.Models.Core;
using IXVEVO.Models.Core.Vocabulary;
using IXVEVO.Models.Streams;
using Xunit;

namespace IXVEVO.Tests.Models
{
    public class StreamsAndVocabularyTests
    {
        [Fact]
        public async Task ReadStreamWaitsForAGrowingFileUntilTheWriterCompletes()
        {
            var path = Path.GetTempFileName();
            // Writer and reader go through the same FileStream, opened for read and write with
            // ReadWrite sharing.
            using (var file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            using (var source = new CancelTokenSource())
            {
                var state = new StreamState();
                // The StreamState object links the two sides: the test signals new data and
                // completion through it, and the reader reacts.
                var reader = new DisposableDataReadStream(file, state);
                var buffer = new byte[16];

                // The read starts on an empty file; the 200 ms race shows it waits instead of
                // returning zero at once.
                var pending = reader.ReadAsync(buffer, 0, buffer.Length, source.Token);
                await Task.WhenAny(pending, Task.Delay(200));
                Assert.False(pending.IsCompleted);
                // Appends three bytes at the end of the shared stream while holding a lock on the
                // stream object.
                lock (file)
                {
                    file.Seek(0, SeekOrigin.End);
                    file.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
                // DataWritten wakes the pending read, which must then return the three new bytes.
                state.DataWritten();
                Assert.Equal(3, await pending);
                // The writer has not completed, so reaching the current end of the file does not
                // count as done.
                Assert.False(reader.ReadDone);

                // With Complete set, a read at the end returns zero instead of waiting and marks
                // the stream done.
                state.Complete = true;
                Assert.Equal(0, await reader.ReadAsync(buffer, 0, buffer.Length, source.Token));
                Assert.True(reader.ReadDone);

                // Seeking to the end gives the length, 3. Seeking back to the start clears
                // ReadDone, and re-reading all 3 bytes sets it again without a further zero-length
                // read, because Complete is already set.
                Assert.Equal(3, reader.Seek(0, SeekOrigin.End));
                Assert.Equal(0, reader.Seek(0, SeekOrigin.Begin));
                Assert.False(reader.ReadDone);
                Assert.Equal(3, await reader.ReadAsync(buffer, 0, buffer.Length, source.Token));
                Assert.True(reader.ReadDone);
            }
            File.Delete(path);
        }

        [Fact]
        public async Task ReadStreamReturnsZeroWhenCancelled()
        {
            using (var source = new CancelTokenSource())
            {
                // The empty stream's state is never completed, so the read waits. Cancelling must
                // end it with zero while ReadDone stays false, which tells a cancel apart from the
                // true end of the data.
                var reader = new DisposableDataReadStream(new MemoryStream(), new StreamState());
                var pending = reader.ReadAsync(new byte[4], 0, 4, source.Token);
                source.Cancel();
                Assert.Equal(0, await pending);
                Assert.False(reader.ReadDone);
            }
        }

        [Fact]
        public void PrintTicketMimeTypesMapToUpdFileExtensions()
        {
            // Each ticket type is first turned into a document MIME type and then into an
            // extension; an unknown ticket type yields no extension.
            Assert.Equal("hpxps", FileExtensionMimeTypeMapper.GetFileExtension(PrintTicketMimeTypes.ToDocMimeType(PrintTicketMimeTypes.HP_PRINT_TICKET_XPS)));
            Assert.Equal("pdf", FileExtensionMimeTypeMapper.GetFileExtension(PrintTicketMimeTypes.ToDocMimeType(PrintTicketMimeTypes.HP_PRINT_TICKET_PDF)));
            Assert.Equal("hppclxl", FileExtensionMimeTypeMapper.GetFileExtension("application/vnd.hp-PCLXL"));
            Assert.Equal("", FileExtensionMimeTypeMapper.GetFileExtension(PrintTicketMimeTypes.ToDocMimeType("psk:Unknown")));
        }

        [Fact]
        public void CustomDataXmlKeepsTagsThroughItsXmlString()
        {
            // AddTagValue reports success for each new tag, and the copy is rebuilt only from the
            // XML string.
            var xml = new CustomDataXml();
            Assert.True(xml.AddTagValue("DESTNAME", "Office"));
            Assert.True(xml.AddTagValue("Address_t", "cloud"));
            var copy = new CustomDataXml();
            copy.SetXmlString(xml.GetXmlString());

            string value;
            Assert.True(copy.GetTagValue("DESTNAME", out value));
            Assert.Equal("Office", value);
            // Removing one tag leaves the other tag readable.
            Assert.True(copy.RemoveTag("DESTNAME"));
            Assert.False(copy.GetTagValue("DESTNAME", out value));
            Assert.True(copy.GetTagValue("Address_t", out value));
        }

        [Fact]
        public void AsyncLockWaiterCancelledBeforeTheReleaseLeavesTheLockFree()
        {
            var asyncLock = new AsyncLock();
            // The first lock is taken at once, so the next LockAsync has to queue behind it.
            var held = asyncLock.LockAsync().Result;
            using (var source = new CancelTokenSource())
            {
                var waiter = asyncLock.LockAsync(source.Token);
                source.Cancel();
                // IsCanceled is checked without awaiting, so cancelling a queued waiter must fault
                // its task at once.
                Assert.True(waiter.IsCanceled);
            }

            held.Dispose();
            // After the holder releases, a new caller must get the lock within 2000 ms, which
            // shows the cancelled waiter did not take it.
            Assert.True(asyncLock.LockAsync().Wait(2000));
        }
    }
}
