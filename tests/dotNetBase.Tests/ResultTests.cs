/*
 * Tests Result, an exception type whose text, code and severity come from named entries in the
 * shared properties files. Each test builds results by symbolic name or by numeric code. The tests
 * check how results render under the prefix styles, how names and codes map to each other, and how
 * several results merge into an aggregate. They also check how a result round-trips through its
 * text serialization and how contained results are searched. The expected strings hard-code the
 * English text of those files, so editing that text breaks these assertions.
 */
using System;
using System.IO;
using Xunit;

public class ResultTests
{
	[Fact]
	public void ResultTextComesFromTheSharedFiles()
	{
		Result r = new Result("NBASE_ERR_SERIALIZE_1", "Widget");
		// Codes appear in the default prefix as eight uppercase hex digits.
		string code = r.GetCode().ToString("X8");
		// The default Message is "Error <code>: " followed by the text, with Widget filling its
		// single placeholder.
		Assert.Equal("Error " + code + ": The type Widget cannot be serialized.", r.Message);
		Assert.Equal("The operation completed successfully.", new Result.StringName("GENERIC_SUCCESS").ToString());
	}

	[Fact]
	public void PrefixStyles()
	{
		Result r = new Result("NBASE_ERR_SERIALIZE_1", "Widget");
		string code = r.GetCode().ToString("X8");
		string text = "The type Widget cannot be serialized.";
		// The symbolic style puts the name where the code would go.
		Assert.Equal("Error NBASE_ERR_SERIALIZE_1: " + text, r.GetString(Result.PrefixStyle.IncludeSymbolicPrefix));
		// The combined style shows the name first and then the code in parentheses.
		Assert.Equal("Error NBASE_ERR_SERIALIZE_1 (" + code + "): " + text,
			r.GetString(Result.PrefixStyle.IncludeCodeAndSymbolicPrefix));
		// OmitCodePrefix leaves only the text, which later tests use to compare content alone.
		Assert.Equal(text, r.GetString(Result.PrefixStyle.OmitCodePrefix));

		// with TopPrefixOnly only the outer result keeps its prefix
		Result outer = new Result("NBASE_ERR_DESERIALIZE_1", r);
		// The inner result's text follows the outer prefix without an Error prefix of its own.
		Assert.Equal("Error " + outer.GetCode().ToString("X8") + ": The text cannot be deserialized: " + text,
			outer.GetString(Result.PrefixStyle.TopPrefixOnly));
	}

	[Fact]
	public void CodeLeadsBackToTheName()
	{
		Result byName = new Result("NBASE_ERR_INVALID_ARGS");
		// error bits, the CRC-32 facility of NBaseResults (0xED8), the low half of the name's CRC-32
		Assert.Equal(0xEED890B1u, byName.GetCode());
		// Building from the code looks the name back up, so both routes give the same name,
		// message and equality.
		Result byCode = new Result(byName.GetCode());
		Assert.Equal("NBASE_ERR_INVALID_ARGS", byCode.GetSymName());
		Assert.Equal(byName.Message, byCode.Message);
		Assert.True(byName.Equals(byCode));
		// Equals also accepts the code cast to a signed int, where the top bit makes it negative.
		Assert.True(byName.Equals((int)byName.GetCode()));
		Assert.Equal("NBaseResults", byName.GetFacilityName());
		// A null folder still finds the NBaseResults manager, and its facility matches the
		// result's.
		Assert.Equal(ResManagerEx.GetRscMgr("NBaseResults", null).Facility, byName.GetFacilityNumber());

		// a code no file knows gets a name that parses back to it
		Result unknown = new Result(0xE0ABCDEFu);
		// An unknown code is named UNKNOWN_ERR_ followed by its eight hex digits, and constructing
		// by that name parses the digits back.
		Assert.Equal("UNKNOWN_ERR_E0ABCDEF", unknown.GetSymName());
		Assert.Equal(0xE0ABCDEFu, new Result(unknown.GetSymName()).GetCode());
	}

