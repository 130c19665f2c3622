/*
 * Writes log entries into one XML file as child elements of a single root element, loading and
 * saving the whole document for every entry. One of the static InitInstance overloads must run
 * first; it builds the instance kept in the static Log field, and the constructor creates the file
 * with an empty root if none exists. Each public Write method checks the TraceSwitch level and
 * hands off to a private writer. That writer locks the instance, gets the document from GetLogDoc
 * (which may roll an oversized file over to ".old" and start a new one), appends an element with
 * Level and LocalTime attributes, and saves. Root attributes given to AddRootAttributes are kept
 * so that a file recreated after rollover gets them again. Failures are swallowed unless the
 * inherited throwExceptions flag is set.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using System.Xml.Serialization;

namespace dotNetBase
{
	public class XmlLogger : AbstractLogger
	{
		private const string eMESSAGE		= "Message";
		private const string eSTACKTRACE	= "StackTrace";
		private const string eSOURCE		= "Source";
		private const string sLOCAL_TIME	= "LocalTime";
		private const string sLOG_LEVEL		= "Level";
		private const string sROOT_NODE		= "Log";
		/// <summary>
		/// Rows of name/value pairs for the root element, kept so GetLogDoc can reapply them
		/// whenever it creates a fresh file.
		/// </summary>
		private string[,] rootAttributes;
		private string rootNodeName			= sROOT_NODE;
		
		public static void InitInstance(TraceSwitch Switch, string AbsoluteLogFileName, string rootNode, int MaximumLogFileSize)
		{
			Log = new XmlLogger(Switch, AbsoluteLogFileName, rootNode, MaximumLogFileSize);
		}
		public static void InitInstance(TraceSwitch Switch, string AbsoluteLogFileName, int MaximumLogFileSize)
		{
			Log = new XmlLogger(Switch, AbsoluteLogFileName, sROOT_NODE, MaximumLogFileSize);		
		}
		public static void InitInstance(TraceSwitch Switch, string AbsoluteLogFileName, string rootNode)
		{
			// A size of -1 turns rollover off, because GetLogDoc only checks the size when
			// maxLogFileSize is greater than zero.
			Log = new XmlLogger(Switch, AbsoluteLogFileName, rootNode, -1);			
		}
		public static void InitInstance(TraceSwitch Switch, string AbsoluteLogFileName)
		{
			Log = new XmlLogger(Switch, AbsoluteLogFileName, sROOT_NODE, -1);			
		}

		/// <summary>
		/// Each row i gives an attribute: [i,0] is the name with spaces turned into underscores,
		/// and [i,1] is the value. Calling this again with a name already present replaces that
		/// attribute's value, because XmlAttributeCollection.Append removes an existing attribute
		/// of the same name.
		/// </summary>
		public void AddRootAttributes(string[,] rootAttributesPair)
		{
			// The lock keeps an entry written by another thread from being overwritten by this save.
			lock(this)
			{
				this.rootAttributes		= rootAttributesPair;

				// GetLogDoc may itself have just recreated the file and added these attributes, so
				// adding them again here only overwrites them with the same values.
				XmlDocument	oDoc       	= this.GetLogDoc();
				AddAllRootAttributes(oDoc, rootAttributesPair);
				oDoc.Save(this.logFileName);
			}
		}

		private XmlLogger(TraceSwitch Switch, string AbsoluteLogFileName, string rootNode, int MaximumLogFileSize)
		{
			this._switch			= Switch;
			// A null root name keeps the default "Log", and a null file name keeps the logFileName
			// value inherited from the base class.
			if (rootNode != null)
				this.rootNodeName	= rootNode;
			if (AbsoluteLogFileName != null)
				this.logFileName	= AbsoluteLogFileName;
			this.maxLogFileSize		= MaximumLogFileSize;

			XmlDocument oLogDoc     = new XmlDocument();
			// An existing file is left untouched, even if its root element has a different name.
			if (!File.Exists(this.logFileName))
			{
				InsertRootNode(oLogDoc);			
				oLogDoc.Save(this.logFileName);
			}
		}

		public void WriteErrorObject(string strMessageName, object oValue)
		{
		  // TraceSwitch levels are cumulative; for example, a switch set to Warning passes
		  // TraceError and TraceWarning but not TraceInfo.
		  if (this._switch.TraceError)
				this.WriteObject(strMessageName, oValue, sERROR_LEVEL);
		}

		public void WriteInfoObject(string strMessageName, object oValue)
		{
		  if (this._switch.TraceInfo)
				this.WriteObject(strMessageName, oValue, sINFO_LEVEL);
		}

		public void WriteWarningObject(string strMessageName, object oValue)
		{
		  if (this._switch.TraceWarning)
				this.WriteObject(strMessageName, oValue, sWARNING_LEVEL);
		}

		public void WriteInfoMessage(string strMessageName, string strMessageValue)
		{
			if (this._switch.TraceInfo)
				this.WriteMessage(strMessageName, strMessageValue, sINFO_LEVEL);
		}
	
		public void WriteErrorMessage(string strMessageName, string strMessageValue)
		{
			if (this._switch.TraceError)
				this.WriteMessage(strMessageName, strMessageValue, sERROR_LEVEL);
		}

		public void WriteWarningMessage(string strMessageName, string strMessageValue)
		{
			if (this._switch.TraceWarning)
				this.WriteMessage(strMessageName, strMessageValue, sWARNING_LEVEL);
		}

		public void WriteInfoXml(string strMessageName, XmlElement xmlMessage)
		{
		    if (this._switch.TraceInfo)
				this.WriteXml(strMessageName, xmlMessage, sINFO_LEVEL);
		}

		public void WriteWarningXml(string strMessageName, XmlElement xmlMessage)
		{
		    if (this._switch.TraceWarning)
				this.WriteXml(strMessageName, xmlMessage, sWARNING_LEVEL);
		}

			public void WriteErrorXml(string strMessageName, XmlElement xmlMessage)
		{
		    if (this._switch.TraceError)
				this.WriteXml(strMessageName, xmlMessage, sERROR_LEVEL);
		}

			public void WriteInfoStringValuePair(string strMessageName, string[,] arrNameValuePairs)
		{
		    if (this._switch.TraceInfo)
				this.WriteStringValuePair(strMessageName, arrNameValuePairs, sINFO_LEVEL);
		}

		public void WriteWarningStringValuePair(string strMessageName, string[,] arrNameValuePairs)
		{
		    if (this._switch.TraceWarning)
				this.WriteStringValuePair(strMessageName, arrNameValuePairs, sWARNING_LEVEL);
		}

		public void WriteErrorStringValuePair(string strMessageName, string[,] arrNameValuePairs)
		{
		    if (this._switch.TraceError)
				this.WriteStringValuePair(strMessageName, arrNameValuePairs, sERROR_LEVEL);
		}

		public void WriteException(string strMessageName, System.Exception ex)
		{
		    if (this._switch.TraceError)
				this.WriteException(strMessageName, ex, sERROR_LEVEL);
		}
	

		private XmlDocument GetLogDoc()
		{
		    try
		    {
				// Monitor locks are re-entrant, so the writers can call this while already holding
				// the same lock.
				lock(this)
				{
					FileInfo oLogFileInfo	= new FileInfo(this.logFileName);
					// A zero-length file is treated as missing, so it is rebuilt with a root
					// element instead of failing to load.
					bool	 bLogFileExists = oLogFileInfo.Exists && oLogFileInfo.Length > 0;
			        
					// did the log file exceed our max file size limit?  If so, move it to the Old file, and start a new log file
					try
					{
						// maxLogFileSize is in kilobytes. For example, a limit of 500 gives 512000
						// bytes, so a 600000-byte file is renamed and a new one is started.
						if (bLogFileExists && this.maxLogFileSize > 0 && oLogFileInfo.Length > (this.maxLogFileSize * 1024))
						{
							string strRenamedFile	= this.logFileName + ".old";

							// File.Move fails if the target exists, so any older ".old" file is
							// deleted first, which leaves only one generation of history.
							if (File.Exists(strRenamedFile))
								File.Delete(strRenamedFile);

							File.Move(this.logFileName, strRenamedFile);

							bLogFileExists			= false;
						}
					}
					catch
					{
					}

					XmlDocument	oDoc       			= new XmlDocument();

					if (bLogFileExists)
						oDoc.Load(this.logFileName);
					else // the logger will create a new log file if one doesn't exist
					{
						this.InsertRootNode(oDoc);
						this.AddAllRootAttributes(oDoc, rootAttributes);
						oDoc.Save(this.logFileName);
					}

					return oDoc;
				}
		    }
		    catch (Exception ex)
		    {
		      if (this.throwExceptions)
		        throw ex;
		    }
		    return null;
		}

		private void WriteObject(string strMessageName, object oValue, string level)
		{
		    try
		    {
				// Only types marked serializable are logged; other values are skipped silently,
				// and a null value throws inside the try.
				if (oValue.GetType().UnderlyingSystemType.IsSerializable)
				{
					lock(this)
					{
						XmlDocument	oDoc        = GetLogDoc();
						XmlElement	oRoot       = oDoc.DocumentElement;
						XmlElement	oMsg		= oDoc.CreateElement (strMessageName.Replace(' ', '_'));

						XmlAttribute xa			= oDoc.CreateAttribute(sLOG_LEVEL.Replace(' ', '_'));
						xa.Value				= level;
						oMsg.Attributes.Append(xa);

						oRoot.AppendChild (oMsg);
						oMsg.SetAttribute(sLOCAL_TIME, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("T"));

						XmlSerializer xs		= new XmlSerializer(oValue.GetType());

						StringBuilder sb		= new StringBuilder();
						XmlTextWriter xtw		= new XmlTextWriter(new StringWriter(sb));

						xtw.Formatting			= Formatting.None;
						// Writing an empty raw string moves the writer out of its Start state.
						// This stops XmlSerializer from writing an XML declaration, which could
						// not appear inside an element's InnerXml.
						xtw.WriteRaw(String.Empty);

						XmlSerializerNamespaces ns	= new XmlSerializerNamespaces();
						// Mapping the empty prefix to no namespace keeps XmlSerializer from adding
						// xmlns:xsi and xmlns:xsd declarations to the serialized element.
						ns.Add(String.Empty, null); 
						xs.Serialize(xtw, oValue, ns);

						// oMsg is new and has no content, so this just parses the serialized text
						// into child nodes of the entry.
						oMsg.InnerXml			= oMsg.InnerXml + sb.ToString();
			        
						oDoc.Save(this.logFileName);
					}
				}
		    }
		    catch (Exception ex)
		    {
		      if (this.throwExceptions)
		        throw ex;
		    }
		}

		private void WriteMessage(string strMessageName, string strMessageValue, string level)
		{
			try
			{
				lock(this)
				{
					XmlDocument oDoc	= GetLogDoc();
					XmlElement	oRoot	= oDoc.DocumentElement;
					XmlElement	oMsg	= oDoc.CreateElement(strMessageName.Replace(' ', '_'));

					// InnerText starts out empty, so the stored text begins with one space; for
					// example, "disk full" is stored as " disk full".
					oMsg.InnerText		= oMsg.InnerText + " " + strMessageValue;

					XmlAttribute xa		= oDoc.CreateAttribute(sLOG_LEVEL.Replace(' ', '_'));
					xa.Value			= level;
					oMsg.Attributes.Append(xa);

					oRoot.AppendChild (oMsg);
					oMsg.SetAttribute(sLOCAL_TIME, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("T"));

					oDoc.Save(this.logFileName);
				}
			}
			catch (Exception ex)
			{
				if (this.throwExceptions)
					throw ex;
			}
		}

		private void WriteXml(string strMessageName, XmlElement xmlMessage, string level)
		{
			try
			{
				lock(this)
				{
					XmlDocument	oDoc		= GetLogDoc();
					XmlElement	oRoot		= oDoc.DocumentElement;
					XmlElement	oMsg		= oDoc.CreateElement(strMessageName.Replace(' ', '_'));
					// The incoming element belongs to another document, so a new element is built
					// in oDoc from its name and inner XML. The source element's own attributes are
					// not carried over.
					XmlElement	oMsgNode	= oDoc.CreateElement(xmlMessage.Name);
					oMsgNode.InnerXml		= xmlMessage.InnerXml;
					oMsg.AppendChild(oMsgNode);
					oRoot.AppendChild (oMsg);

					XmlAttribute xa			= oDoc.CreateAttribute(sLOG_LEVEL.Replace(' ', '_'));
					xa.Value				= level;
					oMsg.Attributes.Append(xa);

					oDoc.Save(this.logFileName);
				}
			}
			catch (Exception ex)
			{
				if (this.throwExceptions)
					throw ex;
			}
		}

			private void WriteException(string strMessageName, System.Exception ex, string level)
		{
		    try
		    {
				lock(this)
				{
					XmlDocument oDoc        = GetLogDoc();
					XmlElement	oRoot       = oDoc.DocumentElement;
					XmlElement	oMsg		= oDoc.CreateElement (strMessageName.Replace(' ', '_'));
          
			        oRoot.AppendChild (oMsg);
					oMsg.SetAttribute(sLOG_LEVEL.Replace(' ', '_'), level);
					// The timestamp uses the current culture's short date followed by its long
					// time pattern.
					oMsg.SetAttribute(sLOCAL_TIME.Replace(' ', '_'), DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("T"));

					// The child element is named after the exception's full type name, for example
					// System.IO.IOException. Characters that no XML name may hold, such as the '+' of
					// a nested type, are encoded as XmlConvert does.
					XmlElement oEx = oDoc.CreateElement(XmlConvert.EncodeLocalName(ex.GetType().UnderlyingSystemType.ToString().Replace(' ', '_')));
					oMsg.AppendChild(oEx);

					// The exception's Message, StackTrace and Source each go into their own child
					// element under the type-named element.
					XmlElement oExMsg = oDoc.CreateElement(eMESSAGE.Replace(' ', '_'));
					oExMsg.InnerText = ex.Message;
					oEx.AppendChild(oExMsg);

					XmlElement oExStackTrace = oDoc.CreateElement(eSTACKTRACE.Replace(' ', '_'));
					oExStackTrace.InnerText = ex.StackTrace;
					oEx.AppendChild(oExStackTrace);

					XmlElement oSource = oDoc.CreateElement(eSOURCE.Replace(' ', '_'));
					oSource.InnerText = ex.Source;
					oEx.AppendChild(oSource);

					oDoc.Save(this.logFileName);
				}
		    }
		    catch (Exception ex2)
		    {
		      if (this.throwExceptions)
		        throw ex2;
		    }
		}

		private void WriteStringValuePair(string strMessageName, string[,] arrNameValuePairs, string level)
		{
		    try
		    {
				lock(this)
				{
					XmlDocument oDoc        = GetLogDoc();
					XmlElement	oMsg		= oDoc.CreateElement (strMessageName.Replace(' ', '_'));
					oDoc.DocumentElement.AppendChild (oMsg);
					oMsg.SetAttribute(sLOG_LEVEL.Replace(' ', '_'), level);
					oMsg.SetAttribute(sLOCAL_TIME.Replace(' ', '_'), DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("T"));

					if (arrNameValuePairs != null)
					{
						// Each row becomes one child element. For example, {"Port Number", "8080"}
						// gives <Port_Number>8080</Port_Number>. A null array leaves only the
						// entry element and its attributes.
						for(int i = 0; i < arrNameValuePairs.GetLength(0); i++)
						{
							XmlElement oName = oDoc.CreateElement(arrNameValuePairs[i,0].Replace(' ', '_'));
							oMsg.AppendChild(oName);
							oName.InnerText	 = arrNameValuePairs[i,1];
						}
					}

					oDoc.Save(this.logFileName);
				}
		    }
		    catch (System.Exception ex)
		    {
		      if (this.throwExceptions)
		        throw ex;
		    }
		}

		/// <summary>
		/// Copies every child element of the first node of fileName into the first node of
		/// oldFileName, together with its attributes and inner XML. The copies go after the
		/// existing entries, and then oldFileName is saved.
		/// </summary>
		private void AppendXmlFile(string fileName, string oldFileName)
		{			
			try
			{
				lock(this)
				{
					XmlDocument	oDocSource = new XmlDocument();
					XmlDocument	oDoc = new XmlDocument();

					oDocSource.Load(fileName);
					oDoc.Load(oldFileName);

					foreach (XmlElement xmlE in oDocSource.FirstChild.ChildNodes)
					{
						// The nodes belong to the source document, so each one is rebuilt in the
						// target document rather than moved across.
						XmlElement msg = oDoc.CreateElement(xmlE.LocalName);
						msg.InnerXml = xmlE.InnerXml;
						foreach (XmlAttribute attr in xmlE.Attributes)
						{
							XmlAttribute xa	= oDoc.CreateAttribute(attr.Name);
							xa.Value		= attr.Value;
							msg.Attributes.Append(xa);
						}
						oDoc.FirstChild.AppendChild(msg);
					}
					oDoc.Save(oldFileName);
				}
			}
			catch (Exception ex)
			{
				if (this.throwExceptions)
					throw ex;
			}
		}

		private void InsertRootNode(XmlDocument doc)
		{
			// Uses the name set in the constructor, so a file created after rollover has the same
			// root as the first file.
			XmlElement oRoot	= doc.CreateElement (rootNodeName);
			doc.AppendChild (oRoot);
		}

		private void AddAllRootAttributes(XmlDocument oDoc, string[,] arrNameValuePairs)
		{
			if (arrNameValuePairs == null)
				return;

			try
			{
				lock(this)
				{
					XmlElement	oRoot	 = oDoc.DocumentElement;
					for(int i = 0; i < arrNameValuePairs.GetLength(0); i++)
					{
						XmlAttribute wrapped = oDoc.CreateAttribute(arrNameValuePairs[i,0].Replace(' ', '_'));
						wrapped.Value		 = arrNameValuePairs[i,1];
						oRoot.Attributes.Append(wrapped);
					}
				}
			}
			catch (Exception ex)
			{
				if (this.throwExceptions)
					throw ex;
			}
		}

		/// <summary>
		/// The single shared instance, which stays null until an InitInstance overload runs; each
		/// later call replaces it.
		/// </summary>
		public static XmlLogger Log;
	}
}
