/*
 * Runs the built Differ program as a separate dotnet process and checks what it prints for
 * identical files, files of different or equal sizes, and bad arguments. Diff writes two byte
 * arrays into a new temporary folder and passes their paths to Run, which returns the captured
 * standard output once the process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Differ.Tests {
	public class ProgramTests {
		/// <summary>
		/// Twenty bytes, 0x00 to 0x13, used as a prefix that both files share.
		/// </summary>
		static readonly byte[] Unchanged = Enumerable.Range( 0, 20 ).Select( i => (byte)i ).ToArray();

		// Starts the built Differ.dll as a user does and returns what it prints.
		static string Run( params string[] args ) {
			var start = new ProcessStartInfo( "dotnet" ) { RedirectStandardOutput = true };
			start.ArgumentList.Add( Path.Combine( AppContext.BaseDirectory, "Differ.dll" ) );
			foreach( var arg in args ) {
				start.ArgumentList.Add( arg );
			}
			start.Environment[ "TERM" ] = "dumb";
			using var process = Process.Start( start );
			// Reading all output before WaitForExit stops the child from blocking on a full output
			// pipe.
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}

		static string Diff( byte[] file1, byte[] file2 ) {
			string folder = Directory.CreateTempSubdirectory().FullName;
			File.WriteAllBytes( Path.Combine( folder, "1" ), file1 );
			File.WriteAllBytes( Path.Combine( folder, "2" ), file2 );
			return Run( Path.Combine( folder, "1" ), Path.Combine( folder, "2" ) );
		}

		[Fact]
		public void IdenticalFiles() {
			Assert.Equal( "Files are identical.\n", Diff( Unchanged, Unchanged ) );
		}

		[Fact]
		public void DifferentSizesListsEachRun() {
			// File 1 is 22 bytes and file 2 is 23; the shared prefix prints as one run wrapped
			// after 16 bytes.
			string output = Diff( [ .. Unchanged, 0xAA, 0xBB ], [ .. Unchanged, 0xBB, 0xCC, 0xDD ] );
			Assert.StartsWith( "Files are different sizes.\n\rAnalysing: ", output );
			Assert.Contains( "\rResults:", output );
			Assert.EndsWith( "\n\n" +
				"0000:0000 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F\n" +
				"          10 11 12 13\n" +
				"0014:0013 AA\n" +
				"0015:0014 BB\n" +
				"0015:0015 CC DD\n", output );
		}

		[Fact]
		public void SameSizeHasNoSizeLine() {
			string output = Diff( [ .. Unchanged, 0xAA ], [ .. Unchanged, 0xBB ] );
			Assert.DoesNotContain( "sizes", output );
			Assert.EndsWith( "\n0014:0014 BB\n", output );
		}

		/// <summary>
		/// A single argument should print usage, while a missing file should print a load error
		/// whose remaining text is not checked.
		/// </summary>
		[Theory]
		[InlineData( "Usage: Differ <file1> <file2>\n", "one" )]
		[InlineData( "File load error: missing (", "missing", "missing" )]
		public void ReportsMistakes( string expected, params string[] args ) {
			Assert.StartsWith( expected, Run( args ) );
		}
	}
}
