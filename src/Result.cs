/*
 * Defines an exception type that carries a symbolic name, a numeric code, a severity and an
 * argument list, and turns them into localized text or a tagged text form. Names and codes are
 * mapped to each other through static resource managers: gRscMgr for default text and gCodeRscMgrs
 * for code tables. The static constructor, Load or the GRscMgr setter must set these before any
 * lookup, otherwise CheckInitialization throws. GetString builds the text by filling a resource
 * format with the arguments, formatting nested results recursively and optionally wrapping the
 * result in a severity prefix. Serialize, Argument and StringStream write and re-read the form
 * "Result (0x<code> <len> <name> Args [n] Arg (...) ...;)", and Aggregate merges two results under
 * one summary name.
 */
using System;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// Derives from Exception so a Result can be thrown and chained as an InnerException; the base
/// message is the raw symbolic name, while the Message override returns the formatted text.
/// </summary>
public class Result : Exception
{
	#region Contructors
	/// <summary>
	/// Builds a generic success with code 0; mSeverity keeps its default value, SUCCESS.
	/// </summary>
	public Result()
		: base(kGenericSymName)
	{
		mSymName = kGenericSymName;
		mCode = 0;
	}

	/// <summary>
	/// The name is resolved through SymNameFromCode, which needs the resources loaded for any
	/// nonzero code, and the severity is read from the code's top bits.
	/// </summary>
	public Result(uint code, params object[] args)
		: base(SymNameFromCode(code))
	{
		mSymName = SymNameFromCode(code);
		mCode = code;
		mSeverity = SeverityOfCode(code);
		mParams = args;
	}

	/// <summary>
	/// mCode stays at kUninitCode here, so GetCode later derives it from the name; the severity is
	/// chosen from substrings of the name.
	/// </summary>
	public Result(string symName, params object[] args)
		: base(symName)
	{
		mSymName = symName;
		mSeverity = SeverityOfSymName(symName);
		mParams = args;
	}

	/// <summary>
	/// The chained innerException is treated as a nested result by GetString, Serialize, Contains
	/// and GetContainedResults.
	/// </summary>
	public Result(Exception innerException, string symName, params object[] args)
		: base(symName, innerException)
	{
		mSymName = symName;
		mSeverity = SeverityOfSymName(symName);
		mParams = args;
	}
	#endregion

	/// <summary>
	/// For code 0 the output is "Result (0x0 0  )": an empty length-prefixed name and no argument
	/// list.
	/// </summary>
	public string Serialize()
	{
		StringBuilder strBuf = new StringBuilder();

		// May compute and cache the code from the name, which needs the resources loaded.
		uint code = GetCode();

		// write type and error code
		strBuf.Append("Result (0x");
		strBuf.Append(code.ToString("x"));
		strBuf.Append(' ');

		string strMsgClass = mSymName;

		// generic success results are serialized differently
		bool bGenericSuccess = (code == 0) || (strMsgClass == kGenericSymName);
		// A generic success is written without its name or arguments, so a reader can rebuild it
		// without a resource entry for it.
		if (bGenericSuccess)
			strMsgClass = "";
		Argument.WriteString(strBuf, strMsgClass);
		strBuf.Append(' ');

		// write all parameters and the inner exception
		if (!bGenericSuccess)
		{
			object[] parms;
			// The inner exception is appended as an extra last argument; Deserialize stores every
			// argument in mParams, so on reading it back the exception appears as the last
			// argument rather than as InnerException.
			if (InnerException == null)
				parms = mParams;
			else
			{
				// Example: two params plus an inner exception gives a new array of three, with the
				// exception at index 2.
				int iNumPrms = (mParams == null) ? 0 : mParams.Length;
				parms = new object[iNumPrms + 1];
				if (iNumPrms > 0)
					Array.Copy(mParams, parms, iNumPrms);
				parms[iNumPrms] = InnerException;
			}

			// A null parms is written as "Args [0];".
			strBuf.Append(Argument.Serialize(parms));
		}

		strBuf.Append(')');

		return strBuf.ToString();
	}

	/// <summary>
	/// kUninitCode works as a "not yet computed" marker, so the lookup through CodeFromSymName runs
	/// only on the first call.
	/// </summary>
	public uint GetCode()
	{
		if (mCode == kUninitCode)
			mCode = CodeFromSymName(mSymName);
		return mCode;
	}

	public string GetSymName()
	{
		return mSymName;
	}

	/// <summary>
	/// The facility is bits 16 to 27 of the code; GetFacilityFromCode returns kUninitCode when
	/// those bits are zero.
	/// </summary>
	public uint GetFacilityNumber()
	{
		return GetFacilityFromCode(GetCode());
	}

	public string GetFacilityName()
	{
		CheckInitialization();
		return gRscMgr.GetFacilityName(mSymName);
	}

	public Result.Severity GetSeverity()
	{
		return mSeverity;
	}

	/// <summary>
	/// The shorter overloads below default to the " " delimiter, recursion on, no stack trace, no
	/// aggregate summary and the IncludeCodePrefix style.
	/// </summary>
	public string GetString(PrefixStyle prefix, bool incAggrSummary, string delim, bool recurse, bool incTrace)
	{
		StringBuilder strBuf = new StringBuilder();
		GetString(strBuf, prefix, incAggrSummary, delim, recurse, incTrace);
		return strBuf.ToString();
	}

	public string GetString(PrefixStyle prefix, bool incAggrSummary, string delim, bool recurse)
	{
		return GetString(prefix, incAggrSummary, delim, recurse, false);
	}

	public string GetString(PrefixStyle prefix, bool incAggrSummary, string delim)
	{
		return GetString(prefix, incAggrSummary, delim, true, false);
	}

	public string GetString(PrefixStyle prefix, bool incAggrSummary)
	{
		return GetString(prefix, incAggrSummary, " ", true, false);
	}

	public string GetString(PrefixStyle prefix)
	{
		return GetString(prefix, false, " ", true, false);
	}

	public string GetString()
	{
		return GetString(PrefixStyle.IncludeCodePrefix, false, " ", true, false);
	}

	/// <summary>
	/// ToString and Message both return the default formatted text.
	/// </summary>
	public override string ToString()
	{
		return GetString();
	}

	/// <summary>
	/// Returns the internal array itself, so changes made by a caller show up in later formatting
	/// and serialization.
	/// </summary>
	public object[] GetArguments()
	{
		return mParams;
	}

	/// <summary>
	/// Returns the leading params that fill the placeholders the resource reports for this name.
	/// Example: a format with 2 placeholders and 3 params gives the first 2. Returns null when
	/// there are no params or the resource is missing.
	/// </summary>
	public object[] GetMessageArguments()
	{
		CheckInitialization();
		object[] msgArgs = null;
		string strMsgClass = mSymName;
		try
		{
			int iNumMsgArgs = gRscMgr.GetNumberArguments(strMsgClass);
			if (mParams != null)
			{
				if (iNumMsgArgs > mParams.Length)
					iNumMsgArgs = mParams.Length;
				msgArgs = new object[iNumMsgArgs];
				Array.Copy(mParams, msgArgs, iNumMsgArgs);
			}
		}
		catch (System.Resources.MissingManifestResourceException)
		{
			// ignore result messages we don't have a copy of
		}
		return msgArgs;
	}

	/// <summary>
	/// Collects the residual arguments beyond the message placeholder count that are exceptions,
	/// then every exception in the InnerException chain. Returns null, not an empty array, when
	/// there are none.
	/// </summary>
	public Exception[] GetContainedResults()
	{
		CheckInitialization();
		Exception[] ret = null;
		ArrayList al = new ArrayList();
		string strMsgClass = mSymName;
		try
		{
			int iNumMsgArgs = gRscMgr.GetNumberArguments(strMsgClass);
			if (mParams != null)
			{
				if (iNumMsgArgs > mParams.Length)
					iNumMsgArgs = mParams.Length;
				// If the resource is missing, the catch skips this scan of residual arguments, but
				// the inner chain is still collected below.
				if (iNumMsgArgs < mParams.Length) // there are some residual args, we need to check if they are
				// Result args
				{
					for (int i = iNumMsgArgs; i < mParams.Length; ++i)
						if (mParams[i] is Exception)
							al.Add(mParams[i]);
				}
			}
		}
		catch (MissingManifestResourceException)
		{
			// ignore result messages we don't have a copy of
		}

		for (Exception innerEx = InnerException; innerEx != null; innerEx = innerEx.InnerException)
			al.Add(innerEx);

		if (al.Count > 0)
			ret = (Exception[])al.ToArray(typeof(Exception));

		return ret;
	}

