/*
 * Ordered stages of a session's progress: started, in progress, completed.
 */
using System;

namespace OlbConnector
{
    public enum SessionProgress
    {
        Started,
        Progress,
        Completed
    }
}