	[Fact]
	public void AggregatesRenderEveryResult()
	{
		// Two errors aggregate under ERROR_ERRORS_EXIST, whose rendering joins each member's text
		// with a space.
		Result both = Result.Aggregate(new Result("NBASE_ERR_INVALID_ARGS"), new Result("NBASE_ERR_SERIALIZE_1", "Widget"));
		Assert.Equal("ERROR_ERRORS_EXIST", both.GetSymName());
		Assert.Equal("Invalid arguments. The type Widget cannot be serialized.", both.GetString(Result.PrefixStyle.OmitCodePrefix));
		// With the last argument false, only the aggregate's own text is rendered, not its
		// members.
		Assert.Equal("Errors exist.", both.GetString(Result.PrefixStyle.OmitCodePrefix, true, " ", false));

		// gathering into an aggregate that starts empty
		Result acc = new Result("ERROR_ERRORS_EXIST");
		acc = Result.Aggregate(acc, new Result("NBASE_ERR_INVALID_ARGS"));
		acc = Result.Aggregate(acc, new Result("NBASE_ERR_EXCEPTION"));
		Assert.Equal("Invalid arguments. An unexpected exception occurred.", acc.GetString(Result.PrefixStyle.OmitCodePrefix));

		// success disappears, and the higher severity names the aggregate
		Result warning = new Result("NBASE_WARN_TEST");
		// A success result or null is dropped, so aggregating with one returns the other result
		// itself.
		Assert.Same(warning, Result.Aggregate(new Result(), warning));
		Assert.Same(warning, Result.Aggregate(warning, null));
		// Warning plus info is named WARNINGS_EXIST, and warning plus error is named ERRORS_EXIST.
		Assert.Equal("WARNING_WARNINGS_EXIST", Result.Aggregate(warning, new Result("NBASE_INF_TEST")).GetSymName());
		Assert.Equal("ERROR_ERRORS_EXIST", Result.Aggregate(warning, new Result("NBASE_ERR_INVALID_ARGS")).GetSymName());
	}

	[Fact]
	public void SerializeKeepsNameCodeAndEveryKindOfArgument()
	{
		DateTime when = new DateTime(2024, 3, 7, 10, 20, 30, 123, DateTimeKind.Local);
		Result nested = new Result("NBASE_ERR_INVALID_ARGS");
		// The arguments cover a string with spaces and parentheses, each primitive type, a
		// DateTime with milliseconds and Local kind, nested and empty arrays, a nested Result and
		// a plain exception.
		Result r = new Result("NBASE_ERR_SERIALIZE_1", "text (with) spaces", true, -5, 7u, (short)-2, (byte)200,
			123456789012L, 2.5, when, new object[] { 1, "a" }, new object[0], nested, new IOException("disk full"));

		Result back = Result.Deserialize(r.Serialize());
		Assert.Equal("NBASE_ERR_SERIALIZE_1", back.GetSymName());
		Assert.Equal(r.GetCode(), back.GetCode());
		// Types survive the round trip, so each argument is compared with its own type.
		object[] args = back.GetArguments();
		Assert.Equal(13, args.Length);
		Assert.Equal("text (with) spaces", args[0]);
		Assert.Equal(true, args[1]);
		Assert.Equal(-5, args[2]);
		Assert.Equal(7u, args[3]);
		Assert.Equal((short)-2, args[4]);
		Assert.Equal((byte)200, args[5]);
		Assert.Equal(123456789012L, args[6]);
		Assert.Equal(2.5, args[7]);
		Assert.Equal(when, args[8]);
		Assert.Equal(new object[] { 1, "a" }, (object[])args[9]);
		Assert.Empty((object[])args[10]);
		Assert.Equal("NBASE_ERR_INVALID_ARGS", ((Result)args[11]).GetSymName());
		// A plain exception comes back as an ERROR_OS_ERROR result whose text is the exception's
		// message with a period added.
		Result os = (Result)args[12];
		Assert.Equal("ERROR_OS_ERROR", os.GetSymName());
		Assert.Equal("disk full.", os.GetString(Result.PrefixStyle.OmitCodePrefix));

		// the inner exception travels as a trailing argument
		Result withInner = new Result(new Result("NBASE_ERR_EXCEPTION"), "NBASE_ERR_INVALID_ARGS");
		// With no other arguments, the inner result is at index 0.
		Assert.Equal("NBASE_ERR_EXCEPTION", ((Result)Result.Deserialize(withInner.Serialize()).GetArguments()[0]).GetSymName());
		// A default Result is GENERIC_SUCCESS and round-trips as such.
		Assert.Equal("GENERIC_SUCCESS", Result.Deserialize(new Result().Serialize()).GetSymName());
	}

