using System;
using System.IO;
using System.Diagnostics;

namespace dotNetBase
{
	/// <summary>
	/// Logger en base que almacena la información sobre texto
	/// </summary>
	public class TextLogger : AbstractLogger
	{
		#region - Static  -
		/// <summary>
		/// Log en global
		/// </summary>
		public static TextLogger Log;

		/// <summary>
		/// Inicializa una nueva instancia del log
		/// </summary>
		/// <param name="Switch">Clave Swicht en cuestión</param>
		/// <param name="AbsoluteLogFileName">Path donde se guarda el Log</param>
		/// <param name="MaximumLogFileSize">Tamaño máximo en Mb del Log</param>
		public static void InitInstance(TraceSwitch Switch, String AbsoluteLogFileName, int MaximumLogFileSize)
		{
			// The previous instance's listener is stopped, so it leaves Trace.Listeners.
			if (Log != null)
				Log.StopListening();
			Log = new TextLogger(Switch, AbsoluteLogFileName, MaximumLogFileSize);
		}

		/// <summary>
		/// Inicializa una nueva instancia del log
		/// </summary>
		/// <param name="Switch">Clave Swicht en cuestión</param>
		/// <param name="AbsoluteLogFileName">Path donde se guarda el Log</param>
		public static void InitInstance(TraceSwitch Switch, String AbsoluteLogFileName)
		{
			// A size of -1 disables rollover, because CopyToOldFile only rotates when
			// maxLogFileSize is greater than 0.
			InitInstance(Switch, AbsoluteLogFileName,  -1);
		}
    
		#endregion
		#region Private Members
		private FileInfo logFileInfo;
		private TextWriterTraceListener myTextListener;
		#endregion

		#region - Constructor -
		
		/// <summary>
		/// Inicializa una nueva instancia de TextLogger
		/// </summary>
		/// <param name="Switch">Clave Swicht en cuestión</param>
		/// <param name="AbsoluteLogFileName">Path donde se guarda el Log</param>
		/// <param name="MaximumLogFileSize">Tamaño máximo en Mb del Log</param>
		private TextLogger(TraceSwitch Switch, String AbsoluteLogFileName, int MaximumLogFileSize)
		{
			_switch = Switch;
			// With a null file name no listener is created, and logFileInfo stays null.
			if (AbsoluteLogFileName != null)
			{
				logFileName = AbsoluteLogFileName;
				maxLogFileSize = MaximumLogFileSize;
				logFileInfo = new FileInfo(logFileName);
				StartListening();
			}
		}

		#endregion

		#region - Log Methods and Properties -

		/// <summary>
		/// Realiza la creación de la captura de eventos.
		/// </summary>
		public void StartListening()
		{
			// Stops any existing listener first so that the same file is never registered twice in
			// the global Trace.Listeners.
			StopListening();
			if (logFileName != null && logFileName.Length > 0)
			{
				myTextListener = new TextWriterTraceListener(logFileName);
				myTextListener.TraceOutputOptions = TraceOptions.DateTime;
				Trace.Listeners.Add(myTextListener);
			}
		}

		/// <summary>
		/// Deteneción de la captura de eventos del log.
		/// </summary>
		public void StopListening()
		{
			if (myTextListener != null)
			{
				// Trace output is flushed before the listener is removed, so buffered lines reach
				// the file.
				Trace.Flush();
				Trace.Listeners.Remove(myTextListener);
				myTextListener.Flush();
				myTextListener.Close();
				myTextListener = null;
			}
		}

		/// <summary>
		/// Realiza la escritura del evento de informaión del log
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		public void LogInfo(String Message)
		{
			// The message reaches every registered Trace listener, not just this logger's file.
			if (_switch.TraceInfo)
				WriteLine("Info- " + Message);
		}

		/// <summary>
		/// Realiza la escritura del evento de advertencia del log
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		public void LogWarning(String Message)
		{
			if (_switch.TraceWarning)
				WriteLine("Warning- " + Message);
		}
    
		/// <summary>
		/// Realiza la escritura del evento de error del log
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		public void LogError(String Message)
		{
			if (_switch.TraceError)
				WriteLine("Error- " + Message);
		}

		/// <summary>
		/// Realiza la escritura del evento de información del log con categoría
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		/// <param name="category">Categoría</param>
		public void LogInfo(String Message, string category)
		{
			if (_switch.TraceInfo)
				WriteLine("Info- " + Message, category);
		}

		/// <summary>
		/// Realiza la escritura del evento de advertencia del log con categoría
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		/// <param name="category">Categoría</param>
		public void LogWarning(String Message, string category)
		{
			if (_switch.TraceWarning)
				WriteLine("Warning- " + Message, category);
		}
    
		/// <summary>
		/// Realiza la escritura del evento de error del log con categoría
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		/// <param name="category">Categoría</param>
		public void LogError(String Message, string category)
		{
			if (_switch.TraceError)
				WriteLine("Error- " + Message, category);
		}


