/*
 * Defines a logger contract: Init takes string settings and returns a Result, Log writes one
 * leveled message, and the properties set the rotation interval, the current file and the level.
 */
using De.Torderel.CPWS.Framework.Utils.Helpers;
using System;
using System.Collections.Generic;


namespace De.Torderel.CPWS.Framework.Utils.Logging
{
  public static class ConsoleLoggerConstants
  {
    public const string LogLevel = "LogLevel";
  }

  public enum LogLevelEnum
  {
    Error,
    Warning,
    Info,
    FailureAudit,
    SuccessAudit,
    Debug,

    // further names of the same levels used by callers
    LOG_ERROR = Error,
    LL_ERROR = Error,
    LogLevel_Error = Error,
    LOG_WARN = Warning,
    Warn = Warning,
    Issue = Warning,
    Information = Info,
    LOG_DEBUG = Debug,
    LL_DEBUG = Debug
  }

  public interface ILogger : IDisposable
  {
    Result Init( Dictionary<string, string> args );

    void Log( LogLevelEnum logLevel, string msg );

    TimeSpan LogRotateTimespan{get;set;}

    string CurrentLogFilePath{get;set;}

    LogLevelEnum LogLevel{get;set;}
  }
}
