using System.Collections.Generic;
using UnityEngine;

public static class WWWExtension
{
    /// <summary>
    /// The HTTP status from the "STATUS" line (e.g. "HTTP/1.1 200 OK"); 0 when no answer came.
    /// </summary>
    public static int GetStatusCode(this WWW www)
    {
        string status;
        if (www.responseHeaders == null || !www.responseHeaders.TryGetValue("STATUS", out status)) return 0;
        var parts = status.Split(' ');
        int code;
        return parts.Length > 1 && int.TryParse(parts[1], out code) ? code : 0;
    }
}
