/*
 * Runs the built cmpcsl.exe under mono as a separate process, the way its users do, and checks the
 * status code, unpacked output and comparison result files it leaves behind. xUnit creates a new
 * instance for each test, so each test gets its own temporary folder, created in a field
 * initializer and deleted recursively in Dispose. This keeps in.cmp, out.raw, status and the
 * result files from leaking between tests. Run is the single path every test takes: it writes the
 * input, starts the process with fixed file names, waits, and decodes the status file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace cmpcsl.Tests
{
	public class ProgramTests : IDisposable
	{
		/// <summary>
		/// Climbs four folders up from the test output to the src project's Debug net48 build, so
		/// another configuration or framework needs this path changed.
		/// </summary>
		static readonly string ExeFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48"));
		// A PKWARE DCL stream (binary, 1 KB dictionary) that unpacks to "AIAIAIAIAIAIA".
		static readonly byte[] ValidCmp = { 0x00, 0x04, 0x82, 0x24, 0x25, 0x8f, 0x80, 0x7f };

		readonly string _dir = Directory.CreateTempSubdirectory("cmpcsl").FullName;

		public void Dispose() => Directory.Delete(_dir, true);

		string PathOf(string name) => Path.Combine(_dir, name);

		// Runs cmpcsl.exe from exeFolder on in.cmp, as its users do, and returns the code in the status file.
		int Run(byte[] cmp, string exeFolder, params string[] reference)
		{
			File.WriteAllBytes(PathOf("in.cmp"), cmp);
			var start = new ProcessStartInfo("mono") { WorkingDirectory = _dir, RedirectStandardOutput = true };
			foreach (string arg in new[] { Path.Combine(exeFolder, "cmpcsl.exe"), "in.cmp", "out.raw", "status" }.Concat(reference))
				start.ArgumentList.Add(arg);
			using (Process process = Process.Start(start))
			{
				// Reading redirected stdout asynchronously keeps the child from blocking on a full
				// pipe.
				process.BeginOutputReadLine();
				// After 20 seconds the process tree is killed; it may then leave no status file,
				// and the read below throws and fails the test.
				if (!process.WaitForExit(20000))
					process.Kill(true);
			}
			byte[] status = File.ReadAllBytes(PathOf("status"));
			// The status is exactly four bytes, read as one Int32 in this machine's byte order.
			Assert.Equal(4, status.Length);
			return BitConverter.ToInt32(status, 0);
		}

		[Fact]
		public void UnpacksValidStreamAndComparesWithReference()
		{
			File.WriteAllText(PathOf("same.bin"), "AIAIAIAIAIAIA");
			File.WriteAllText(PathOf("other.bin"), "AIAIAIAIAIAIB");

			Assert.Equal(0, Run(ValidCmp, ExeFolder, "same.bin"));
			Assert.Equal("AIAIAIAIAIAIA", File.ReadAllText(PathOf("out.raw")));
			Assert.Equal("True", File.ReadAllText(PathOf("same.bin.res.txt")));

			Run(ValidCmp, ExeFolder, "other.bin");
			Assert.Equal("False", File.ReadAllText(PathOf("other.bin.res.txt")));
		}

		[Fact]
		public void InvalidOrTruncatedStreamGivesLibraryErrorAndMismatch()
		{
			File.WriteAllText(PathOf("same.bin"), "AIAIAIAIAIAIA");

			Assert.True(Run(new byte[] { 0x67, 0x61, 0x72, 0x62, 0x61, 0x67, 0x65 }, ExeFolder, "same.bin") > 0);
			Assert.Equal("False", File.ReadAllText(PathOf("same.bin.res.txt")));

			// A stream cut before its end mark ends with the read error, not an endless output.
			Assert.Equal(4, Run(ValidCmp[..^1], ExeFolder));
		}

		[Fact]
		public void WithoutReferenceNoResultFileIsWritten()
		{
			Assert.Equal(0, Run(ValidCmp, ExeFolder));
			Assert.Empty(Directory.GetFiles(_dir, "*.res.txt"));
		}

		[Fact]
		public void MissingNativeLibraryGivesMinusOne()
		{
			// This folder holds only the copied exe, without the other files that sit beside it in
			// ExeFolder.
			string alone = Directory.CreateDirectory(PathOf("alone")).FullName;
			File.Copy(Path.Combine(ExeFolder, "cmpcsl.exe"), Path.Combine(alone, "cmpcsl.exe"));

			Assert.Equal(-1, Run(ValidCmp, alone));
		}
	}
}
