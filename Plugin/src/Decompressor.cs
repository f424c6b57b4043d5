/*
 * Abstract base for decompressor plugins. Subclasses supply all behaviour and descriptive names.
 * TestArchive and Extract take no arguments, so whatever archive they act on must come from state
 * the subclass holds, such as what Initialize receives.
 */
using System;

namespace Plugin
{
    public abstract class Decompressor : IDisposable
    {
        /// <summary>
        /// Fixed for every subclass because it is not virtual, unlike the abstract Version.
        /// </summary>
        public string DecompressorVersion
        {
            get { return "1.0.1.0"; }
        }

        public abstract void Initialize(ICompressedFileInfo compressedFileInfo);

        public abstract bool TestArchive();

        public abstract bool Extract();

        public abstract bool ExtractToDirectory(string dir);

        public abstract void Close();

        public abstract string Name { get; }

        public abstract string PrettyTypeName { get; }
        
        public abstract string Extension { get; }
        
        public abstract string Version { get; }

        public abstract void Dispose();
    }
}
