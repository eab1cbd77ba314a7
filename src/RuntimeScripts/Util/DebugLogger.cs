/*
 * Static wrappers around UnityEngine.Debug logging. Each method carries ConditionalAttribute for
 * DEVELOPMENT_BUILD, so calls compiled without that symbol are removed along with the evaluation
 * of their arguments.
 */
using System;
using System.Diagnostics;

using UnityEngine;

/// <summary>
/// Debug.Log関連のラッパー。すべてConditionalAttributeがついているためDEVELOPMENT_BUILDが無効のときはコールされない。
/// </summary>
public static class DebugLogger
{
    [Conditional("DEVELOPMENT_BUILD")]
    public static void Log(object message)
    {
        // Converts the message with ToString before logging, so a null message throws here.
        UnityEngine.Debug.Log(message.ToString());
    }

    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogFormat(string format, params object[] args)
    {
        // Format and arguments are passed straight through, so the string is only formatted when
        // the call is compiled in.
        UnityEngine.Debug.LogFormat(format, args);
    }

    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogError(object message)
    {
        UnityEngine.Debug.LogError(message.ToString());
    }

    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogErrorFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogErrorFormat(format, args);
    }

    /// <summary>
    /// The body is empty, so this method and LogAssertionFormat log nothing even in development
    /// builds.
    /// </summary>
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogAssertion(object message)
    {
        // unityの標準Exception(Assertのデバッグログ)を吐いたほうが良さそうなので廃止
    }

    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogAssertionFormat(string format, params object[] args)
    {
        // unityの標準Exception(Assertのデバッグログ)を吐いたほうが良さそうなので廃止
    }

    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogWarning(object message)
    {
        UnityEngine.Debug.LogWarning(message.ToString());
    }

    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogWarningFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogWarningFormat(format, args);
    }

    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogException(Exception exception)
    {
        // Passes the exception object itself rather than a string, so Unity keeps its stack trace.
        UnityEngine.Debug.LogException(exception);
    }
}
