namespace PSARC_GUI
{
    /// <summary>
    /// One file entry of a PSARC's Table of Contents
    /// </summary>
    class aEntry
    {
        /// <summary>
        /// Counter id of the entry
        /// </summary>
        public int id;

        /// <summary>
        /// Filename, as read from "NamesBlock.bin"
        /// </summary>
        public string name;

        /// <summary>
        /// Index of the entry's first zLength
        /// </summary>
        public uint zIndex;

        /// <summary>
        /// Uncompressed length in bytes
        /// </summary>
        public ulong length;

        /// <summary>
        /// Offset of the entry's first data block
        /// </summary>
        public ulong zOffset;
    }
}
