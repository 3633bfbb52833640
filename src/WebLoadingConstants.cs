/*
 * Builds server URLs. GetServerIP formats an http address from host and port, and GetLoadFileURL
 * appends the file query key and the path as given, without escaping.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using SmartLocalization;

public static class WebLoadingConstants
{
    public const string SERVER_IP_FORMAT = "http://{0}:{1}";
    public const string FILE_KEY = "/?file=";

    public static string GetServerIP(string IP, string port)
    {
        return String.Format(SERVER_IP_FORMAT, IP, port);
    }

    public static string GetLoadFileURL(string serverIP, string path)
    {
        return serverIP + FILE_KEY + path;
    }
}
