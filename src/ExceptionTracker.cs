using UnityEngine;

/// <summary>
/// Uploads each exception that reaches the log, with its stack trace, through FTPReporter.
/// </summary>
public class ExceptionTracker : MonoBehaviour
{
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

        FTPReporter.UploadErrorLogAsync(iCondition + "\n" + iStackTrace);
    }
}