	/// <summary>
	/// Strings and Results compare by symbolic name; integers compare by code, with an int
	/// reinterpreted bit for bit, so -1 matches code 0xFFFFFFFF.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj is string)
			return mSymName.Equals((string)obj);
		else if (obj is uint || obj is int)
			return GetCode() == ((obj is int) ? unchecked((uint)(int)obj) : (uint)obj);
		else
			return (obj is Result) && mSymName.Equals(((Result)obj).mSymName);
	}

	/// <summary>
	/// Hashes only the symbolic name, in line with the name-based equality for strings and Results.
	/// </summary>
	public override int GetHashCode()
	{
		return mSymName.GetHashCode();
	}

	/// <summary>
	/// Matches this result's own name, then searches Result arguments recursively at any depth,
	/// then the first Result in the InnerException chain.
	/// </summary>
	public bool Contains(string symName)
	{
		if (symName.Equals(mSymName))
			return true;
		// check top level arguments
		if (mParams != null)
			for (int i = 0; i < mParams.Length; ++i)
			{
				// Only Result arguments are searched; other exception arguments are not.
				if ((mParams[i] is Result) && ((Result)mParams[i]).Contains(symName))
					return true;
			}
		// check next nested results
		for (Exception ie = InnerException; ie != null; ie = ie.InnerException)
			if (ie is Result)
				return ((Result)ie).Contains(symName);
		return false;
	}

	/// <summary>
	/// Turns the code into a name first, so a nonzero code needs the resources loaded.
	/// </summary>
	public bool Contains(uint code)
	{
		return Contains(SymNameFromCode(code));
	}

	public bool Contains(Type paramType)
	{
		// check top level arguments
		if (mParams != null)
			for (int i = 0; i < mParams.Length; i++)
			{
				// Compares exact runtime types, so an argument whose type derives from paramType
				// does not match.
				if (paramType == mParams[i].GetType())
					return true;
				if ((mParams[i] is Result) && ((Result)mParams[i]).Contains(paramType))
					return true;
			}

		// check next nested results
		for (Exception ie = InnerException; ie != null; ie = ie.InnerException)
			if (ie is Result)
				return ((Result)ie).Contains(paramType);

		return false;
	}

	public object[] Args
	{
		get
		{
			return mParams;
		}
	}

	/// <summary>
	/// Exception handlers that read Message get the formatted, localized text instead of the raw
	/// name passed to the base constructor.
	/// </summary>
	public override String Message
	{
		get
		{
			return GetString();
		}
	}

	//--------------------------------------------------------------------------
	// implementation methods
	//--------------------------------------------------------------------------

	// return value of boolean indicates if stack trace was included in output
	public bool GetString(StringBuilder strBuf, PrefixStyle prefix, bool incAggrSummary,
		string delim, bool recurse, bool incTrace)
	{
		// Text is appended to strBuf from iBegLength onward, so the prefix step at the end can cut
		// and rewrap only this result's part when the call is nested inside a larger buffer.
		int iBegLength = strBuf.Length;
		// For one of the three aggregate names, with incAggrSummary false, the aggregate's own
		// text and prefix are skipped and only its contained results are written.
		bool bSuccessNotAggregate = true;
		string strMsgClass = GetSymName();
		if (!incAggrSummary)
			if ((strMsgClass == kErrsSymName) || (strMsgClass == kWarnsSymName) ||
				(strMsgClass == kInfosSymName))
				bSuccessNotAggregate = false;
		bool bIncludedStackTrace = false;
		// With the Top* styles, nested results of a normal result get OmitCodePrefix. Under an
		// aggregate without a summary the style is passed down unchanged, so each child is
		// formatted as a top level.
		PrefixStyle eContainedPrefixType = prefix;
		if ((prefix == PrefixStyle.TopPrefixOnly) || (prefix == PrefixStyle.TopCodeAndSymbolicOnly))
		{
			if (bSuccessNotAggregate)
				eContainedPrefixType = PrefixStyle.OmitCodePrefix;
		}

		// Uses the raw mCode, not GetCode, so a name-built result whose code has not been computed
		// looks up its text in the default manager.
		string strFmt = GetString(strMsgClass, GetFacilityFromCode(mCode));
		// A format string that starts with this marker is appended alone, with no arguments,
		// nesting or prefix.
		if (strFmt.StartsWith("<Bad locale"))
		{
			strBuf.Append(strFmt);
			return bIncludedStackTrace;
		}
		// iFormatCount is later capped to the number of params, and the residual loop starts at
		// it, so arguments beyond the placeholders are handled only as contained exceptions.
		int iFormatCount = ResManagerEx.CountArguments(strFmt);
		if (bSuccessNotAggregate && mParams != null)
		{
			object[] formatParams = null;
			// format args are formatted manually so any nested results can be correctly formatted
			formatParams = new object[iFormatCount];
			// formatParams keeps one slot per placeholder so AppendFormat has enough entries;
			// slots with no matching param stay null. Example: "{0} {1}" with one param gives [p0,
			// null], and iFormatCount becomes 1.
			if (iFormatCount > mParams.Length)
				iFormatCount = mParams.Length;
			Array.Copy(mParams, 0, formatParams, 0, iFormatCount);
			if (iFormatCount > formatParams.Length)
				Array.Clear(formatParams, iFormatCount, formatParams.Length - iFormatCount);

			for (int i = 0; i < iFormatCount; ++i)
			{
				// A nested Result is formatted into its own text with the contained prefix style;
				// the stack-trace flag of the last one formatted is kept.
				if (formatParams[i] is Result)
				{
					StringBuilder tmpBuf = new StringBuilder();
					bIncludedStackTrace = ((Result)formatParams[i]).GetString(tmpBuf, eContainedPrefixType,
						incAggrSummary, delim, recurse, incTrace);
					formatParams[i] = tmpBuf.ToString();
				}
			}

			strBuf.AppendFormat(strFmt, formatParams);
		}
		// The inner exception is appended first, then every residual exception argument, each one
		// after FormatContainedResult's punctuation and delimiter.
		if (recurse)
		{
			if (InnerException != null)
				bIncludedStackTrace = FormatContainedResult(InnerException, strBuf, eContainedPrefixType,
					incAggrSummary, delim, incTrace);
			if (mParams != null)
				for (int i = iFormatCount; i < mParams.Length; ++i)
					if (mParams[i] is Exception)
						bIncludedStackTrace = FormatContainedResult((Exception)mParams[i], strBuf, eContainedPrefixType,
							incAggrSummary, delim, incTrace);
		}

		// This result's own trace is added only when no nested result has already written one.
		if (incTrace && !bIncludedStackTrace)
			bIncludedStackTrace = GetStackTrace(this, strBuf);

		// Success results never get the severity wrapper.
		Severity eSeverity = GetSeverity();
		if (eSeverity == Severity.SUCCESS)
			return bIncludedStackTrace;

		// add message class text if we still have a prefix
		if ((prefix != PrefixStyle.OmitCodePrefix) && bSuccessNotAggregate)
		{
			// Label example for a name ABC_ERR_X with code 0xE0011234: IncludeSymbolicPrefix gives
			// "ABC_ERR_X", the two CodeAndSymbolic styles give "ABC_ERR_X (E0011234)", and every
			// other style gives "E0011234".
			string strErrClass = null;
			if (prefix == PrefixStyle.IncludeSymbolicPrefix ||
				prefix == PrefixStyle.IncludeCodeAndSymbolicPrefix ||
				prefix == PrefixStyle.TopCodeAndSymbolicOnly)
			{
				if (prefix == PrefixStyle.IncludeSymbolicPrefix)
					strErrClass = strMsgClass;
				else
					strErrClass = string.Format("{0} ({1:X8})", strMsgClass, GetCode());
			}
			if (strErrClass == null || strErrClass.Length == 0)
				strErrClass = string.Format("{0:X8}", GetCode());
			// The wrapper format comes from INFO_NUM_TEXT, WARNING_NUM_TEXT or ERROR_NUM_TEXT,
			// with the label as {0} and the message as {1}.
			string strMsgClassFormat = null;
			if (eSeverity == Result.Severity.INFO)
				strMsgClassFormat = GetString(kInfoTextSymName, kUninitCode);
			else if (eSeverity == Result.Severity.WARNING)
				strMsgClassFormat = GetString(kWarnTextSymName, kUninitCode);
			else
				strMsgClassFormat = GetString(kErrTextSymName, kUninitCode);
			// The message written so far is cut out of the buffer and written back inside the
			// wrapper.
			string strErrMsg = strBuf.ToString().Substring(iBegLength);
			strBuf.Length = iBegLength;
			strBuf.AppendFormat(strMsgClassFormat, strErrClass, strErrMsg);
		}

		return bIncludedStackTrace;
	}

	/// <summary>
	/// Null, code 0, SUCCESS and INFO all count as success. The test reads mCode directly, so a
	/// code not yet computed (kUninitCode) is judged by its severity alone.
	/// </summary>
	public static bool IsSuccess(Result result)
	{
		return result == null || result.mCode == 0 || result.mSeverity == Severity.SUCCESS ||
			result.mSeverity == Severity.INFO;
	}

	public static Result Deserialize(string strSerializedResult)
	{
		return Deserialize(new StringStream(strSerializedResult));
	}

	/// <summary>
	/// A symbolic name with an optional code, used as an argument that formats as its localized
	/// text and serializes with the STRINGID tag.
	/// </summary>
	public class StringName
	{
		private string mSymName;
		private uint mCode = kUninitCode;

		public StringName(string symName)
		{
			mSymName = symName;
		}

		public StringName(string symName, uint code)
		{
			mSymName = symName;
			mCode = code;
		}

		/// <summary>
		/// With no code, GetFacilityFromCode yields kUninitCode and the default manager is used;
		/// otherwise the text for that facility is looked up. The raw name is returned if the
		/// resource is missing, but the call throws if nothing is loaded.
		/// </summary>
		public override String ToString()
		{
			CheckInitialization();
			string ret = mSymName;
			try
			{
				uint fac = GetFacilityFromCode(mCode);
				if (fac == kUninitCode)
					ret = gRscMgr.GetString(mSymName);
				else
					ret = ResManagerEx.GetString(mSymName, fac);
			}
			catch (MissingManifestResourceException)
			{
				// returns class name because it doesn't appear to be a recognized result type
			}
			return ret;
		}

		/// <summary>
		/// Writes "0x&lt;code&gt; &lt;len&gt; &lt;name&gt;". A missing code is computed by CrcCode
		/// without severity bits and cached in mCode.
		/// </summary>
		public string Serialize()
		{
			StringBuilder strBuf = new StringBuilder(mSymName.Length + 20);

			// serialize code and class name
			if (mCode == kUninitCode)
				mCode = CrcCode(mSymName, false);
			strBuf.Append("0x");
			strBuf.Append(mCode.ToString("x"));
			strBuf.Append(' ');
			Argument.WriteString(strBuf, mSymName);

			return strBuf.ToString();
		}

		/// <summary>
		/// Only names are compared; the code is ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is StringName)
				return mSymName.Equals(((StringName)obj).mSymName);
			else
				return (obj is string) && mSymName.Equals((string)obj);
		}

		public override int GetHashCode()
		{
			return mSymName.GetHashCode();
		}

		/// <summary>
		/// Reads the fields in the same order that Serialize writes them.
		/// </summary>
		public static StringName Deserialize(StringStream strStrm)
		{
			uint code = Argument.ReadHexUInt(strStrm);
			string symName = Argument.ReadString(strStrm);
			return new StringName(symName, code);
		}
	}

	/// <summary>
	/// Encodes each value as "Arg (0x&lt;type tag&gt; &lt;data&gt;)" and a list as "Args [n]"
	/// followed by its values and a closing ';', so DeserializeArgument can rebuild the original
	/// .NET types.
	/// </summary>
	public class Argument
	{
		// Argument types
		public enum DataTypeIds : uint
		{
			/// <summary>
			/// Serialize writes an empty array as the bare tag "0", which reads back as this
			/// empty-argument case.
			/// </summary>
			DATATYPE_EMPTY_ARGUMENT = 0,
			DATATYPE_ARGUMENT_CONTAINER = 0x0BAA0014,
			DATATYPE_BOOL = 0x0BAA0001,
			DATATYPE_INT8_T = 0x0BAA0002,
			DATATYPE_UINT8_T = 0x0BAA0003,
			DATATYPE_INT16_T = 0x0BAA0004,
			DATATYPE_UINT16_T = 0x0BAA0005,
			DATATYPE_INT32_T = 0x0BAA0006,
			DATATYPE_UINT32_T = 0x0BAA0007,
			DATATYPE_INT64_T = 0x0BAA0008,
			DATATYPE_UINT64_T = 0x0BAA0009,
			DATATYPE_FLOAT = 0x0BAA000A,
			DATATYPE_DOUBLE = 0x0BAA000B,
			/// <summary>
			/// Serialize never writes LONG_DOUBLE or BYTES; they are only accepted when reading, as
			/// a double and a ulong.
			/// </summary>
			DATATYPE_LONG_DOUBLE = 0x0BAA000C,
			DATATYPE_STRINGID = 0x0BAA0015,
			DATATYPE_BYTES = 0x0BAA0010,
			DATATYPE_RESULT = 0x0BAA0012,
			DATATYPE_STRING = 0x0BAA000D,
			DATATYPE_DATETIME = 0x0BAA0016
		};

		/// <summary>
		/// Dates are written in UTC with seven fractional digits; the whole-second form is also
		/// accepted when reading.
		/// </summary>
		const string g_strDateTimeFractionFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'";
		const string g_strDateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

		//*************************************************************************
		//*************************************************************************

		public Argument()
		{
		}

		/// <summary>
		/// Example: {5, "hi"} gives "Args [2] Arg (0x&lt;INT32 tag&gt; 0x5) Arg (0x&lt;STRING
		/// tag&gt; 2 hi);". A null list gives "Args [0];". The initial capacity allows about 10
		/// characters per argument.
		/// </summary>
		public static string Serialize(object[] args)
		{
			int iBufSize = 10;
			int iNumArgs = 0;
			if (args != null)
			{
				iNumArgs = args.Length;
				iBufSize = 10 * iNumArgs;
			}
			StringBuilder strBuf = new StringBuilder(iBufSize);

			// [ARG_LIST_START][NUM_ARGS] ARG1 ARG2 ...ARGN[ARG_LIST_END]
			strBuf.Append("Args [");
			strBuf.Append(iNumArgs);
			strBuf.Append(']');
			if (args != null)
				foreach (object obj in args)
				{
					strBuf.Append(' ');
					Serialize(strBuf, obj);
				}

			strBuf.Append(';');
			return strBuf.ToString();
		}

		/// <summary>
		/// Picks a tag by runtime type; nested object arrays are written recursively as containers
		/// that record their element count.
		/// </summary>
		public static void Serialize(StringBuilder strBuf, object obj)
		{
			// [ARGUMENT_START][DATA_TYPE_ID] [   DATA             ][ARGUMENT_END[
			strBuf.Append("Arg (");
			if (obj is object[])
			{
				if (((object[])obj).Length == 0)
					strBuf.Append("0");
				else
				{
					strBuf.Append("0x");
					strBuf.Append(DataTypeIds.DATATYPE_ARGUMENT_CONTAINER.ToString("x"));
					strBuf.Append(' ');
					strBuf.Append(((object[])obj).Length);
					foreach (object oo in (object[])obj)
					{
						strBuf.Append(' ');
						Serialize(strBuf, oo);
					}
				}
			}
			else if (obj is bool)
			{
				// bool is written as "True" or "False" and read back case-insensitively.
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_BOOL.ToString("x"));
				strBuf.Append(' ');
				strBuf.Append(obj.ToString());
			}
			else if (obj is sbyte)
			{
				// Integers are written in hex with their two's-complement bits, for example
				// (sbyte)-1 as "0xff"; the reader parses into a wider type and casts back, which
				// restores -1.
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_INT8_T.ToString("x"));
				strBuf.Append(" 0x");
				strBuf.Append(((sbyte)obj).ToString("x"));
			}
			else if (obj is byte)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_UINT8_T.ToString("x"));
				strBuf.Append(" 0x");
				strBuf.Append(((byte)obj).ToString("x"));
			}
			else if (obj is short)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_INT16_T.ToString("x"));
				strBuf.Append(" 0x");
				strBuf.Append(((short)obj).ToString("x"));
			}
			else if (obj is ushort)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_UINT16_T.ToString("x"));
				strBuf.Append(" 0x");
				strBuf.Append(((ushort)obj).ToString("x"));
			}
			else if (obj is int)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_INT32_T.ToString("x"));
				strBuf.Append(" 0x");
				strBuf.Append(((int)obj).ToString("x"));
			}
			else if (obj is uint)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_UINT32_T.ToString("x"));
				strBuf.Append(" 0x");
				strBuf.Append(((uint)obj).ToString("x"));
			}
			else if (obj is long)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_INT64_T.ToString("x"));
				strBuf.Append(" 0x");
				strBuf.Append(((long)obj).ToString("x"));
			}
			else if (obj is ulong)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_UINT64_T.ToString("x"));
				strBuf.Append(" 0x");
				strBuf.Append(((ulong)obj).ToString("x"));
			}
			else if (obj is float)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_FLOAT.ToString("x"));
				strBuf.Append(' ');
				strBuf.Append(((float)obj).ToString());
			}
			else if (obj is double)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_DOUBLE.ToString("x"));
				strBuf.Append(' ');
				strBuf.Append(((double)obj).ToString());
			}
			else if (obj is StringName)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_STRINGID.ToString("x"));
				strBuf.Append(' ');
				strBuf.Append(((StringName)obj).Serialize());
			}
			else if (obj is Result)
			{
				// Result is tested before Exception so results keep their own encoding; other
				// exceptions are converted by SerializableException into ERROR_OS_ERROR results.
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_RESULT.ToString("x"));
				strBuf.Append(' ');
				strBuf.Append(((Result)obj).Serialize());
			}
			else if (obj is Exception)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_RESULT.ToString("x"));
				strBuf.Append(' ');
				strBuf.Append(Result.SerializableException((Exception)obj).Serialize());
			}
			else if (obj is string)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_STRING.ToString("x"));
				strBuf.Append(' ');
				WriteString(strBuf, (string)obj);
			}
			else if (obj is DateTime)
			{
				strBuf.Append("0x");
				strBuf.Append(DataTypeIds.DATATYPE_DATETIME.ToString("x"));
				strBuf.Append(' ');
				// Converted to UTC before writing; DeserializeArgument converts back to local
				// time.
				DateTime dt = ((DateTime)obj).ToUniversalTime();
				WriteString(strBuf, dt.ToString(g_strDateTimeFractionFormat, CultureInfo.InvariantCulture));
			}
			else
				throw new Result("NBASE_ERR_SERIALIZE_1", obj.GetType().ToString());

			strBuf.Append(')');
		}

		/// <summary>
		/// Length-prefixed so a string may contain spaces or ')' without escaping. Example: "a b"
		/// is written as "3 a b"; null is written as "0 " and reads back as an empty string.
		/// </summary>
		public static void WriteString(StringBuilder strBuf, String str)
		{
			if (str == null)
				strBuf.Append("0 ");
			else
			{
				// Store the string length then space delimit
				strBuf.Append(str.Length);
				strBuf.Append(' ');
				strBuf.Append(str);
			}
		}

		/// <summary>
		/// A bad "Args [" header or a missing ']' throws NBASE_ERR_INVALID_SERIALIZE_SYNTAX_1 with
		/// the unread remainder as its argument.
		/// </summary>
		public static object[] DeserializeArguments(StringStream strStrm)
		{
			int iNumArgs;
			object[] args;

			strStrm.SkipWhiteSpace();

			// parse argument begin, i.e., "Args ["
			if (!strStrm.BegString(6).Equals("Args ["))
				throw new Result("NBASE_ERR_INVALID_SERIALIZE_SYNTAX_1", strStrm.ToString());
			strStrm.Delete(6);

			// parse the number of arguments to deserialize
			iNumArgs = ReadInt(strStrm);

			// get rid of ']'
			if (strStrm.BegChar != ']')
				throw new Result("NBASE_ERR_INVALID_SERIALIZE_SYNTAX_1", strStrm.ToString());
			strStrm.Delete(1);

			// Reads exactly the declared count of arguments.
			args = new object[iNumArgs];
			for (int cntr = 0; cntr < iNumArgs; cntr++)
				args[cntr] = DeserializeArgument(strStrm);

			// The closing ';' is consumed when present and otherwise left in the stream.
			strStrm.SkipWhiteSpace();
			// get rid of ';'
			if (strStrm.BegChar != ';')
				return args;
			strStrm.Delete(1);

			return args;
		}

		public static object[] DeserializeArguments(string strArgs)
		{
			return DeserializeArguments(new StringStream(strArgs));
		}

		/// <summary>
		/// Reads the tag as hex and then the data for that type; a tag not in the switch leaves obj
		/// null and its data unread. A closing ')' is consumed when present.
		/// </summary>
		public static object DeserializeArgument(StringStream strStrm)
		{
			strStrm.SkipWhiteSpace();

			// parse argument begin, i.e., "Arg ("
			if (strStrm.BegString(5) != "Arg (")
				throw new Result("NBASE_ERR_INVALID_SERIALIZE_SYNTAX_1", strStrm.ToString());
			strStrm.Delete(5);

			// Type ID
			DataTypeIds dataTypeID = (DataTypeIds)(ReadHexInt(strStrm));

			// obj type
			object obj = null;

			string strVal = null;

			switch (dataTypeID)
			{
				// Matches the bare "0" tag that Serialize writes for an empty array.
				case DataTypeIds.DATATYPE_EMPTY_ARGUMENT:
					obj = new object[0];
					break;
				case DataTypeIds.DATATYPE_ARGUMENT_CONTAINER:
					int iNumArgs = ReadInt(strStrm);
					obj = new object[iNumArgs];
					for (int iCntr = 0; iCntr < iNumArgs; ++iCntr)
						// DATATYPE_ARGUMENT_CONTAINER obj
						((object[])obj)[iCntr] = DeserializeArgument(strStrm);
					break;

				// A bool must be spelled true or false; any case is accepted.
				case DataTypeIds.DATATYPE_BOOL:
					strStrm.SkipWhiteSpace();
					if (string.Compare(strStrm.BegString(4), "true", true) == 0)
					{
						obj = true;
						strStrm.Delete(4);
					}
					else if (string.Compare(strStrm.BegString(5), "false", true) == 0)
					{
						obj = false;
						strStrm.Delete(5);
					}
					else
						throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm);
					break;
				case DataTypeIds.DATATYPE_INT8_T:
					// Narrow types are read as 32-bit values and then cast, which restores
					// negative values from their hex bits.
					obj = (sbyte)(ReadHexInt(strStrm));
					break;
				case DataTypeIds.DATATYPE_UINT8_T:
					obj = (byte)(ReadHexUInt(strStrm));
					break;
				case DataTypeIds.DATATYPE_INT16_T:
					obj = (short)(ReadHexInt(strStrm));
					break;
				case DataTypeIds.DATATYPE_UINT16_T:
					obj = (ushort)(ReadHexUInt(strStrm));
					break;
				case DataTypeIds.DATATYPE_INT32_T:
					obj = ReadHexInt(strStrm);
					break;
				case DataTypeIds.DATATYPE_UINT32_T:
					obj = ReadHexUInt(strStrm);
					break;
				case DataTypeIds.DATATYPE_INT64_T:
					obj = ReadHexInt64(strStrm);
					break;
				// UINT64 and BYTES both read back as a ulong.
				case DataTypeIds.DATATYPE_UINT64_T:
				case DataTypeIds.DATATYPE_BYTES:
					obj = ReadHexUInt64(strStrm);
					break;
				case DataTypeIds.DATATYPE_FLOAT:
					obj = ReadFloat(strStrm);
					break;
				// DOUBLE and LONG_DOUBLE both read back as a double.
				case DataTypeIds.DATATYPE_DOUBLE:
				case DataTypeIds.DATATYPE_LONG_DOUBLE:
					obj = ReadDouble(strStrm);
					break;
				case DataTypeIds.DATATYPE_STRINGID:
					obj = StringName.Deserialize(strStrm);
					break;
				// Nested results are parsed recursively, including their own arguments.
				case DataTypeIds.DATATYPE_RESULT:
					obj = Result.Deserialize(strStrm);
					break;
				case DataTypeIds.DATATYPE_STRING:
					strVal = ReadString(strStrm);
					obj = strVal;
					break;
				case DataTypeIds.DATATYPE_DATETIME:
					strVal = ReadString(strStrm);
					DateTime dt;
					// The fractional format is tried first, then the whole-second format; if both
					// fail, NBASE_ERR_DESERIALIZE_1 is thrown.
					try
					{
						dt = DateTime.ParseExact(strVal, g_strDateTimeFractionFormat,
							CultureInfo.InvariantCulture);
						obj = dt.ToLocalTime();
					}
					catch (Exception)
					{
						try
						{
							dt = DateTime.ParseExact(strVal, g_strDateTimeFormat,
								CultureInfo.InvariantCulture);
							obj = dt.ToLocalTime();
						}
						catch (Exception)
						{
							throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm.ToString());
						}
					}
					break;
			}

			strStrm.SkipWhiteSpace();
			// get rid of ')'
			if (strStrm.BegChar != ')')
				return obj;
			strStrm.Delete(1);

			return obj;
		}

		/// <summary>
		/// Reads the length, skips exactly one separator character, then takes that many characters
		/// verbatim, so leading spaces inside the string are kept.
		/// </summary>
		public static string ReadString(StringStream strStrm)
		{
			int iStrLen = ReadInt(strStrm);

			// get rid of one character as used as separator - spaces are used
			strStrm.Delete(1);
			string retVal = strStrm.BegString(iStrLen);
			strStrm.Delete(iStrLen);
			return retVal;
		}

		/// <summary>
		/// Scans digits, '-' and '.' and parses the run with int.Parse; any parse failure is
		/// rethrown as NBASE_ERR_DESERIALIZE_1 with the original exception as its inner exception.
		/// </summary>
		public static int ReadInt(StringStream strStrm)
		{
			strStrm.SkipWhiteSpace();
			int iNumNumChars = 0;
			for (; strStrm.IsNumber(iNumNumChars); ++iNumNumChars) ;
			if (iNumNumChars == 0)
				throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm);
			try
			{
				int ret = int.Parse(strStrm.BegString(iNumNumChars));
				strStrm.Delete(iNumNumChars);
				return ret;
			}
			catch (Exception e)
			{
				throw new Result(e, "NBASE_ERR_DESERIALIZE_1", strStrm);
			}
		}

		static int ReadHexInt(StringStream strStrm)
		{
			strStrm.SkipWhiteSpace();
			int iNumNumChars = 0;
			// kHexChars includes 'x', so a "0x" prefix is part of the scanned run; Convert.ToInt32
			// with base 16 accepts that prefix.
			for (; kHexChars.IndexOf(strStrm[iNumNumChars]) > -1; ++iNumNumChars) ;
			if (iNumNumChars == 0)
				throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm);
			try
			{
				int val = Convert.ToInt32(strStrm.BegString(iNumNumChars), 16);
				strStrm.Delete(iNumNumChars);
				return val;
			}
			catch (Exception e)
			{
				throw new Result(e, "NBASE_ERR_DESERIALIZE_1", strStrm);
			}
		}

		static long ReadHexInt64(StringStream strStrm)
		{
			strStrm.SkipWhiteSpace();
			int iNumNumChars = 0;
			for (; kHexChars.IndexOf(strStrm[iNumNumChars]) > -1; ++iNumNumChars) ;
			if (iNumNumChars == 0)
				throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm);

			try
			{
				long val = Convert.ToInt64(strStrm.BegString(iNumNumChars), 16);
				strStrm.Delete(iNumNumChars);
				return val;
			}
			catch (Exception e)
			{
				throw new Result(e, "NBASE_ERR_DESERIALIZE_1", strStrm);
			}
		}

		public static uint ReadHexUInt(StringStream strStrm)
		{
			strStrm.SkipWhiteSpace();
			int iNumNumChars = 0;
			for (; kHexChars.IndexOf(strStrm[iNumNumChars]) > -1; ++iNumNumChars) ;
			if (iNumNumChars == 0)
				throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm);
			try
			{
				uint val = Convert.ToUInt32(strStrm.BegString(iNumNumChars), 16);
				strStrm.Delete(iNumNumChars);
				return val;
			}
			catch (Exception e)
			{
				throw new Result(e, "NBASE_ERR_DESERIALIZE_1", strStrm);
			}
		}

		static ulong ReadHexUInt64(StringStream strStrm)
		{
			strStrm.SkipWhiteSpace();
			int iNumNumChars = 0;
			for (; kHexChars.IndexOf(strStrm[iNumNumChars]) > -1 /*hex*/; ++iNumNumChars) ;
			if (iNumNumChars == 0)
				throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm);
			try
			{
				ulong val = Convert.ToUInt64(strStrm.BegString(iNumNumChars), 16);
				strStrm.Delete(iNumNumChars);
				return val;
			}
			catch (Exception e)
			{
				throw new Result(e, "NBASE_ERR_DESERIALIZE_1", strStrm);
			}
		}

		/// <summary>
		/// The kFloatChars scan also lets exponents, NaN and Infinity through to float.Parse.
		/// </summary>
		static float ReadFloat(StringStream strStrm)
		{
			strStrm.SkipWhiteSpace();
			int iNumNumChars = 0;
			for (; kFloatChars.IndexOf(strStrm[iNumNumChars]) > -1; ++iNumNumChars) ;
			if (iNumNumChars == 0)
				throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm);
			try
			{
				float f = float.Parse(strStrm.BegString(iNumNumChars));
				strStrm.Delete(iNumNumChars);
				return f;
			}
			catch (Exception e)
			{
				throw new Result(e, "NBASE_ERR_DESERIALIZE_1", strStrm);
			}
		}

		static double ReadDouble(StringStream strStrm)
		{
			strStrm.SkipWhiteSpace();
			int iNumNumChars = 0;
			for (; kFloatChars.IndexOf(strStrm[iNumNumChars]) > -1; ++iNumNumChars) ;
			if (iNumNumChars == 0)
				throw new Result("NBASE_ERR_DESERIALIZE_1", strStrm);
			try
			{
				double d = double.Parse(strStrm.BegString(iNumNumChars));
				strStrm.Delete(iNumNumChars);
				return d;
			}
			catch (Exception e)
			{
				throw new Result(e, "NBASE_ERR_DESERIALIZE_1", strStrm);
			}
		}
	}

	//*************************************************************************
	//*************************************************************************

	public class StringStream
	{
		/// <summary>
		/// Forward-only cursor over a string: Delete moves m_iFront instead of changing the string,
		/// and every position is relative to it. There are no bounds checks of its own, so
		/// positions out of range raise the exceptions of Substring and the string indexer.
		/// </summary>
		private string m_strString;
		private int m_iFront;

		public StringStream(string str)
		{
			m_strString = str;
			m_iFront = 0;
		}

		/// <summary>
		/// Reads ahead without moving the cursor; callers follow it with Delete to consume.
		/// </summary>
		public string BegString(int iNumChars)
		{
			return m_strString.Substring(m_iFront, iNumChars);
		}

		public char CharAt(int iPos)
		{
			return m_strString[m_iFront + iPos];
		}

		public char this[int iPos]
		{
			get { return m_strString[m_iFront + iPos]; }
		}

		public char BegChar
		{
			get { return m_strString[m_iFront]; }
		}

		public void Delete(int iNumChars)
		{
			m_iFront += iNumChars;
		}

		public override string ToString()
		{
			return m_strString.Substring(m_iFront);
		}

		/// <summary>
		/// Advances past any run of whitespace at the cursor.
		/// </summary>
		public void SkipWhiteSpace()
		{
			int iNumChars = 0;
			for (; Char.IsWhiteSpace(m_strString[m_iFront + iNumChars]); ++iNumChars) ;
			Delete(iNumChars);
		}

		/// <summary>
		/// Accepts digits, '-' and '.', the characters ReadInt scans.
		/// </summary>
		public bool IsNumber(int i)
		{
			char c = m_strString[m_iFront + i];
			return Char.IsNumber(c) || c == '-' || c == '.';
		}
	}

	//*************************************************************************
	//*************************************************************************

	static bool GetStackTrace(Exception e, StringBuilder strBuf)
	{
		// An exception that was never thrown has a null StackTrace; a localized NO_STACK_TRACE
		// marker is appended instead and false is returned, so callers still regard the trace as
		// missing.
		String strStackTrce = e.StackTrace;
		bool bIncludedStackTrace = true;
		if (strStackTrce == null)
		{
			strStackTrce = " <" + new StringName("NO_STACK_TRACE").ToString() +
				">";
			bIncludedStackTrace = false;
		}
		strBuf.Append(strStackTrce);
		return bIncludedStackTrace;
	}

	/// <summary>
	/// gRscMgr is set by the static constructor, by Load or by the GRscMgr setter.
	/// </summary>
	static void CheckInitialization()
	{
		if (gRscMgr == null)
			throw new Exception("Results not initted.");
	}

	/// <summary>
	/// Reads "Result (", the hex code and the length-prefixed name. An empty name or code 0 returns
	/// a GENERIC_SUCCESS result at once.
	/// </summary>
	static Result Deserialize(StringStream strStrm)
	{
		// parse "Result ("
		strStrm.SkipWhiteSpace();

		if (!strStrm.BegString(8).Equals("Result ("))
			throw new Result("NBASE_ERR_INVALID_SERIALIZE_SYNTAX_1", strStrm);
		strStrm.Delete(8);

		// parse code
		uint uResultCode = Argument.ReadHexUInt(strStrm);

		// parse symbolic name
		string symName = Argument.ReadString(strStrm);

		// treat the generic case of success differently so result codes
		// don't have to have to be defined just for it
		bool bGenericSuccess = (symName.Length == 0) || (uResultCode == 0);
		// Replaces the empty name so the result formats from its standard resource.
		if (bGenericSuccess)
			symName = kGenericSymName;
		strStrm.SkipWhiteSpace();

		Result result;
		// treat generic success as a special case
		result = new Result(symName);
		// The generic case returns before any argument list is read.
		if (bGenericSuccess)
			// this handles the case where an matching result might not
			// exist - its messages should always exist
			return result;

		// The code and severity from the stream replace what the name-based constructor set, so
		// the severity comes from the code's bits, not from the name.
		result.mCode = uResultCode;
		result.mSeverity = SeverityOfCode(uResultCode);

		// Args [numParameters]
		if (!bGenericSuccess)
			result.mParams = Argument.DeserializeArguments(strStrm);

		// Strip off ')'
		strStrm.SkipWhiteSpace();
		// The closing ')' is consumed only when present.
		if (strStrm.BegChar != ')')
			return result;
		strStrm.Delete(1);

		return result;
	}

	/// <summary>
	/// Turns any exception into an ERROR_OS_ERROR result whose argument is the message ending in
	/// '.', '!' or '?' (for example "Disk full" becomes "Disk full."). A Result inner exception is
	/// kept as it is; other inner exceptions are converted recursively.
	/// </summary>
	static Result SerializableException(Exception exception)
	{
		string strMsg = exception.Message;
		if (!strMsg.EndsWith(".") && !strMsg.EndsWith("!") && !strMsg.EndsWith("?"))
			strMsg += ".";
		Result resultInner;
		Exception exceptionInner = exception.InnerException;
		if (exceptionInner != null)
		{
			if (exceptionInner is Result)
				resultInner = (Result)(exceptionInner);
			else
				resultInner = SerializableException(exceptionInner);
			return new Result(resultInner, "ERROR_OS_ERROR", strMsg);
		}
		return new Result("ERROR_OS_ERROR", strMsg);
	}

	static uint GetFacilityFromCode(uint code)
	{
		uint facility = kUninitCode;
		if (code != kUninitCode)
		{
			// Example: 0xE0011234 shifted right by 16 is 0xE001, and masking with 0xFFF gives
			// facility 1. Facility 0 is reported as kUninitCode, which means the default manager.
			facility = (code >> 16) & 0xFFF;
			if (facility == 0)
				facility = kUninitCode;
		}
		return facility;
	}

	/// <summary>
	/// Tries three sources in order: the code tables, the UNKNOWN_ERR_ hex form, then a computed
	/// CrcCode.
	/// </summary>
	static uint CodeFromSymName(string symName)
	{
		if (symName == kGenericSymName)
			return 0;
		CheckInitialization();
		// This call to the dictionary section looks only for longhand symbol name lookups...
		foreach (ResManagerEx rm in gCodeRscMgrs)
			foreach (DictionaryEntry de in rm.GetResourceSet(ResManagerEx.Culture, false, true))
			{
				// A code-table key matches gCodeRegex and maps to the name as its value; the key
				// is parsed as hex to give the code.
				if (gCodeRegex.IsMatch((string)de.Key) && symName == (string)de.Value)
					return Convert.ToUInt32((string)de.Key, 16);
			}

		// this applies to symbol names we don't have a copy of.  no other resource manager
		// is going to know about them either.
		if (gUnknownSymRegex.IsMatch(symName))
		{
			try
			{
				// Reverses SymNameFromCode's fallback: "UNKNOWN_ERR_1234ABCD" gives 0x1234ABCD.
				return Convert.ToUInt32(symName.Substring(kUnknownSymName.Length), 16);
			}
			catch (Exception) { }
		}

		// Keys/Symbol Long-Hand Matching Failed
		return CrcCode(symName, true);
	}

	/// <summary>
	/// Code 0 is GENERIC_SUCCESS; otherwise the uppercase hex of the code is looked up as a key in
	/// the default manager.
	/// </summary>
	static string SymNameFromCode(uint code)
	{
		if (code == 0)
			return kGenericSymName;
		CheckInitialization();
		string strKey = code.ToString("X");
		string strVal;
		try
		{
			strVal = gRscMgr.GetString(strKey);
			return strVal;
		}
		catch (MissingManifestResourceException)
		{ }

		// Next, every *Results resource set is scanned for a key whose computed CrcCode equals the
		// code, hashing each key in turn.
		foreach (ResManagerEx rm in ResManagerEx.GetRscMgrs(".*Results", null))
			foreach (DictionaryEntry de in rm.GetResourceSet(ResManagerEx.Culture, false, true))
			{
				strVal = (string)(de.Key);
				if (code == CrcCode(strVal, true))
					return strVal;
			}

		// Example: an unmatched 0x1234ABCD gives "UNKNOWN_ERR_1234ABCD", which CodeFromSymName can
		// turn back into the code.
		return kUnknownSymName + strKey;	// unknown/unregistered message class id
	}

	static Result.Severity SeverityOfCode(uint code)
	{
		// If any of the top three bits is set, the severity is the top two bits; a nonzero code
		// with all three clear counts as ERROR. Example: 0x6... gives 1 (INFO), 0xA... gives 2
		// (WARNING), 0xE... gives 3 (ERROR), and 0x2... gives 0 (SUCCESS).
		uint uType = code == 0 ? 0 : (((code & 0xE0000000) != 0) ? (code >> 30) : 0x3);
		if (uType == 0)
			return Result.Severity.SUCCESS;
		else if (uType == 1)
			return Result.Severity.INFO;
		else if (uType == 2)
			return Result.Severity.WARNING;
		else
			return Result.Severity.ERROR;
	}

	/// <summary>
	/// The first match wins, in the order _ERR, _WARN, _INF, _SUCC; "ERROR_OS_ERROR" is ERROR and
	/// "INFO_INFOS_EXIST" is INFO. A name with none of these is ERROR.
	/// </summary>
	static Result.Severity SeverityOfSymName(string symName)
	{
		if (symName.IndexOf("_ERR") != -1)
			return Result.Severity.ERROR;
		else if (symName.IndexOf("_WARN") != -1)
			return Result.Severity.WARNING;
		else if (symName.IndexOf("_INF") != -1)
			return Result.Severity.INFO;
		else if (symName.IndexOf("_SUCC") != -1)
			return Result.Severity.SUCCESS;
		return Result.Severity.ERROR;
	}

	static uint CrcCode(string symName, bool resultCode)
	{
		CheckInitialization();
		uint uFacility = gRscMgr.GetFacilityNumber(symName);
		dotNetBase.Crc32 crc32getter = new dotNetBase.Crc32();
		crc32getter.Update(dotNetBase.Crc32.GetBytes(symName));
		// The facility goes in from bit 16 upward and the low 16 bits of crc32getter's value fill
		// bits 0 to 15.
		uint ret = (uFacility << 16) | (0xFFFF & crc32getter.GetValue());
		// For result codes, the severity fills bits 30 and 31 and bit 29 is set, so the first hex
		// digit is 2, 6, A or E for SUCCESS through ERROR, the same leading digits gCodeRegex
		// expects.
		if (resultCode)
			ret |= (uint)(SeverityOfSymName(symName)) << 30 | 0x20000000;
		return ret;
	}

	/// <summary>
	/// kUninitCode selects the default manager when one is loaded; any other facility selects that
	/// facility's resources.
	/// </summary>
	static string GetString(string symName, uint facility)
	{
		string strFormat;
		try
		{
			if (facility == kUninitCode && gRscMgr != null)
				strFormat = gRscMgr.GetString(symName);
			else
				strFormat = ResManagerEx.GetString(symName, facility);
		}
		catch (MissingManifestResourceException)
		{
			// This fallback text stands in for the format, so an unknown name still produces
			// readable output.
			strFormat = "<Unknown result name '" + symName + "'>";
		}
		return strFormat;
	}

	/// <summary>
	/// Writes one contained exception after the text already in strBuf. Example: "Open failed" with
	/// delim " " becomes "Open failed. System.IO.IOException: Disk full".
	/// </summary>
	static bool FormatContainedResult(Exception e, StringBuilder strBuf, PrefixStyle recursePrefix, bool incAggrSummary,
		string delim, bool incTrace)
	{
		bool bIncludedStackTrace = false;
		if (strBuf.Length != 0)
		{
			// A '.' is added only when the text does not already end in punctuation.
			if (!Char.IsPunctuation(strBuf[strBuf.Length - 1]))
				strBuf.Append('.');
			strBuf.Append(delim);
		}
		if (e is Result)
			bIncludedStackTrace = ((Result)e).GetString(strBuf, recursePrefix, incAggrSummary, delim, true, incTrace);
		else
		{
			// A non-Result exception is written as its type name, ": " and its message.
			strBuf.Append(e.GetType()).Append(": ").Append(e.Message);
			// The trace is added only for the innermost non-Result exception, then the method
			// recurses down the inner chain.
			if (e.InnerException == null & incTrace)
			{
				if (strBuf.Length != 0)
				{
					if (!Char.IsPunctuation(strBuf[strBuf.Length - 1]))
						strBuf.Append('.');
					strBuf.Append(delim);
				}
				bIncludedStackTrace = GetStackTrace(e, strBuf);
			}
			if (e.InnerException != null)
				bIncludedStackTrace = FormatContainedResult(e.InnerException, strBuf, recursePrefix, incAggrSummary,
					delim, incTrace);
		}
		return bIncludedStackTrace;
	}

	/// <summary>
	/// Characters the float and double readers scan, including the letters of NaN and Infinity.
	/// </summary>
	private const string kFloatChars = "0123456789+-.eENaNInfinity";
	/// <summary>
	/// Includes 'x' and 'X' so a "0x" prefix is scanned together with the digits.
	/// </summary>
	private const string kHexChars = "0123456789xXabcdefABCDEF";
	/// <summary>
	/// Prefix for unknown codes; gUnknownSymRegex must begin with the same text.
	/// </summary>
	private const string kUnknownSymName = "UNKNOWN_ERR_";
	// Resource key to use when passed 'generic success' as Result value.
	private const string kGenericSymName = "GENERIC_SUCCESS";
	// Resource key to use when passed a code composed of a sequence of
	// informational results.
	private const string kInfosSymName = "INFO_INFOS_EXIST";
	// Resource key to use when passed a code composed of a sequence of
	// warning results.
	private const string kWarnsSymName = "WARNING_WARNINGS_EXIST";
	// Key to use when passed a code composed of a sequence of error results.
	private const string kErrsSymName = "ERROR_ERRORS_EXIST";
	// Key to use when formatting text of an informational result type.
	private const string kInfoTextSymName = "INFO_NUM_TEXT";
	// Key to use when formatting text of an warning result type.
	private const string kWarnTextSymName = "WARNING_NUM_TEXT";
	// Key to use when formatting text of an error result type.
	private const string kErrTextSymName = "ERROR_NUM_TEXT";
	/// <summary>
	/// The values equal the two-bit field in bits 30 and 31 of a result code, and Aggregate keeps
	/// the higher of two severities.
	/// </summary>
	public enum Severity : uint
	{
		SUCCESS = 0,
		INFO = 1,
		WARNING = 2,
		ERROR = 3
	}

	public enum PrefixStyle : uint
	{
		// default processing applied
		IncludeCodePrefix = 0,
		// like IncludeCodePrefix but leaf level text doesn't Message class - useful for aggregation
		OmitCodePrefix,
		// top level Result gets Message class, rest does not
		TopPrefixOnly,
		// top level Result gets only the symbolic name, rest does not
		IncludeSymbolicPrefix,
		// top level Result gets both symbolic and hex codes only in the prefix
		IncludeCodeAndSymbolicPrefix,
		// top level Result gets value like IncludeCodeAndSymbolicPrefix, rest omitted
		TopCodeAndSymbolicOnly
	}
	/// <summary>
	/// Not anchored, so any key that contains such an 8-digit run matches.
	/// </summary>
	private static Regex gCodeRegex = new Regex("[EA62][0-9A-F]{7}");
	/// <summary>
	/// Anchored, so only the whole UNKNOWN_ERR_&lt;hex&gt; form is parsed back.
	/// </summary>
	private static Regex gUnknownSymRegex = new Regex("^UNKNOWN_ERR_[0-9A-F]+$");
	/// <summary>
	/// Default manager for text lookups; stays null until initialization, and CheckInitialization
	/// throws while it is null.
	/// </summary>
	private static ResManagerEx gRscMgr = null;
	// contains ResultCodes namespace resource objects of all loaded result
	// codes currently loaded
	private static ArrayList gCodeRscMgrs = new ArrayList();

	/// <summary>
	/// Any failure during registration is swallowed so the type can still load; gRscMgr may then
	/// stay null until Load or the setter fills it.
	/// </summary>
	static Result()
	{
		try
		{
			ResManagerEx.AddMatchingRscMgrs(".*Results");
			ResManagerEx.AddMatchingRscMgrs(".*ResultCodes");
			ResManagerEx.AddMatchingRscMgrs("NBase");

			// capture NBase for default string lookup
			gRscMgr = ResManagerEx.GetRscMgr("NBase", null);
			// capture all loaded *ResultCodes resources
			gCodeRscMgrs.AddRange(ResManagerEx.GetRscMgrs(".*ResultCodes", null));
		}
		catch { }
	}

	//*************************************************************************
	const uint kUninitCode = 0xFFFFFFFF;

	/// <summary>
	/// Set by every constructor and used for equality, hashing and lookups.
	/// </summary>
	private string mSymName;
	/// <summary>
	/// kUninitCode until GetCode or Deserialize fills it.
	/// </summary>
	private uint mCode = kUninitCode;
	private Severity mSeverity;
	/// <summary>
	/// May be null; formatting and serialization treat null as no arguments.
	/// </summary>
	private object[] mParams;

	/// <summary>
	/// The setter replaces the default manager for all Result instances, since the field is static.
	/// </summary>
	public static ResManagerEx GRscMgr
	{
		get
		{
			return gRscMgr;
		}
		set
		{
			gRscMgr = value;
		}
	}

	/// <summary>
	/// Registers managers from dirName and returns the sum of the three AddMatchingRscMgrs results.
	/// </summary>
	public static int Load(string dirName)
	{
		int ret = 0;
		// gRscMgr is set only when none exists yet, so a manager set earlier stays in place.
		ret += ResManagerEx.AddMatchingRscMgrs(".*Results", dirName);
		ret += ResManagerEx.AddMatchingRscMgrs(".*ResultCodes", dirName);
		ret += ResManagerEx.AddMatchingRscMgrs("NBase", dirName);

		// capture NBase for default string lookup
		if (gRscMgr == null)
			gRscMgr = ResManagerEx.GetRscMgr("NBase", dirName);
		ResManagerEx[] rscMgrs = ResManagerEx.GetRscMgrs(".*ResultCodes", dirName);
		// Grows the list once, then adds each code manager that is not already listed, so repeated
		// loads do not create duplicates.
		int totalReqrd = gCodeRscMgrs.Count + rscMgrs.Length;
		if (totalReqrd > gCodeRscMgrs.Capacity)
			gCodeRscMgrs.Capacity = totalReqrd;
		for (int i = 0; i < rscMgrs.Length; ++i)
		{
			if (!gCodeRscMgrs.Contains(rscMgrs[i]))
				gCodeRscMgrs.Add(rscMgrs[i]);
		}
		return ret;
	}

	/// <summary>
	/// Always replaces gRscMgr with the NBase variant for the culture. English uses "NBase", the
	/// two Chinese LCIDs use "NBase_zh_CN" or "NBase_zh_TW", and any other language uses "NBase_"
	/// plus its two-letter code, for example "NBase_de". gCodeRscMgrs is left unchanged.
	/// </summary>
	public static int Load(List<string> resourceFiles, CultureInfo culture)
	{
		int ret = ResManagerEx.AddRscMgrs(resourceFiles, culture);
		if (culture.TwoLetterISOLanguageName == "en")
			gRscMgr = ResManagerEx.GetRscMgr("NBase", null);
		else if (culture.LCID == ResManagerEx.CULTURE_ZH_CN_LCID)
			gRscMgr = ResManagerEx.GetRscMgr("NBase_zh_CN", null);
		else if (culture.LCID == ResManagerEx.CULTURE_ZH_TW_LCID)
			gRscMgr = ResManagerEx.GetRscMgr("NBase_zh_TW", null);
		else
			gRscMgr = ResManagerEx.GetRscMgr("NBase_" + culture.TwoLetterISOLanguageName, null);
		return ret;
	}

	/// <summary>
	/// A null or code-0 input counts as nothing and the other input is returned; two nulls return
	/// null.
	/// </summary>
	public static Result Aggregate(Result r1, Result r2)
	{
		// NOTE: we always strip aggregates, because sub-aggregations would
		//  too overheaded

		// handle generic success cases first
		if ((r1 == null) || (r1.GetCode() == 0))
			return r2 ?? r1;
		if ((r2 == null) || (r2.GetCode() == 0))
			return r1 ?? r2;

		// The higher severity decides the summary name: INFO and WARNING map to their own keys,
		// and every other severity maps to ERROR_ERRORS_EXIST.
		Severity eAggreSev;
		if (r1.GetSeverity() > r2.GetSeverity())
			eAggreSev = r1.GetSeverity();
		else
			eAggreSev = r2.GetSeverity();
		string msgKey = null;
		if (eAggreSev == Severity.INFO)
			msgKey = kInfosSymName;
		else if (eAggreSev == Severity.WARNING)
			msgKey = kWarnsSymName;
		else
			msgKey = kErrsSymName;

		// strip any residual generic success
		Result r1s = StripAggregate(r1);
		Result r2s = StripAggregate(r2);

		// Example: Aggregate(ERRS(A, B), C) strips the first input to A' (A's params plus B) and
		// returns ERRS(A', C), so B becomes a residual argument of A' and is formatted as a
		// contained result.
		Result aggregateResult = null;
		if (r1s == null && r2s == null)
			aggregateResult = new Result(msgKey);
		else if (r1s == null)
			aggregateResult = new Result(msgKey, r2s);
		else if (r2s == null)
			aggregateResult = new Result(msgKey, r1s);
		else
			aggregateResult = new Result(msgKey, r1s, r2s);

		return aggregateResult;
	}

	//**************The follow methods are private**************
	static Result StripAggregate(Result result)
	{
		Result newR1 = result; // last resort
		// there are two cases of interest to handle:
		//	+ if it is a aggregate result with a generic success as its first
		//		indicator and no inner exception, we can remove it
		//	+ if it is a aggregate result with a generic success and an inner
		//		exception, we change the generic success to a os error result
		//		with the innerexception
		if (newR1.GetSymName() == kInfosSymName ||
			newR1.GetSymName() == kWarnsSymName ||
			newR1.GetSymName() == kErrsSymName)
		{
			// An aggregate with no arguments, or with a first argument that is not a Result,
			// reduces to null, or below to an ERROR_OS_ERROR result that wraps its inner
			// exception.
			if (result.mParams == null || result.mParams.Length == 0)
				newR1 = null;
			else if (result.mParams[0] is Result)
			{
				Result innerResult = (Result)(result.mParams[0]);
				int innerParamsCnt = innerResult.mParams == null ? 0 :
					innerResult.mParams.Length;
				object[] newParams = null;
				// Count example: aggregate params [A, B], where A has params [p] and there is no
				// inner exception, gives 2 - 1 + 1 + 0 = 2 slots, filled as [p, B]; with an inner
				// exception the result is [p, inner, B].
				int newParamsCnt = result.mParams.Length - 1 + innerParamsCnt +
					(result.InnerException == null ? 0 : 1);
				// newParams is made even when newParamsCnt is 0, so the copies below always have a
				// target and the rebuilt result keeps an argument list for its text.
				newParams = new object[newParamsCnt];
				if (innerResult.mParams != null)
					Array.Copy(innerResult.mParams, 0, newParams, 0, innerParamsCnt);
				int iNewDestCnt = innerParamsCnt;
				if (result.InnerException != null)
					newParams[iNewDestCnt++] = result.InnerException;
				if (result.mParams.Length > 1)
					Array.Copy(result.mParams, 1, newParams, iNewDestCnt,
						result.mParams.Length - 1);
				// The rebuilt result keeps A's name and inner exception; its severity comes from
				// the name, and its code is recomputed lazily because mCode is not copied.
				newR1 = new Result(innerResult.InnerException, innerResult.GetSymName(),
					newParams);
			}
			else
				newR1 = null;
			// The aggregate's inner exception is not lost: it is kept inside an ERROR_OS_ERROR
			// result with an empty message.
			if (newR1 == null && result.InnerException != null)
				newR1 = new Result(result.InnerException, "ERROR_OS_ERROR", "");
		}

		return newR1;
	}

	/// <summary>
	/// Joins the name and each argument's ToString with ", "; for example "X" with [1, "a"] gives
	/// "X, 1, a".
	/// </summary>
	static string GetString(string symName, object[] parms)
	{
		string strVal = null;
		if (strVal == null)
		{
			strVal = symName;
			if (parms != null)
				for (uint i = 0; i < parms.Length; ++i)
					strVal += ", " + parms[i].ToString();
		}
		return strVal;
	}
}
