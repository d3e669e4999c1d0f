/*
 * Writes the leveled log messages of the whole process to the registered loggers. SetupFileLogging
 * registers a FileLogger: one file per rotation interval in the log directory's sub-folder relPath,
 * named relPath_yyyyMMdd_HHmmss.log; only the newest 'keep' files stay. Without a logger the
 * messages go nowhere.
 */
using De.Torderel.CPWS.Framework.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace De.Torderel.CPWS.Framework.Utils.Logging
{
  public static class LoggingService
  {
    private static readonly List<ILogger> _loggers = new List<ILogger>();

    public static void Log( LogLevelEnum logLevel, string msg )
    {
      lock( _loggers )
      {
        foreach( var logger in _loggers )
        {
          logger.Log( logLevel, msg );
        }
      }
    }

    public static void RemoveAllLoggers()
    {
      lock( _loggers )
      {
        foreach( var logger in _loggers )
        {
          logger.Dispose();
        }
        _loggers.Clear();
      }
    }

    public static Result SetupFileLogging( string logDir, string relPath, LogLevelEnum minLevel, TimeSpan rotate, int keep )
    {
      var logger = new FileLogger();
      var result = logger.Init( new Dictionary<string, string>
      {
        { FileLogger.Directory, Path.Combine( logDir, relPath ) },
        { FileLogger.Name, relPath },
        { FileLogger.Keep, keep.ToString( CultureInfo.InvariantCulture ) },
        { ConsoleLoggerConstants.LogLevel, minLevel.ToString() }
      } );
      if( result.OpSucceeded )
      {
        logger.LogRotateTimespan = rotate;
        lock( _loggers )
        {
          _loggers.Add( logger );
        }
      }
      return result;
    }
  }

  /// <summary>
  /// Logs to a file that is replaced by a new one after LogRotateTimespan.
  /// </summary>
  public class FileLogger : ILogger
  {
    public const string Directory = "Directory";
    public const string Name = "Name";
    public const string Keep = "Keep";

    private static readonly string[] LevelNames = { "Error", "Warning", "Info", "FailureAudit", "SuccessAudit", "Debug" };

    private string _dir;
    private string _name;
    private int _keep;
    private DateTime _fileStart;

    public TimeSpan LogRotateTimespan { get; set; } = TimeSpan.FromHours( 1 );
    public string CurrentLogFilePath { get; set; }
    public LogLevelEnum LogLevel { get; set; } = LogLevelEnum.Debug;

    public Result Init( Dictionary<string, string> args )
    {
      try
      {
        _dir = args[Directory];
        _name = args[Name];
        _keep = int.Parse( args[Keep], CultureInfo.InvariantCulture );
        LogLevel = (LogLevelEnum)Enum.Parse( typeof( LogLevelEnum ), args[ConsoleLoggerConstants.LogLevel] );
        System.IO.Directory.CreateDirectory( _dir );
        return new Result( true, string.Empty );
      }
      catch( Exception e )
      {
        return new Result( false, "Logging kann nicht eingerichtet werden: " + e.Message );
      }
    }

    /// <summary>
    /// Error is the most severe level, Debug the least: a message is written when its level is
    /// at most as low as LogLevel.
    /// </summary>
    public void Log( LogLevelEnum logLevel, string msg )
    {
      if( logLevel > LogLevel )
      {
        return;
      }
      try
      {
        var now = DateTime.Now;
        if( CurrentLogFilePath == null || now - _fileStart >= LogRotateTimespan )
        {
          Rotate( now );
        }
        File.AppendAllText( CurrentLogFilePath,
          now.ToString( "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture ) + " [" + LevelNames[(int)logLevel] + "] " + msg + Environment.NewLine );
      }
      catch( IOException )
      {
        // logging must never stop the program
      }
    }

    private void Rotate( DateTime now )
    {
      _fileStart = now;
      CurrentLogFilePath = Path.Combine( _dir, _name + "_" + now.ToString( "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture ) + ".log" );
      var old = new DirectoryInfo( _dir ).GetFiles( _name + "_*.log" ).OrderByDescending( f => f.Name ).Skip( Math.Max( _keep - 1, 0 ) );
      foreach( var file in old )
      {
        file.Delete();
      }
    }

    public void Dispose()
    {
    }
  }
}
