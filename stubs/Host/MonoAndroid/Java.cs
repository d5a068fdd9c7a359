// Stand-in for Mono.Android's Java.* bindings (Java.Lang, Java.Util, Java.IO, Java.Security): plain .NET equivalents.
using System.Linq;

namespace Java.Lang
{
    public class Object
    {
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        static Locale defaultLocale = new Locale("en");

        public Locale(string language) { Language = language ?? ""; }

        public string Language { get; }

        public static Locale Default { get => defaultLocale; set => defaultLocale = value; }

        public override string ToString() => Language;
    }
}

namespace Java.IO
{
    /// <summary>A path on the stand-in device's real file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent, child); }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool IsDirectory => System.IO.Directory.Exists(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;

        public File[] ListFiles() => System.IO.Directory.Exists(Path)
            ? System.IO.Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            // Delete removes only an empty directory: for a directory with entries,
            // System.IO.Directory.Delete throws here, whereas Java's File.delete returns false.
            if (System.IO.Directory.Exists(Path)) { System.IO.Directory.Delete(Path); return true; }
            return false;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Security
{
    public class NoSuchAlgorithmException : Java.Lang.Exception { }

    public class MessageDigest : Java.Lang.Object
    {
        readonly System.Security.Cryptography.IncrementalHash hash;

        MessageDigest(System.Security.Cryptography.IncrementalHash hash) { this.hash = hash; }

        public static MessageDigest GetInstance(string algorithm)
        {
            // Only "SHA" and "SHA-1" are accepted, and any other name throws
            // NoSuchAlgorithmException, whereas Java also provides MD5, SHA-256 and other digests.
            if (algorithm != "SHA" && algorithm != "SHA-1")
                throw new NoSuchAlgorithmException();
            return new MessageDigest(System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA1));
        }

        public void Update(byte[] input) => hash.AppendData(input);

        public byte[] Digest() => hash.GetHashAndReset();
    }
}
