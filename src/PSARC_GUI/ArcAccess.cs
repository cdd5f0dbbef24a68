using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace PSARC_GUI
{
    class ArcAccess
    {
        /// <summary>
        /// A handler must be attached before any method here raises this, since raising an event
        /// with no handler throws NullReferenceException.
        /// </summary>
        static public event NewMessage NewMessageRecieved;

        /// <summary>
        /// import a big-endian 16bit int and return the value
        /// </summary>
        /// <param name="input">BinaryReader containing BigEndian byte array</param>
        /// <returns>Converted short</returns>
        static public short bigEndianInt16(BinaryReader input)
        {
            // Only the last two slots are filled, the first byte read being the high byte: bytes 1
            // and 2 give 258.
            byte[] value = new byte[4];
            value[2] = input.ReadByte();
            value[3] = input.ReadByte();
            // Bytes 255 and 255 sum to 65535, which the Int16 cast turns into -1.
            short result = (Int16)((value[2] << 8) + value[3]);
            return result;
        }

        /// <summary>
        /// import a big-endian 24bit int and return the value
        /// </summary>
        /// <param name="input">BinaryReader containing BigEndian byte array</param>
        /// <returns>Converted 24bit</returns>
        static public uint bigEndianInt24(BinaryReader input)
        {
            byte[] value = input.ReadBytes(3);
            // Bytes 1, 2 and 3 give 65536 + 512 + 3 = 66051; the result never exceeds 16777215.
            uint result = ((uint)value[0] << 16) + ((uint)value[1] << 8) + value[2];
            return result;
        }

        /// <summary>
        /// import a big-endian 32bit int and return the value
        /// </summary>
        /// <param name="input">BinaryReader containing BigEndian byte array</param>
        /// <returns>Converted 32bit</returns>
        static public int bigEndianInt32(BinaryReader input)
        {
            byte[] value = new byte[] { input.ReadByte(), input.ReadByte(), input.ReadByte(), input.ReadByte() };
            // The sum is an int, so a first byte of 128 or more yields a negative value; bytes 0,
            // 0, 1, 0 give 256.
            int result = (value[0] << 24) + (value[1] << 16) + (value[2] << 8) + value[3];
            return result;
        }

        /// <summary>
        /// import a big-endian 40bit int and return the value
        /// </summary>
        /// <param name="input">BinaryReader containing BigEndian byte array</param>
        /// <returns>Converted 40bit</returns>
        static public ulong bigEndianInt40(BinaryReader input)
        {
            byte[] value = input.ReadBytes(5);
            // Each multiplier is 256 raised to the byte's distance from the end and the products
            // are long, so bytes 1, 0, 0, 0, 0 give 4294967296 and the maximum is 1099511627775.
            ulong result = (ulong)(value[0] * 4294967296L + value[1] * 16777216L + value[2] * 65536L + value[3] * 256L) + value[4];
            return result;
        }

        /// <summary>
        /// import a big-endian 16bit uint and return the value
        /// </summary>
        /// <param name="input">BinaryReader containing BigEndian byte array</param>
        /// <returns>Converted ushort</returns>
        static public ushort bigEndianUInt16(BinaryReader input)
        {
            byte[] value = new byte[4];
            value[2] = input.ReadByte();
            value[3] = input.ReadByte();
            // Unlike bigEndianInt16, bytes 255 and 255 stay 65535.
            ushort result = (UInt16)((value[2] << 8) + value[3]);
            return result;
        }

        /// <summary>
        /// import a big-endian 32bit uint and return the value
        /// </summary>
        /// <param name="input">BinaryReader containing BigEndian byte array</param>
        /// <returns>Converted 32bit uint</returns>
        static public uint bigEndianUInt32(BinaryReader input)
        {
            byte[] value = new byte[] { input.ReadByte(), input.ReadByte(), input.ReadByte(), input.ReadByte() };
            // The int sum wraps for a first byte of 128 or more, and the cast to uint restores the
            // full range up to 4294967295.
            uint result = (uint)((value[0] << 24) + (value[1] << 16) + (value[2] << 8) + value[3]);
            return result;
        }
        
        /// <summary>
        /// Converts a bitlength to a readable byte measurement
        /// </summary>
        /// <param name="length">Length to convert</param>
        static public string bytesToSize(ulong length)
        {
            // Thresholds are powers of 1024 and two decimals are kept above bytes: 1536 gives
            // "1.50 KB" and 1048576 gives "1.00 MB".
            if (length < 1024)
            {
                return (string.Format("{0} B", length));
            }
            if (length < 1048576)
            {
                return (string.Format("{0:0.00} KB", (double)length / 1024));
            }
            if (length < 1073741824)
            {
                return (string.Format("{0:0.00} MB", (double)length / 1048576));
            }
            return (string.Format("{0:0.00} GB", (double)length / 1073741824));
        }
        
        /// <summary>
        /// Merge zLengths' data blocks into a MemoryStream
        /// </summary>
        /// <param name="entry">Profile Entry to read</param>
        /// <param name="input">BinaryReader pointing at the PSARC binary</param>
        /// <param name="zLengths">Array of lengths to read</param>
        /// <param name="cBlockSize">Standard block size of the Profile</param>
        /// <returns>MemoryStream containing the file defined by the Profile Entry</returns>
        static public Stream inflateEntry(aEntry entry, BinaryReader input, uint[] zLengths, uint cBlockSize) 
        {
            // Create a stream to incorporate all zLengths
            MemoryStream output = new MemoryStream();

            // size can be 'zero'
            if (entry.length != 0)
            {
                // goto zOffset and prepare to read data
                input.BaseStream.Position = (long)entry.zOffset;
                // begin reading the Z Lengths associated with the given entry
                uint i = entry.zIndex;
                // Blocks are read in order from zIndex and lie back to back from zOffset, so the
                // stream position is never reset inside the loop. At least one block is always
                // read, and reading stops once output holds entry.length bytes or more.
                do
                {
                    byte[] data;
                    // standard block of cBlockSize length not compressed so do not decompress
                    if (zLengths[i] == 0)
                    {
                        data = input.ReadBytes((int)cBlockSize);
                        // The archive must still hold cBlockSize bytes here; a shorter read leaves
                        // data shorter than the count given to Write, which then throws.
                        output.Write(data, 0, (int)cBlockSize);
                    }
                    // zLength prescribed in header so decompress
                    else
                    {
                        // check for zlib header
                        ushort header = ArcAccess.bigEndianUInt16(input);
                        // Step back so the two peeked bytes stay part of the block handed to zlib
                        // or copied.
                        input.BaseStream.Position -= 2;
                        // zLengths[i] is the stored size of the block, header bytes included.
                        data = input.ReadBytes((int)zLengths[i]);
                        // if entry's first two bytes are the zlib head value of 30938
                        if (header == 30938)
                        {
                            // zlib decompression stream
                            Stream zoutput = new zlib.ZOutputStream(output);
                            // Decompressed bytes land directly in output, which is what the loop
                            // condition measures.
                            zoutput.Write(data, 0, data.Length);
                        }
                        // no zlib head detected
                        else
                        {
                            // A block without the header is copied at its stored length.
                            output.Write(data, 0, data.Length);
                        }
                    }
                    // increment data blocks until length is met
                    i++;
                } while (Convert.ToUInt64(output.Length) < entry.length);
            }
            // write the file and save (by flushing the stream)
            output.Flush();
            // move to the beginning of the stream for future accesses
            output.Position = 0;
            // Return the stream for the file as defined by the entry
            return output;
        }

        /// <summary>
        /// Uncompress zLengths' data blocks to fileName
        /// </summary>
        /// <param name="entry">Profile Entry to read</param>
        /// <param name="input">BinaryReader pointing at the PSARC binary</param>
        /// <param name="zLengths">Array of lengths to read</param>
        /// <param name="cBlockSize">Standard block size of the Profile</param>
        /// <param name="fileName">Output filename</param>
        static public void inflateEntry(aEntry entry, BinaryReader input, uint[] zLengths, uint cBlockSize, string fileName)
        {
            // writer of the output file
            FileStream output = new FileStream(fileName, FileMode.Create);

            // size can be 'zero'
            if (entry.length != 0)
            {
                // goto zOffset and prepare to read data
                input.BaseStream.Position = (long)entry.zOffset;
                // begin reading the Z Lengths associated with the given entry
                uint i = entry.zIndex;
                // Same block walk as the stream overload, but written straight to the file;
                // FileStream.Length grows with each write, so the loop ends once the file reaches
                // entry.length.
                do
                {
                    // block of byte data
                    byte[] data;

                    // standard block of cBlockSize length not compressed so do not decompress
                    if (zLengths[i] == 0)
                    {
                        data = input.ReadBytes((int)cBlockSize);
                        output.Write(data, 0, (int)cBlockSize);
                    }
                    // zLength prescribed in header so decompress
                    else
                    {
                        // check for zlib header
                        ushort header = ArcAccess.bigEndianUInt16(input);
                        input.BaseStream.Position -= 2;
                        data = input.ReadBytes((int)zLengths[i]);
                        // if entry's first two bytes are the zlib head value of 30938
                        if (header == 30938)
                        {
                            // zlib decompression stream
                            Stream zoutput = new zlib.ZOutputStream(output);
                            zoutput.Write(data, 0, data.Length);
                        }
                        // no zlib head detected
                        else
                        {
                            output.Write(data, 0, data.Length);
                        }
                    }
                    // increment data blocks until length is met
                    i++;
                } while (Convert.ToUInt64(output.Length) < entry.length);
            }
            // check for a match between the actual byte length and the prescribed length
            if (Convert.ToUInt64(output.Length) != entry.length)
            {
                // The size mismatch is only reported and the file is kept as written; a last block
                // longer than the remainder leaves the file larger than entry.length.
                NewMessageRecieved("    File Size: " + output.Length + " bytes. Expected File Size: " + entry.length + " bytes.");
            }
            // save and dispose in preference of a clean working state
            output.Close();
            output.Dispose();
        }

        /// <summary>
        /// The main working function of de-archiving a PSARC
        /// </summary>
        /// <param name="fileName">Filename to open</param>
        /// <param name="iS">Starting file entry</param>
        /// <param name="iE">Ending file entry</param>
        static public void read(string fileName, int iS, int iE)
        {
            // open the PSARC binary
            Stream stream = new FileStream(fileName, FileMode.Open);
            // create a reader to read from the stream
            BinaryReader input = new BinaryReader(stream);
            // PSARC File check
            
            if (bigEndianUInt32(input) == 1347633490)
            {
                // Bytes 4 to 7 are skipped; the compression check reads offset 8.
                input.BaseStream.Position = 8;
                // zlib check
                if (bigEndianUInt32(input) == 2053925218)
                {
                    // beginning of the Table of Contents, end of header
                    input.BaseStream.Position = 12;
                    // Used below as the absolute offset where the zLengths table ends.
                    uint cTableSize = bigEndianUInt32(input);

                    // start of fileEntry for Table of Contents
                    input.BaseStream.Position = 20;

                    // amount of fileEntries
                    uint fileCount = bigEndianUInt32(input);
                    // size of each data block
                    uint cBlockSize = bigEndianUInt32(input);

                    // Calculate how many bytes to read on each block
                    byte bytesToRead = 1;
                    // Finds the fewest bytes per zLengths entry that can hold cBlockSize: 65536
                    // gives 2, since 256 * 256 is not below it, and 65537 up to 16777216 gives 3.
                    // The loop body always runs once, so the width is never below 2.
                    uint zBits = 256;
                    do
                    {
                        zBits = zBits * 256;
                        bytesToRead++;
                    }
                    while (zBits < cBlockSize);

                    List<aEntry> fileTableEntries = new List<aEntry>();
                    // fileTableEntries's start
                    input.BaseStream.Position = 32;
                    // fill list with file entries
                    for (int i = 0; i < fileCount; i++)
                    {
                        // Each entry takes 30 bytes: 16 skipped, 4 for zIndex, 5 for length and 5
                        // for zOffset.
                        aEntry fileEntry = new aEntry();
                        // store counter id
                        fileEntry.id = i;
                        // jump 16 bytes (unnecessary readable data)
                        input.BaseStream.Position += 16;
                        // zBlock marker, length, offset
                        fileEntry.zIndex = bigEndianUInt32(input);
                        fileEntry.length = bigEndianInt40(input);
                        fileEntry.zOffset = bigEndianInt40(input);
                        // add the fileTableEntry to the list of fileTableEntries
                        fileTableEntries.Add(fileEntry);
                    }

                    // Calculate zBlockCount
                    uint zBocksCount = ((cTableSize - (uint)input.BaseStream.Position) / bytesToRead);
                    // Every byte between the end of the entries and cTableSize belongs to the
                    // zLengths table. With two entries the position is 32 + 2 * 30 = 92, so a
                    // cTableSize of 200 and a width of 2 give 54 lengths; integer division drops a
                    // leftover byte.
                    uint[] zLengths = new uint[zBocksCount];
                    
                    // fill the list of zLengths used to hold the generated values
                    for (int zIndex = 0; zIndex < zBocksCount; zIndex++)
                    {
                        // read amount of bytes needed
                        switch (bytesToRead)
                        {
                            // Widths other than 2, 3 or 4 read nothing and leave every length at
                            // zero.
                            case 2:
                                zLengths[zIndex] = bigEndianUInt16(input);
                                break;
                            case 3:
                                zLengths[zIndex] = bigEndianInt24(input);
                                break;
                            case 4:
                                zLengths[zIndex] = bigEndianUInt32(input);
                                break;
                        }
                    }

                    // determine output folder's name
                    string rFileName = Path.GetFileNameWithoutExtension(fileName);
                    // GetFileNameWithoutExtension also drops any folder, so the output folder is
                    // created relative to the working directory. When the name has no folder and
                    // no extension it equals fileName, and the suffix keeps the folder from taking
                    // the archive file's own name.
                    if (rFileName == fileName)
                    {
                        rFileName += "_data";
                    }
                    // go through the filenames, requires the first file read to be "NamesBlock.bin"
                    readNames(ArcAccess.inflateEntry(fileTableEntries[0], input, zLengths, cBlockSize), fileTableEntries);

                    // Start, End checks
                    bool isOK = true;
                    // if FirstFile and LastFile are not defined, dump all
                    if (iS == 0)
                    {
                        // Starting at 1 skips entry 0, the names block; iE is an exclusive bound
                        // from here on.
                        iS = 1;
                        iE = (int)fileCount;
                    }
                    // if FirstFile and LastFile are specified but out of bounds, do nothing
                    else if (iS > fileCount - 1 || iE > fileCount - 1)
                    {
                        // iS and iE are inclusive indices into fileTableEntries; nothing is
                        // extracted or reported when either is too large.
                        isOK = false;
                    }
                    // else dump what you are told
                    else
                    {
                        // Turn the inclusive end into the exclusive loop bound: iS 3 and iE 5 dump
                        // entries 3, 4 and 5.
                        iE++;
                    }
                    if (isOK)
                    {
                        Directory.CreateDirectory(rFileName);

                        // dump the files
                        for (int i = iS; i < iE; i++)
                        {
                            // IDs are zero-padded to three digits, so 7 prints as "007"; larger
                            // IDs print in full.
                            NewMessageRecieved(string.Format("{0:D3} {1}", fileTableEntries[i].id, fileTableEntries[i].name));

                            string newDir = Path.GetDirectoryName(fileTableEntries[i].name);
                            // Leading separators are trimmed because Path.Combine drops rFileName
                            // when the second part is rooted, which would place the file outside
                            // the output folder.
                            newDir = Path.Combine(rFileName, newDir.TrimStart('/', '\\'));
                            // Names with ".." segments still combine here; the full-path test
                            // below rejects them, and its trailing separator keeps a sibling such
                            // as rFileName + "x" from passing as a prefix.
                            string pFileName = Path.Combine(newDir, Path.GetFileName(fileTableEntries[i].name));
                            // keep the file inside the output folder
                            if (!Path.GetFullPath(pFileName).StartsWith(Path.GetFullPath(rFileName) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                            {
                                NewMessageRecieved("    Outside " + rFileName + "... skipping.");
                                continue;
                            }
                            // Folders are created only after the check, so a rejected name leaves
                            // none behind.
                            Directory.CreateDirectory(newDir);
                            // Each call seeks to the entry's own zOffset, so entries need not be
                            // read in archive order.
                            ArcAccess.inflateEntry(fileTableEntries[i], input, zLengths, cBlockSize, pFileName);
                        }

                    }
                }
                else
                {
                    NewMessageRecieved("Compression Type is not zlib... aborting.");
                }
            }
            // Finally, close up shop. Clean up... either way.
            input.Close();
            stream.Dispose();
        }

        /// <summary>
        /// Parse a PSARC for file entries and save names to fileName.txt
        /// </summary>
        /// <param name="fileName">Profile to parse</param>
        static public void readHeader(string fileName)
        {
            // open the PSARC binary
            Stream stream = new FileStream(fileName, FileMode.Open);
            // create a reader to read from the stream
            BinaryReader input = new BinaryReader(stream);
            // PSARC File check

            if (bigEndianUInt32(input) == 1347633490)
            {
                input.BaseStream.Position = 8;
                // zlib check
                if (bigEndianUInt32(input) == 2053925218)
                {
                    // beginning of the Table of Contents, end of header
                    input.BaseStream.Position = 12;
                    // Header layout and table parsing match read.
                    uint cTableSize = bigEndianUInt32(input);

                    // start of fileEntry for Table of Contents
                    input.BaseStream.Position = 20;

                    // amount of fileEntries
                    uint fileCount = bigEndianUInt32(input);
                    // size of each data block
                    uint cBlockSize = bigEndianUInt32(input);

                    // Calculate how many bytes to read on each block
                    byte bytesToRead = 1;
                    uint zBits = 256;
                    do
                    {
                        zBits = zBits * 256;
                        bytesToRead++;
                    }
                    while (zBits < cBlockSize);

                    List<aEntry> fileTableEntries = new List<aEntry>();
                    // fileTableEntries's start
                    input.BaseStream.Position = 32;
                    // fill list with file entries
                    for (int i = 0; i < fileCount; i++)
                    {
                        aEntry fileEntry = new aEntry();
                        // store counter id
                        fileEntry.id = i;
                        // jump 16 bytes (unnecessary readable data)
                        input.BaseStream.Position += 16;
                        // zBlock marker, length, offset
                        fileEntry.zIndex = bigEndianUInt32(input);
                        fileEntry.length = bigEndianInt40(input);
                        fileEntry.zOffset = bigEndianInt40(input);
                        // add the fileTableEntry to the list of fileTableEntries
                        fileTableEntries.Add(fileEntry);
                    }

                    // Calculate zBlockCount
                    uint zBocksCount = ((cTableSize - (uint)input.BaseStream.Position) / bytesToRead);
                    uint[] zLengths = new uint[zBocksCount];

                    // fill the list of zLengths used to hold the generated values
                    for (int zIndex = 0; zIndex < zBocksCount; zIndex++)
                    {
                        // read amount of bytes needed
                        switch (bytesToRead)
                        {
                            case 2:
                                zLengths[zIndex] = bigEndianUInt16(input);
                                break;
                            case 3:
                                zLengths[zIndex] = bigEndianInt24(input);
                                break;
                            case 4:
                                zLengths[zIndex] = bigEndianUInt32(input);
                                break;
                        }
                    }

                    // go through the filenames, requires the first file read to be "NamesBlock.bin"
                    readNames(ArcAccess.inflateEntry(fileTableEntries[0], input, zLengths, cBlockSize), fileTableEntries);
                    // The listing goes beside the archive as fileName + ".txt", replacing any
                    // existing file.
                    using (StreamWriter outfile = new StreamWriter(fileName + ".txt"))
                    {
                        NewMessageRecieved(fileName + ".txt");
                        outfile.WriteLine(string.Format("{0,-6}   {1,-10}   {2}", " ID", " Size", " Name"));
                        // Starts at 1 so the names block is not listed; the ID column matches the
                        // entry index that read takes for iS and iE.
                        for (int i = 1; i < fileCount; i++)
                        {
                            outfile.WriteLine(string.Format(" {0,-6} | {1,-10} | {2}", i, ArcAccess.bytesToSize(fileTableEntries[i].length), fileTableEntries[i].name));
                        }
                    }
                }
                else
                {
                    NewMessageRecieved("Compression Type is not zlib... aborting.");
                }
            }
            // Finally, close up shop. Clean up... either way.
            input.Close();
            stream.Dispose();
        }

        /// <summary>
        /// Read the filenames of the Profile from the name stream using the Table of Contents
        /// </summary>
        /// <param name="stream">Table of Contents data stream</param>
        /// <param name="entries">List of Profile Entries</param>
        static public void readNames(Stream stream, List<aEntry> entries)
        {
            // Names are separated by byte 10, and the c-th name goes to entry c because entry 0 is
            // the names block itself: "a\nbc" names entry 1 "a" and entry 2 "bc".
            BinaryReader reader = new BinaryReader(stream);
            entries[0].name = "NamesBlock.bin";
            for (int c = 1; c < entries.Count; c++)
            {
                // remember where this name begins
                long start = reader.BaseStream.Position;
                // ReadByte throws EndOfStreamException at the end, so the block must hold at least
                // entries.Count - 1 names.
                byte current = reader.ReadByte();
                int count = 1;
                // scan forward to the end of line marker or the end of the stream
                while (current != 10 && reader.BaseStream.Position < stream.Length)
                {
                    current = reader.ReadByte();
                    count++;
                }
                // Rewind to read the name again now that its length is known.
                reader.BaseStream.Position = start;
                if (current == 10)
                {
                    // read the name without the end of line marker, then skip the marker
                    byte[] nameBytes = reader.ReadBytes(count - 1);
                    // ASCII decoding turns bytes above 127 into '?'.
                    entries[c].name = new ASCIIEncoding().GetString(nameBytes);
                    reader.BaseStream.Position += 1;
                }
                else
                {
                    // last name in the block has no end of line marker
                    byte[] nameBytes = reader.ReadBytes(count);
                    entries[c].name = new ASCIIEncoding().GetString(nameBytes);
                }
            }
            // Closing the reader also closes stream, so the stream passed in cannot be used after
            // this call.
            reader.Close();
            stream.Dispose();
        }
    }
}