	[Fact]
	public void MalformedOrUnserializableInputGivesNamedResults()
	{
		// Deserialize reports failures by throwing a Result: text that is not a Result record
		// gives the syntax error.
		Result bad = Assert.Throws<Result>(() => Result.Deserialize("Nonsense (0x1 ...)"));
		Assert.Equal("NBASE_ERR_INVALID_SERIALIZE_SYNTAX_1", bad.GetSymName());
		// A well-formed record whose argument cannot be parsed gives NBASE_ERR_DESERIALIZE_1
		// instead.
		bad = Assert.Throws<Result>(() => Result.Deserialize("Result (0xe0001234 5 ABCDE Args [1] Arg (0xbaa0001 maybe));"));
		Assert.Equal("NBASE_ERR_DESERIALIZE_1", bad.GetSymName());
		// An argument type with no serialized form makes Serialize throw NBASE_ERR_SERIALIZE_1.
		bad = Assert.Throws<Result>(() => new Result("NBASE_ERR_INVALID_ARGS", new Uri("http://localhost/")).Serialize());
		Assert.Equal("NBASE_ERR_SERIALIZE_1", bad.GetSymName());
	}

	[Fact]
	public void UnknownNamesAndSeverities()
	{
		// An unknown name still gets a code and a text that quotes the name.
		Assert.Equal("Error " + new Result("NOT_A_KNOWN_ERR_NAME").GetCode().ToString("X8") + ": <Unknown result name 'NOT_A_KNOWN_ERR_NAME'>",
			new Result("NOT_A_KNOWN_ERR_NAME").Message);

		// Severity is read from the _ERR_, _WARN_, _INF_ or _SUCC_ part of a name, and a name with
		// none of these counts as an error.
		Assert.Equal(Result.Severity.ERROR, new Result("X_ERR_Y").GetSeverity());
		Assert.Equal(Result.Severity.WARNING, new Result("X_WARN_Y").GetSeverity());
		Assert.Equal(Result.Severity.INFO, new Result("X_INF_Y").GetSeverity());
		Assert.Equal(Result.Severity.SUCCESS, new Result("X_SUCC_Y").GetSeverity());
		Assert.Equal(Result.Severity.ERROR, new Result("PLAIN").GetSeverity());

		// For codes, these cases show the leading hex digit deciding: E is error, A warning, 6
		// info, 2 success, and 0 falls back to error.
		Assert.Equal(Result.Severity.ERROR, new Result(0xE0001234u).GetSeverity());
		Assert.Equal(Result.Severity.WARNING, new Result(0xA0001234u).GetSeverity());
		Assert.Equal(Result.Severity.INFO, new Result(0x60001234u).GetSeverity());
		Assert.Equal(Result.Severity.SUCCESS, new Result(0x20001234u).GetSeverity());
		Assert.Equal(Result.Severity.ERROR, new Result(0x00001234u).GetSeverity());
		// the code of a name carries its severity
		Assert.Equal(Result.Severity.WARNING, new Result(new Result("X_WARN_Y").GetCode()).GetSeverity());

		// Null counts as success and so does info, but a warning does not.
		Assert.True(Result.IsSuccess(null));
		Assert.True(Result.IsSuccess(new Result("X_INF_Y")));
		Assert.False(Result.IsSuccess(new Result("X_WARN_Y")));
	}

	[Fact]
	public void ContainsAndContainedResults()
	{
		Result arg = new Result("NBASE_ERR_INVALID_ARGS");
		Result inner = new Result("NBASE_ERR_EXCEPTION");
		// The inner result comes first and goes into the inner chain; Widget fills the text's one
		// placeholder, and arg is left over as an extra argument.
		Result outer = new Result(inner, "NBASE_ERR_SERIALIZE_1", "Widget", arg);

		// Contains matches the result's own name, its arguments and its inner chain, by name or by
		// code.
		Assert.True(outer.Contains("NBASE_ERR_SERIALIZE_1"));
		Assert.True(outer.Contains("NBASE_ERR_INVALID_ARGS"));
		Assert.True(outer.Contains("NBASE_ERR_EXCEPTION"));
		Assert.True(outer.Contains(arg.GetCode()));
		Assert.False(outer.Contains("JBASE_ERR_INVALID_ARGS"));
		// With a Type, Contains looks for an argument of that type, here the string Widget.
		Assert.True(outer.Contains(typeof(string)));
		Assert.False(outer.Contains(typeof(DateTime)));

		// arguments past the text's one placeholder, then the inner chain
		Assert.Equal(new Exception[] { arg, inner }, outer.GetContainedResults());
		Assert.Equal(new object[] { "Widget" }, outer.GetMessageArguments());
		// A result with no extra arguments and no inner result returns null, not an empty array.
		Assert.Null(arg.GetContainedResults());
		// the text renders the inner chain first, then the extra arguments
		Assert.Equal("The type Widget cannot be serialized. An unexpected exception occurred. Invalid arguments.",
			outer.GetString(Result.PrefixStyle.OmitCodePrefix));
	}
}
