/*
 * Uploads an error-log text to an FTP server as a new file inside a per-day folder.
 * UploadErrorLogAsync runs UploadErrorLog on a new thread and writes any exception to the console.
 * UploadErrorLog creates the root folder and the day folder when listing them fails, then picks a
 * file name that is not yet taken and uploads the text there. Every FTP call goes through
 * GetRequest, which joins the server address with the path and sets the same credentials and
 * timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class FTPReporter
{
    /// <summary>
    /// Read once when the class is initialised; the environment variable, when set, takes
    /// precedence over the built-in address.
    /// </summary>
    private static readonly string FTPAddress = Environment.GetEnvironmentVariable("GAME_FTP_ADDRESS") ?? "ftp://203.0.113.7";
	private const string CredentialsLogin = "FTP_LOGIN_PLACEHOLDER";
	private const string CredentialsPass = "FTP_PASSWORD_PLACEHOLDER";
	
	private const string ZRLogsFolder = "/ZR2ErrorLogs/";
	private static Thread m_Thread;
	
	public FTPReporter()
	{
		
	}
	
	public static void UploadErrorLogAsync(string iText)
	{
		// Each call starts its own thread and stores it in m_Thread, replacing any earlier
		// reference.
		m_Thread = new Thread(() =>
		{
			try
			{
				UploadErrorLog(iText);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		});
		m_Thread.Start();
	}
	
	public static void UploadErrorLog(string iText)
	{
		// The root folder is ensured before the day folder, because the day folder is created
		// inside it.
		if (!FolderExists(ZRLogsFolder))
			CreateFolder(ZRLogsFolder.TrimEnd('/'));
		
		var curFolder = ZRLogsFolder + GetTodaysFolderName() + "/";
		if (!FolderExists(curFolder))
			CreateFolder(curFolder.TrimEnd('/'));
		
		var logFilePath = curFolder + GetLogFileName();

		var finalPath = logFilePath;
		int index = 0;
		
		// Counts up from the base name until a free name is found: if the base name is taken,
		// "(1)" is tried, then "(2)", and so on.
		while (FileExists(finalPath))
		{
			index++;
			finalPath = logFilePath.Replace(".txt", string.Empty) + " (" + index + ").txt";
		}
		CreateTextFile(finalPath, iText);
	}		
	
	private static string GetLogFileName()
	{
		// Uses the local clock: weekday, day.month.year, then the 24-hour time followed by the
		// AM/PM designator.
		return string.Format("{0} on {1:ddd dd.MM.yyy 'At' HH:mm tt}.txt", "Error Log", DateTime.Now);
	}	
	
	private static string GetTodaysFolderName()
	{
		// Uses the same date pattern as the log file name, so the folder is named for the day of
		// writing.
		return string.Format("{0} on {1:ddd dd.MM.yyy}", "Error Logs", DateTime.Now);
	}

	private static bool FolderExists(string iDirectory)
    {
        try
        {
            // A directory counts as present only when listing it succeeds; any WebException, a
            // timeout included, counts as absent.
            var request = GetRequest(WebRequestMethods.Ftp.ListDirectory, iDirectory);

            using (request.GetResponse())
            {
                return true;
            }
        }
        catch (WebException)
        {
            return false;
        }
    }
	
	/// <summary>
	/// Only "file unavailable" or no response at all means absent. Success or any other status counts as existing.
	/// </summary>
	private static bool FileExists(string iPath)
    {
        var request = GetRequest(WebRequestMethods.Ftp.GetFileSize, iPath);

        try
        {
            var response = (FtpWebResponse)request.GetResponse();
        }
        catch (WebException ex)
        {
            var response = (FtpWebResponse)ex.Response;
            if (response == null || response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                return false;
        }
        return true;
    }
	
	 private static void CreateFolder(string iDirectory)
    {
        try
        {
            FtpWebRequest request = GetRequest(WebRequestMethods.Ftp.MakeDirectory, iDirectory);

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                // Writes the server's status code for the directory creation to the console.
                Console.WriteLine(response.StatusCode);
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    private static void CreateTextFile(string iFilePath, string iText)
    {
        try
        {
            FtpWebRequest request = GetRequest(WebRequestMethods.Ftp.UploadFile, iFilePath);
            // The UTF-8 byte count can exceed the character count, since "é" takes 2 bytes, and it
            // must match the bytes written below.
            request.ContentLength = Encoding.UTF8.GetByteCount(iText);

            using (Stream requestStream = request.GetRequestStream())
            {
                byte[] data = Encoding.UTF8.GetBytes(iText);
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

	private static FtpWebRequest GetRequest(string iMethod, string iPath = null)
    {
        // The path is appended directly, so it has to start with "/"; a null or empty path targets
        // the server root.
        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(FTPAddress + ((!string.IsNullOrEmpty(iPath)) ? iPath : string.Empty));

        request.Credentials = new NetworkCredential(CredentialsLogin, CredentialsPass);
        request.Method = iMethod;
        // In milliseconds, so each request may wait up to 3 seconds.
        request.Timeout = 3000;

        return request;
    }
}
