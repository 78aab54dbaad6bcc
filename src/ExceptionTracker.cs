using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Uploads each exception that reaches the log, with its stack trace, through FTPReporter. An
/// exception repeated with the same message and stack trace is uploaded only once.
/// </summary>
public class ExceptionTracker : MonoBehaviour
{
    private readonly HashSet<string> mReportedExceptions = new HashSet<string>();

    private void OnEnable()
    {
        Application.logMessageReceived += OnLogMessageReceived;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= OnLogMessageReceived;
    }

    private void OnLogMessageReceived(string iCondition, string iStackTrace, LogType iType)
    {
        if (iType != LogType.Exception)
        {
            return;
        }

        string lReport = iCondition + "\n" + iStackTrace;
        if (mReportedExceptions.Add(lReport))
        {
            FTPReporter.UploadErrorLogAsync(lReport);
        }
    }
}
