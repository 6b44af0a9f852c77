using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace BriroVan.LoggerAddInLite
{
	/// <summary>
	/// IAddInLogger implementation using file logging.
	/// </summary>
	/// <remarks>
	/// Our default log directory is C:\Users\Username\AppData\Roaming\BriroVan\Advanced Integration\Logs
	/// </remarks>
	internal class FileLogger : BaseLogger, IDisposable
	{
		#region Fields

		/// <summary>
		/// The stream writer to the log file.
		/// </summary>
		private System.IO.StreamWriter _logWriter = null;

		/// <summary>
		/// Set to True if initialization fails.
		/// </summary>
		/// <remarks>
		/// We can set the flag when log writer initialization fails and decide whether to continue beyond the failure or not.
		/// </remarks>
		private bool _fail = false;

		/// <summary>
		/// Set to True if dispose is called.
		/// </summary>
		/// <remarks>
		/// This is set so that Dispose() cannot be called multiple times.
		/// </remarks>
		private bool _disposed = false;

		/// <summary>
		/// The path to the log directory, relative to the AppData location.
		/// </summary>
		/// <remarks>
		/// Our default log directory is C:\Users\Username\AppData\Roaming\BriroVan\Advanced Integration\Logs
		/// </remarks>
		private	const string _logDirectory = @"BriroVan\Advanced Integration\Logs";

		/// <summary>
		/// The max number of days to retain our log files.
		/// </summary>
		private uint _maxDays;

		/// <summary>
		/// The max number of files to retain in our log directory.
		/// </summary>
		private uint _maxFiles;
		#endregion


		#region	Constructors
		/// <summary>
		/// Ctor for the file logger.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="maxDays"></param>
		/// <param name="maxFiles"></param>
		internal FileLogger( LogLevel level, uint maxDays, uint maxFiles ) : base( level )
		{
			_maxDays = maxDays;
			_maxFiles = maxFiles;
		}

		~FileLogger()
		{
			Dispose( false );
		}
		#endregion


		#region Methods
		/// <summary>
		/// Initializes the _logWriter with the correct path and file name.
		/// </summary>
		/// <param name="documentName">The document name is used to construct the file name.</param>
		/// <remarks>
		/// A timestamp will be appended to the document name when the log file is created.
		/// </remarks>
		protected void Initialize( string documentName )
		{
			try
			{
				string path = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), _logDirectory );
				if ( !Directory.Exists( path ) )
				{
					Directory.CreateDirectory( path );
				}
				else
				{
					// Cleanup runs only when the directory already existed, because a newly
					// created one holds no logs.
					CleanLogDirectory( path );
				}

				// The timestamp has one-second resolution. A second initialization for the same
				// document within that second opens the same file, and append mode keeps its
				// earlier lines.
				path = Path.Combine( path, documentName + "_" + DateTime.Now.ToString( "yyyy_MM_dd_HH_mm_ss" ) + ".log" );
				_logWriter = new StreamWriter( path, true );
				// Each line reaches disk at once, because the finalizer path never closes the
				// writer.
				_logWriter.AutoFlush = true;
			}
			catch ( Exception e )
			{
				Trace.TraceError( "FileLogger.Log: Exception Occurred trying to open file: {0}", e );
				_logWriter = null;
				// With _fail set, Initialize is never retried, and every later message goes only
				// to trace.
				_fail = true;
			}
		}

		public override string GetLogPath()
		{
			if ( _logWriter != null )
				return ((FileStream)_logWriter.BaseStream).Name;
			return string.Empty;
		}

		/// <summary>
		/// This method is used to format the log message and write it to the log file.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="documentName">The document name is used to construct the file name.</param>
		/// <param name="msg"></param>
		/// <remarks>
		/// The message is also written to Trace.
		/// </remarks>
		protected override void Log( LogLevel level, string documentName, string msg )
		{
			// Initialize our file stream if it hasn't been done already.
			// We cannot call Initialize in the constructor because our document name is yet to be defined when the constructor is called.
			if ( _logWriter == null && !_fail )
			{
				Initialize( documentName );
			}

			// Construct our log message and write to the file.
			string logMsg = string.Format( "Document:{0}|DateTime:{1}|Level:{2}|Msg:{3}", documentName, FormatDateTime(), level.ToString(), msg );
			// After a write error, the writer stays open but unused until Dispose.
			if ( !_fail )
			{
				try
				{
					_logWriter.WriteLine( logMsg );
				}
				catch ( Exception e )
				{
					Trace.TraceError( "FileLogger.Log: Exception Occurred while writing to log file: {0}", e );
					_fail = true;
				}
			}

			// Trace output is written whether or not the file write succeeded. Levels not listed
			// here are traced as errors.
			switch ( level )
			{
				case LogLevel.All:
				case LogLevel.Information:
				{
					Trace.TraceInformation( logMsg );
					break;
				}
				case LogLevel.Warning:
				{
					Trace.TraceWarning( logMsg );
					break;
				}
				case LogLevel.Error:
				case LogLevel.Fatal:
				{
					Trace.TraceError( logMsg );
					break;
				}
				default:
				{
					Trace.TraceError( logMsg );
					break;
				}
			}
		}

		/// <summary>
		/// Additional Log method that supports string formatting.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="documentName">The document name is used to construct the file name.</param>
		/// <param name="format"></param>
		/// <param name="args"></param>
		protected override void Log( LogLevel level, string documentName, string format, params object[] args )
		{
			// A format string that does not match args throws here, before anything is logged or
			// traced.
			string msg = string.Format( format, args );
			Log( level, documentName, msg );
		}

		/// <summary>
		/// Allow users of this class to explicitly dispose of resources.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Dispose method to close the stream writer.
		/// </summary>
		/// <param name="dispose"></param>
		/// <remarks>
		/// True after the file has been closed.
		/// </remarks>
		protected void Dispose( bool dispose )
		{
			// During finalization (dispose false), the writer is left alone. Repeated calls close
			// it at most once.
			if ( dispose && !_disposed && _logWriter != null )
			{
				_logWriter.Close();
			}
			_disposed = true;
		}

		/// <summary>
		/// Ensures the target log directory contains no greater than _maxFiles and 
		/// no files older than _maxDays.
		/// </summary>
		/// <param name="path"></param>
		/// <remarks>
		/// Files older than _maxDays are deleted, then the oldest remaining files
		/// are deleted in order of date created until _maxFiles is met.
		/// </remarks>
		protected void CleanLogDirectory( string path )
		{
			// Any failure while listing or sorting ends cleanup quietly, and the log file is still
			// opened afterwards.
			try
			{
				// Get a list of all files in the directory with a .log extension (these are our log files).
				IEnumerable<string> filePaths = Directory.EnumerateFiles( path, "*.log" );

				// If there are no log files, there is nothing to delete.
				int fileCount = filePaths.Count();
				if ( fileCount == 0 )
				{
					return;
				}

				// Order our files by creation date beginning with the oldest files first.
				string[] sortedFilePaths = filePaths.OrderBy( f => File.GetCreationTime( f ) ).ToArray();
				int deletedFileCount = 0;
				foreach ( string filePath in sortedFilePaths )
				{
					// Delete files older than our max days
					int age = (DateTime.Now - File.GetCreationTime( filePath )).Days + 1;
					if ( age > _maxDays ) // file is too old, delete it
					{
						try
						{
							File.Delete( filePath );
							deletedFileCount++;
						}
						catch ( Exception )
						{
							// Continue with the next file
						}
					}
					else if ( (sortedFilePaths.Length - deletedFileCount) > _maxFiles )
					{
						// Delete oldest files until the max file count is reached.
						try
						{
							File.Delete( filePath );
							deletedFileCount++;
						}
						catch ( Exception )
						{
							// Continue with the next file
						}
					}
					else
					{
						// Files are sorted oldest first, so once one file is neither too old nor
						// over the count, no later file will be.
						break;
					}
				}
			}
			catch ( Exception )
			{
			}
		}
		#endregion
	}
}
