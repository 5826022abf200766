// Stand-in for the Rebex file server library, which is paid and not served: only the members that
// ValnoZa's FTPServer and LogWriter use. It keeps what the program sets so that it can be read back,
// opens certificates and host keys for real, and never serves: no licence key is valid, so Start refuses.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;
using Rebex.Net;
using Rebex.Security.Certificates;

namespace Rebex
{
    public static class Licensing
    {
        public static string? Key { get; set; }
    }

    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Error,
        Off
    }

    public abstract class LogWriterBase
    {
        public LogLevel Level { get; set; } = LogLevel.Info;

        public abstract void Write(LogLevel level, Type? objectType, int objectId, string area, string message);
    }
}

namespace Rebex.Security.Certificates
{
    public class CertificateChain
    {
        private readonly X509Certificate2 certificate;

        private CertificateChain(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }

        // A wrong password or a file that is no PFX throws.
        public static CertificateChain LoadPfx(byte[] data, string password)
        {
            return new CertificateChain(new X509Certificate2(data, password));
        }

        public static CertificateChain LoadPfx(string path, string password)
        {
            return new CertificateChain(new X509Certificate2(path, password));
        }
    }
}

namespace Rebex.Net
{
    [Flags]
    public enum TlsVersion
    {
        None = 0,
        TLS10 = 1,
        TLS11 = 2,
        TLS12 = 4,
        TLS13 = 8
    }

    [Flags]
    public enum TlsOptions
    {
        None = 0,
        ServerCipherPreference = 1
    }

    [Flags]
    public enum SshHostKeyAlgorithm
    {
        None = 0,
        RSA = 1,
        ECDsaNistP256 = 2,
        ECDsaNistP384 = 4,
        ECDsaNistP521 = 8
    }

    public class TlsParameters
    {
        public TlsVersion Version { get; set; } = TlsVersion.TLS12 | TlsVersion.TLS13;
        public TlsOptions Options { get; set; }
    }

    public class SshParameters
    {
        public SshHostKeyAlgorithm HostKeyAlgorithms { get; set; }
    }

    public class PortRange
    {
        public static readonly PortRange Any = new PortRange(0, 0);

        public int First { get; }
        public int Last { get; }

        public PortRange(int first, int last)
        {
            First = first;
            Last = last;
        }
    }

    /// <summary>
    /// An SSH private key from encrypted PKCS#8 (DER); a wrong password throws.
    /// </summary>
    public class SshPrivateKey
    {
        private readonly Org.BouncyCastle.Crypto.AsymmetricKeyParameter key;

        public SshPrivateKey(byte[] data, string password)
        {
            key = PrivateKeyFactory.DecryptKey(password.ToCharArray(), data);
        }
    }
}

namespace Rebex.Net.Servers
{
    public enum FileServerProtocol
    {
        Ftp,
        Sftp
    }

    public enum FtpProtection
    {
        RequireExplicitEncryption,
        Protected
    }

    [Flags]
    public enum AuthenticationMethods
    {
        None = 0,
        Password = 1,
        PublicKey = 2
    }

    public class ServerSettings
    {
        public AuthenticationMethods AllowedAuthenticationMethods { get; set; }
        public bool AcceptWindowsPaths { get; set; }
        public int MaxIdleDuration { get; set; }
        public int MaxPendingConnectionsQueueLength { get; set; }
        public bool FtpRequireDataSessionResumption { get; set; }
        public FtpProtection FtpControlProtection { get; set; }
        public FtpProtection FtpDataProtection { get; set; }
        public PortRange FtpDataPortRange { get; set; } = PortRange.Any;
        public TlsParameters TlsParameters { get; } = new TlsParameters();
        public SshParameters SshParameters { get; } = new SshParameters();
    }

    public class FileServerUser
    {
        public string Name { get; }
        public string Password { get; }
        public string VirtualRoot { get; }

        public FileServerUser(string name, string password, string virtualRoot)
        {
            Name = name;
            Password = password;
            VirtualRoot = virtualRoot;
        }
    }

    public class FileServerUserCollection : List<FileServerUser>
    {
        public void Add(string userName, string password, string virtualRoot)
        {
            Add(new FileServerUser(userName, password, virtualRoot));
        }
    }

    public class FileServer : IDisposable
    {
        public ServerSettings Settings { get; } = new ServerSettings();
        public FileServerUserCollection Users { get; } = new FileServerUserCollection();
        public List<SshPrivateKey> Keys { get; } = new List<SshPrivateKey>();
        public List<CertificateChain> Certificates { get; } = new List<CertificateChain>();
        public Dictionary<FileServerProtocol, int> Bindings { get; } = new Dictionary<FileServerProtocol, int>();
        public LogWriterBase? LogWriter { get; set; }

        public void Bind(int port, FileServerProtocol protocol)
        {
            Bindings[protocol] = port;
        }

        // The licence check of the real library, kept in force: this stand-in knows no valid key.
        public void Start()
        {
            throw new InvalidOperationException("The license key is not valid: " + Licensing.Key);
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
