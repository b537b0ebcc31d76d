using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Codes that an agent's client-server layer gives when it cannot serve a request now; the
    /// task processor retries the workstation later.
    /// </summary>
    [Serializable]
    public enum E_CLIENTSERVER_ERROR_CODES
    {
        ERROR_INVALID_HANDLE = 5001,
        ERROR_BUSY,
        ERROR_PROXY_SESSION_BUSY,
        ERROR_MAX_SESSIONS_REACHED,
        ERROR_SESSION_BUSY,
        IResponsePipe_WaitForClose_ERROR_FAILED_INTERNAL,
        IResponsePipe_WaitForClose_ERROR_TIMEOUT,
        ERROR_REQUEST_CANCELLED
    }

    /// <summary>
    /// Codes that an agent gives when a download for an action failed; the task processor
    /// retries the workstation later.
    /// </summary>
    [Serializable]
    public enum ReturnCodes
    {
        LIB_RESULT_IO_ERROR = 4001,
        LIB_RESULT_INTERNET_CANNOT_CONNECT,
        LIB_RESULT_INTERNET_OPEN_URL_FAILED,
        LIB_RESULT_CONNECTION_ERROR
    }
}
