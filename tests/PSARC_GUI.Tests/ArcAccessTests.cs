/*
 * Builds small PSARC archives with the Psarc helper, runs ArcAccess and FIO against them, and
 * checks the files they write and the messages they raise. Each test runs in a fresh temporary
 * folder that is made the current directory, so relative output paths such as "test/..." land
 * there. The constructor subscribes the message list to both static events, and Dispose
 * unsubscribes, restores the old directory and deletes the folder. Parallel runs are disabled
 * because the current directory and the static events are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSARC_GUI.Tests
{
    /// <summary>
    /// Runs the archive jobs in a temporary current folder, collecting their messages
    /// </summary>
    public class ArcAccessTests : IDisposable
    {
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<string> messages = new List<string>();

        // a file that spans three zlib blocks, one of a full block stored as it is and a short block stored raw, an empty one
        private static readonly byte[] song = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("<note time=\"1.5\"/>\n", 6904)));
        /// <summary>
        /// 65836 bytes stored raw, so its first block is exactly 65536 bytes and gets zLength 0,
        /// and its second block holds the last 300 bytes.
        /// </summary>
        private static readonly byte[] big = Enumerable.Range(0, 65536 + 300).Select(i => (byte)(i % 251)).ToArray();
        private static readonly byte[] readme = Encoding.ASCII.GetBytes("hello world");
        /// <summary>
        /// Message numbers count from 1 because Psarc.write puts the names block in front as entry
        /// 0.
        /// </summary>
        private static readonly (string, byte[], bool)[] files =
        {
            ("/songs/arr/b.txt", song, true),
            ("/gfx/big.bin", big, false),
            ("/empty.dat", new byte[0], true),
            ("/readme.txt", readme, true),
        };

        public ArcAccessTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            ArcAccess.NewMessageRecieved += messages.Add;
            FIO.NewMessageRecieved += messages.Add;
        }

        public void Dispose()
        {
            ArcAccess.NewMessageRecieved -= messages.Add;
            FIO.NewMessageRecieved -= messages.Add;
            Environment.CurrentDirectory = oldDirectory;
            // Deletes recursively, removing every extracted folder and listing the test created.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void readExtractsEveryFileIntoTheArchivesFolder()
        {
            string archive = Path.Combine(folder, "test.psarc");
            Psarc.write(archive, "zlib", files);

            // With a range of 0 and 0 every entry is extracted, into a folder named after the
            // archive without its extension.
            ArcAccess.read(archive, 0, 0);

            Assert.Equal(new[] { "001 /songs/arr/b.txt", "002 /gfx/big.bin", "003 /empty.dat", "004 /readme.txt" }, messages);
            Assert.Equal(song, File.ReadAllBytes("test/songs/arr/b.txt"));
            Assert.Equal(big, File.ReadAllBytes("test/gfx/big.bin"));
            Assert.Empty(File.ReadAllBytes("test/empty.dat"));
            Assert.Equal(readme, File.ReadAllBytes("test/readme.txt"));
        }

        [Fact]
        public void readKeepsEveryFileInsideTheArchivesFolder()
        {
            // a name without a leading separator goes into the folder, one that leaves it is skipped
            Psarc.write("test.psarc", "zlib", ("songs/b.txt", readme, true), ("/../up.txt", readme, true));

            ArcAccess.read("test.psarc", 0, 0);

            // The entry that climbs out with ".." is announced, then skipped, so no file appears
            // beside the archive's folder.
            Assert.Equal(new[] { "001 songs/b.txt", "002 /../up.txt", "    Outside test... skipping." }, messages);
            Assert.Equal(readme, File.ReadAllBytes("test/songs/b.txt"));
            Assert.False(File.Exists("up.txt"));
        }

        [Fact]
        public void readExtractsOnlyARangeWithinTheArchive()
        {
            // an archive named without folder or extension extracts into name_data
            Psarc.write("ranged", "zlib", files);
            // Entries 2 and 3 are extracted, so entries 1 and 4 produce no file.
            ArcAccess.read("ranged", 2, 3);
            Assert.Equal(new[] { "002 /gfx/big.bin", "003 /empty.dat" }, messages);
            Assert.Equal(new[] { "ranged_data/empty.dat", "ranged_data/gfx/big.bin" },
                Directory.GetFiles("ranged_data", "*", SearchOption.AllDirectories).Select(f => f.Replace('\\', '/')).OrderBy(f => f));

            // a range past the last entry extracts nothing
            messages.Clear();
            Psarc.write("past.psarc", "zlib", files);
            ArcAccess.read("past.psarc", 4, 5);
            Assert.Empty(messages);
            // No folder is created when no entry is extracted.
            Assert.False(Directory.Exists("past"));
        }

        [Fact]
        public void readAnnouncesAFileWhoseSizeDiffersFromTheEntry()
        {
            Psarc.write("test.psarc", "zlib", ("/readme.txt", readme, true));
            // declare 5 bytes for entry 1, whose block inflates to 11
            using (FileStream stream = new FileStream("test.psarc", FileMode.Open))
            {
                // 32-byte header plus 30-byte entry 0 plus the 16-byte hash and 4-byte zIndex of
                // entry 1 gives offset 82, the start of entry 1's 5-byte big-endian length.
                stream.Position = 32 + 30 + 16 + 4;
                stream.Write(new byte[] { 0, 0, 0, 0, 5 }, 0, 5);
            }

            ArcAccess.read("test.psarc", 0, 0);

            // 11 is the length of "hello world" after inflating the block; 5 is the patched
            // length.
            Assert.Equal(new[] { "001 /readme.txt", "    File Size: 11 bytes. Expected File Size: 5 bytes." }, messages);
        }

        [Fact]
        public void readHeaderListsTheEntriesInTxt()
        {
            Psarc.write("test.psarc", "zlib", files);

            ArcAccess.readHeader("test.psarc");

            // The listing goes to the archive's name plus ".txt", and that name is the only
            // message.
            Assert.Equal(new[] { "test.psarc.txt" }, messages);
            // Sizes are bytesToSize of each length: the song is 6904 copies of a 19-byte line,
            // 131176 bytes, and 131176 / 1024 = 128.10 KB; 65836 / 1024 = 64.29 KB.
            Assert.Equal(new[]
            {
                " ID       Size         Name",
                " 1      | 128.10 KB  | /songs/arr/b.txt",
                " 2      | 64.29 KB   | /gfx/big.bin",
                " 3      | 0 B        | /empty.dat",
                " 4      | 11 B       | /readme.txt",
            }, File.ReadAllLines("test.psarc.txt"));
        }

        [Fact]
        public void anArchiveNotInZlibIsNeitherExtractedNorListed()
        {
            // Only the 4-byte compression field differs, so both calls stop at that check.
            Psarc.write("test.psarc", "lzma", files);

            ArcAccess.read("test.psarc", 0, 0);
            ArcAccess.readHeader("test.psarc");

            Assert.Equal(new[] { "Compression Type is not zlib... aborting.", "Compression Type is not zlib... aborting." }, messages);
            Assert.False(Directory.Exists("test"));
            Assert.False(File.Exists("test.psarc.txt"));
        }

        [Fact]
        public void bytesToSizeNamesTheUnit()
        {
            // Below 1024 the value stays in bytes with no decimals; 1536 / 1024 = 1.50, 2621440 /
            // 1048576 = 2.50 and 3221225472 / 1073741824 = 3.00.
            Assert.Equal("1023 B", ArcAccess.bytesToSize(1023));
            Assert.Equal("1.50 KB", ArcAccess.bytesToSize(1536));
            Assert.Equal("2.50 MB", ArcAccess.bytesToSize(2621440));
            Assert.Equal("3.00 GB", ArcAccess.bytesToSize(3221225472));
        }

        [Fact]
        public void fioMovesFilesToStreamsAndBack()
        {
            File.WriteAllBytes("in.bin", readme);
            Stream stream = FIO.fileToStream("in.bin");
            // fileToStream returns the whole file in memory.
            Assert.Equal(readme, ((MemoryStream)stream).ToArray());
            // the file is closed once read, so it can be written again
            File.WriteAllBytes("in.bin", readme);

            FIO.streamToFile(stream, "whole.bin");
            Assert.Equal(readme, File.ReadAllBytes("whole.bin"));
            // Rewinds so the partial copy starts at byte 0 and writes the first 5 bytes.
            stream.Position = 0;
            FIO.streamToFile(stream, 5, "part.bin");
            Assert.Equal(Encoding.ASCII.GetBytes("hello"), File.ReadAllBytes("part.bin"));

            // a missing file is announced and gives no stream
            Assert.Null(FIO.fileToStream("missing.bin"));
            // The missing file is the only message, since the other FIO calls announced nothing.
            Assert.Equal(new[] { "missing.bin not found." }, messages);
        }
    }
}
