/*
 * Runs modGWpasswd.Main end to end against a temporary domain folder holding a two-user
 * wpdomain.db, then checks both the captured console output and the file's text afterwards. xUnit
 * builds a new instance per test, so each test gets its own folder from the constructor, removed
 * again in Dispose.
 */
using System;
using System.IO;
using Xunit;

namespace gwpasswd.Tests
{
	// One class: each test swaps Console.Out, so they must not run in parallel.
	public class ModGWpasswdTests : IDisposable
	{
		private const string Db = "eng\njoe\tusers\tjoe.users.acme\tJoe\tBloggs\told1\nann\tusers\tann.users.acme\tAnn\tSmith\told2\n";
		/// <summary>
		/// A random name per instance keeps each test's folder apart from the others.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public ModGWpasswdTests()
		{
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "wpdomain.db"), Db);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string Run(params string[] args)
		{
			TextWriter saved = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				modGWpasswd.Main(args);
			}
			finally
			{
				// Restoring in finally keeps a throwing Main from leaving later tests writing into
				// a discarded writer.
				Console.SetOut(saved);
			}
			return output.ToString();
		}

		private string DbText()
		{
			// WriteAllLines ends lines with the platform newline, so CRLF is folded to LF before
			// comparing with Db.
			return File.ReadAllText(Path.Combine(dir, "wpdomain.db")).Replace("\r\n", "\n");
		}

		[Theory]
		[InlineData()]
		[InlineData("-h")]
		public void HelpIsPrinted(params string[] args)
		{
			Assert.Contains("Command Line Format:", Run(args));
		}

		[Fact]
		public void SetsPasswordByDN()
		{
			// The leading dot is absent from the stored DN and from the success message, so the
			// lookup must succeed without it.
			string output = Run("-d", dir, "-u", ".joe.users.acme", "-m", "dn", "-p", "abc", "-v");
			Assert.Contains("Connected to GroupWise Domain: eng", output);
			Assert.Contains("Full Name: Joe Bloggs", output);
			Assert.Contains("Password: ***", output);
			Assert.Contains("Password Set Successfully for joe.users.acme", output);
			Assert.Equal(Db.Replace("old1", "abc"), DbText());
		}

		[Fact]
		public void SetsPasswordByGroupWiseID()
		{
			string output = Run("-d", dir, "-u", "ann.users.eng", "-m", "GW", "-p", "new2");
			Assert.Contains("Password Set Successfully for ann.users.eng", output);
			Assert.Equal(Db.Replace("old2", "new2"), DbText());
		}

		[Theory]
		[InlineData("Check command line parameters.", "-u", "joe.users.eng", "-m", "GW")]
		[InlineData("Invalid Mode Specified|Nothing to do!", "-u", "joe.users.eng", "-m", "XX", "-p", "x")]
		[InlineData("Password Set Failed for bob.users.acme", "-u", "bob.users.acme", "-m", "DN", "-p", "x")]
		[InlineData("Unable to parse User ID", "-u", "joe", "-m", "GW", "-p", "x")]
		[InlineData("ERROR: No Domain Connection, Cannot Continue!", "-d", "nodomain", "-u", "joe.users.eng", "-m", "GW", "-p", "x")]
		public void RejectedRequestLeavesDomainUnchanged(string expected, params string[] args)
		{
			// The test's domain comes first, so a -d in args overrides it.
			string[] withDomain = new string[args.Length + 2];
			withDomain[0] = "-d";
			withDomain[1] = dir;
			args.CopyTo(withDomain, 2);
			string output = Run(withDomain);
			// One expected string can hold several required fragments, split by '|'.
			foreach (string part in expected.Split('|'))
			{
				Assert.Contains(part, output);
			}
			Assert.Equal(Db, DbText());
		}
	}
}
