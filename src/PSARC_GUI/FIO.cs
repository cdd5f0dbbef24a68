using System.Windows.Forms;
using System.IO;

namespace PSARC_GUI
{
    class FIO
    {
        /// <summary>
        /// A handler must be attached before fileToStream reports a missing file, since raising an
        /// event with no handler throws NullReferenceException.
        /// </summary>
        static public event NewMessage NewMessageRecieved;

        /// <summary>
        /// Outputs a file to a stream
        /// </summary>
        /// <param name="filename">Path and filename</param>
        /// <returns>Stream of the specified file</returns>
        static public Stream fileToStream(string filename)
        {
            // Returns null for a missing file after reporting it, so callers must check the
            // result.
            if (File.Exists(filename))
            {
                // open the file
                FileStream fStream = File.OpenRead(filename);

                // create a buffer of the file's length
                byte[] buffer = new byte[fStream.Length];

                // read the file into the buffer and close it
                fStream.Read(buffer, 0, buffer.Length);
                // The whole file is held in memory and the handle is released before returning;
                // the MemoryStream starts at position 0.
                fStream.Close();

                // return the buffer as a stream
                return new MemoryStream(buffer);
            }
            else
            {
                NewMessageRecieved(filename + " not found.");
                return null;
            }
        }

        /// <summary>
        /// Exports a stream to a file
        /// </summary>
        /// <param name="stream">Stream to export</param>
        /// <param name="filename">Output filename</param>
        static public void streamToFile(Stream stream, string filename)
        {
            // The count is the whole stream length, but reading starts at the current position, so
            // the stream should be at position 0.
            streamToFile(stream, (int)stream.Length, filename);
        }

        /// <summary>
        /// Exports a stream to a file with a specified length
        /// </summary>
        /// <param name="stream">Stream to export</param>
        /// <param name="length">Expected length of the stream</param>
        /// <param name="filename">Output filename</param>
        static public void streamToFile(Stream stream, int length, string filename)
        {
            // Create an empty file
            FileStream f = new FileStream(filename, FileMode.Create);
            // Creater a buffer
            byte[] buffer = new byte[length];
            // Read from stream to buffer
            stream.Read(buffer, 0, length);
            // Write buffer to file
            f.Write(buffer, 0, length);
            // Save, dispose (as it is good practise in demos such as this)
            f.Close();
            f.Dispose();
            return;
        }
    }
}
