// Stand-in of the FTP host that receives the game's error logs (FTPReporter): a small FTP server on
// 127.0.0.1 keeping the folders and files it is sent in a folder on this machine. It takes any
// login and answers the commands an FTP client sends for listing, sizes, folders and uploads.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class FtpServer
{
    readonly TcpListener mListener;
    readonly string mRoot;

    public FtpServer(int iPort, string iRoot)
    {
        mRoot = Path.GetFullPath(iRoot);
        Directory.CreateDirectory(mRoot);
        mListener = new TcpListener(IPAddress.Loopback, iPort);
    }

    public int port => ((IPEndPoint)mListener.LocalEndpoint).Port;

    public static void Main(string[] iArgs)
    {
        var lServer = new FtpServer(iArgs.Length > 0 ? int.Parse(iArgs[0]) : 2121, iArgs.Length > 1 ? iArgs[1] : "ftp-root");
        lServer.Start();
        Console.WriteLine($"FTP stand-in on 127.0.0.1:{lServer.port}, files in {lServer.mRoot}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        mListener.Start();
        new Thread(() => { while (true) { TcpClient lClient = mListener.AcceptTcpClient(); new Thread(() => Serve(lClient)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
    }

    void Serve(TcpClient iClient)
    {
        using (iClient)
        using (var lReader = new StreamReader(iClient.GetStream(), Encoding.UTF8))
        using (var lWriter = new StreamWriter(iClient.GetStream(), new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
        {
            string lCwd = "/";
            TcpListener lData = null;
            lWriter.WriteLine("220 ready");
            try
            {
                string lLine;
                while ((lLine = lReader.ReadLine()) != null)
                {
                    int lSpace = lLine.IndexOf(' ');
                    string lCommand = (lSpace < 0 ? lLine : lLine.Substring(0, lSpace)).ToUpperInvariant();
                    string lArgument = lSpace < 0 ? "" : lLine.Substring(lSpace + 1);
                    string lVirtual = lArgument.StartsWith("/") ? lArgument : lCwd.TrimEnd('/') + "/" + lArgument;
                    string lLocal = Path.Combine(mRoot, lVirtual.Trim('/'));
                    switch (lCommand)
                    {
                        case "USER": lWriter.WriteLine("331 password please"); break;
                        case "PASS": lWriter.WriteLine("230 logged in"); break;
                        case "PWD": lWriter.WriteLine($"257 \"{lCwd}\""); break;
                        case "CWD":
                            if (Directory.Exists(lLocal)) { lCwd = "/" + lVirtual.Trim('/'); lWriter.WriteLine("250 ok"); }
                            else lWriter.WriteLine("550 no such folder");
                            break;
                        case "TYPE": case "OPTS": case "NOOP": lWriter.WriteLine("200 ok"); break;
                        case "PASV":
                            lData = new TcpListener(IPAddress.Loopback, 0);
                            lData.Start();
                            int lPort = ((IPEndPoint)lData.LocalEndpoint).Port;
                            lWriter.WriteLine($"227 passive (127,0,0,1,{lPort / 256},{lPort % 256})");
                            break;
                        case "SIZE":
                            if (File.Exists(lLocal)) lWriter.WriteLine("213 " + new FileInfo(lLocal).Length);
                            else lWriter.WriteLine("550 no such file");
                            break;
                        case "MKD": Directory.CreateDirectory(lLocal); lWriter.WriteLine($"257 \"{lVirtual}\" created"); break;
                        case "NLST":
                        // NLST and LIST give the same answer: bare names, one per CRLF line, with
                        // no sizes, no dates and no mark that tells folders from files.
                        case "LIST":
                            if (!Directory.Exists(lLocal)) { lWriter.WriteLine("550 no such folder"); break; }
                            Transfer(lWriter, ref lData, lStream =>
                            {
                                byte[] lList = Encoding.UTF8.GetBytes(string.Concat(Directory.GetFileSystemEntries(lLocal).Select(e => Path.GetFileName(e) + "\r\n")));
                                lStream.Write(lList, 0, lList.Length);
                            });
                            break;
                        case "STOR":
                            Directory.CreateDirectory(Path.GetDirectoryName(lLocal));
                            // Two uploads of one name at once both succeed; the last one written stays.
                            Transfer(lWriter, ref lData, lStream => { using (var lFile = new FileStream(lLocal, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) lStream.CopyTo(lFile); });
                            break;
                        case "QUIT": lWriter.WriteLine("221 bye"); return;
                        // Every other command gets 502, PORT, RETR and DELE among them. So a
                        // client must list and upload in passive mode, and it cannot read back or
                        // delete files here.
                        default: lWriter.WriteLine("502 not implemented"); break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is UnauthorizedAccessException) { }
        }
    }

    static void Transfer(StreamWriter iWriter, ref TcpListener ioData, Action<NetworkStream> iWork)
    {
        if (ioData == null) { iWriter.WriteLine("425 use PASV first"); return; }
        iWriter.WriteLine("150 opening data connection");
        using (TcpClient lClient = ioData.AcceptTcpClient())
            iWork(lClient.GetStream());
        ioData.Stop();
        ioData = null;
        iWriter.WriteLine("226 done");
    }
}