		/// <summary>
		/// Realiza la escritura del evento de información del log
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		public void LogInfo(Object Message)
		{
			if (_switch.TraceInfo)
				WriteLine(Message);
		}

		/// <summary>
		/// Realiza la escritura del evento de advertencia del log
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		public void LogWarning(Object Message)
		{
			if (_switch.TraceWarning)
				WriteLine(Message);
		}
    
		/// <summary>
		/// Realiza la escritura del evento de error del log
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		public void LogError(Object Message)
		{
			if (_switch.TraceError)
				WriteLine(Message);
		}

		/// <summary>
		/// Realiza la escritura del evento de información del log con categoría
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		/// <param name="Category">Categoría</param>
		public void LogInfo(Object Message, String Category)
		{
			if (_switch.TraceInfo)
				WriteLine(Message, Category);
		}

		/// <summary>
		/// Realiza la escritura del evento de advertencia del log con categoría
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		/// <param name="Category">Categoría</param>
		public void LogWarning(Object Message, String Category)
		{
			if (_switch.TraceWarning)
				WriteLine(Message, Category);
		}
    
		/// <summary>
		/// Realiza la escritura del evento de error del log con categoría
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		/// <param name="Category">Categoría</param>
		public void LogError(Object Message, string Category)
		{
			if (_switch.TraceError)
				WriteLine(Message, Category);
		}

		/// <summary>
		/// Realiza la escritura en el log
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		private void WriteLine(string Message)
		{
			try
			{
				// The lock covers both the rotation check and the write, so one thread cannot
				// rotate the file while another thread is writing to it.
				lock (this)
				{
					CopyToOldFile();
					Trace.WriteLine( System.DateTime.Now.ToString() + " - " + Message);
					Trace.Flush();
				}
			}
			catch (Exception e)
			{
				if (throwExceptions)
					throw e;
				else
					return;
			}
		}

		/// <summary>
		/// Realiza la escritura en el log
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		private void WriteLine(Object Message)
		{
			try
			{
				lock (this)
				{
					CopyToOldFile();
					Trace.WriteLine( System.DateTime.Now.ToString() + " - " + Message.ToString());
					Trace.Flush();
				}
			}
			catch (Exception e)
			{
				if (throwExceptions)
					throw e;
				else
					return;
			}
		}

		/// <summary>
		/// Realiza la escritura en el log con categoría
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		/// <param name="category">Categoría</param>
		private void WriteLine(Object Message, string category)
		{
			try
			{
				lock (this)
				{
					CopyToOldFile();
					Trace.WriteLine( System.DateTime.Now.ToString() + " - " + Message.ToString(), category);
					Trace.Flush();
				}
			}
			catch (Exception e)
			{
				if (throwExceptions)
					throw e;
				else
					return;
			}
		}

		/// <summary>
		/// Realiza la escritura en el log con categoría
		/// </summary>
		/// <param name="Message">Mensaje a escribir</param>
		/// <param name="category">Categoría</param>
		private void WriteLine(String Message, string category)
		{
			try
			{
				lock (this)
				{
					CopyToOldFile();
					Trace.WriteLine( System.DateTime.Now.ToString() + " - " + Message, category);
					Trace.Flush();
				}
			}
			catch (Exception e)
			{
				if (throwExceptions)
					throw e;
				else
					return;
			}
		}

		/// <summary>
		/// Mueve el mensaje actual a un caché abrir más lugar ( ese mensaje no se perderá)
		/// </summary>
		private void CopyToOldFile()
		{
			// Rotates when the file is larger than maxLogFileSize megabytes, for example 5 gives a
			// limit of 5 * MB_CONVERSION bytes. The current file is renamed to name.old, replacing
			// any earlier .old, so at most two files exist. The check runs before each write, so
			// the file can exceed the limit by one message.
			lock(this)
			{
				// Without a file of its own there is nothing to rotate, and the write goes on.
				if (logFileInfo == null)
					return;
				logFileInfo.Refresh();
				if (maxLogFileSize>0 && logFileInfo.Exists && logFileInfo.Length > maxLogFileSize * MB_CONVERSION)
				{
					if (myTextListener!=null)
					{
						// The listener must be closed before the move, because it holds the file
						// open and File.Move would fail.
						Trace.Listeners.Remove(myTextListener);
						myTextListener.Flush();
						myTextListener.Close();
						myTextListener.Dispose();
					}

					// When the move fails, for example while another process holds the file, the
					// file stays as it is and a new listener goes on writing to it.
					try
					{
						if (File.Exists(logFileName + ".old"))
							File.Delete(logFileName + ".old");
				
						File.Move(logFileName, logFileName + ".old");
					}
					catch (IOException)
					{
					}

					// The new listener does not get TraceOutputOptions.DateTime, unlike the one
					// made in StartListening.
					myTextListener = new TextWriterTraceListener(logFileName);
					Trace.Listeners.Add(myTextListener);
				}
			}
		}
		#endregion
	}
}
