/*
 * Compares two files byte by byte and prints a colored hex diff. Each file is loaded with one
 * extra leading byte so that index 0 acts as the empty prefix of a longest-common-subsequence
 * table. The table is filled forward, then walked backward from its last cell to emit unchanged,
 * added and removed bytes, which are reversed into file order and printed in runs. Files of equal
 * length and content exit before the table is built.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Differ {
	class Program {
		static void Main( string[] args ) {
			if( args.Length != 2 ) {
				Console.WriteLine( "Usage: Differ <file1> <file2>" );
				return;
			}
			var files = new byte[ 2 ][];
			for( int i = 0; i < files.Length; i++ ) {
				try {
					byte[] data = File.ReadAllBytes( args[ i ] );
					// Slot 0 stays zero and is never compared, so a byte at file offset n sits at
					// index n+1.
					files[ i ] = new byte[ data.Length + 1 ];
					Array.Copy( data, 0, files[ i ], 1, data.Length );
				} catch (Exception ex) {
					Console.WriteLine( "File load error: " + args[ i ] + " (" + ex.Message + ")" );
					return;
				}
			}

			if( files[ 0 ].Length == files[ 1 ].Length ) {
				bool identical = true;
				for( int i = 0; i < files[ 0 ].Length; i++ ) {
					if( files[ 0 ][ i ] != files[ 1 ][ i ] ) {
						identical = false;
						break;
					}
				}
				if( identical ) {
					Console.WriteLine( "Files are identical." );
					return;
				}
			}
			if( files[ 0 ].Length != files[ 1 ].Length ) {
				Console.WriteLine( "Files are different sizes." );
			}

			// Longest common subsequence algorithm
			var lengths = new int[ files[ 0 ].Length, files[ 1 ].Length ];
			for( int x = 1; x < files[ 0 ].Length; x++ ) {
				// Progress is printed only on rows 1, 1001, 2001 and so on.
				if( ( x - 1 ) % 1000 == 0 ) {
					Console.Write( "\rAnalysing: {0:P}...", (float)x / files[ 0 ].Length );
				}
				for( int y = 1; y < files[ 1 ].Length; y++ ) {
					// lengths[x, y] is the common-subsequence length of A's first x bytes and B's
					// first y bytes; row and column 0 stay 0 as the base case.
					if( files[ 0 ][ x ] == files[ 1 ][ y ] ) {
						lengths[ x, y ] = lengths[ x - 1, y - 1 ] + 1;
					} else {
						lengths[ x, y ] = Math.Max( lengths[ x, y - 1 ], lengths[ x - 1, y ] );
					}
				}
			}

			Console.WriteLine( "\rResults:".PadRight( Console.BufferWidth - 1 ) );
			List<DiffData> diff = new List<DiffData>( Math.Max( files[ 0 ].Length, files[ 1 ].Length ) );
			int xp = files[ 0 ].Length - 1;
			int yp = files[ 1 ].Length - 1;
			while( true ) {
				// The backward walk uses the filled table to choose each step, and stops only when
				// both indices reach 0.
				if( xp > 0 && yp > 0 && files[ 0 ][ xp ] == files[ 1 ][ yp ] ) {
					diff.Add( new DiffData( DiffData.DiffType.NoChange, files[ 0 ][ xp ], xp, yp ) );
					xp--;
					yp--;
				} else if( yp > 0 && ( xp == 0 || lengths[ xp, yp - 1 ] >= lengths[ xp - 1, yp ] ) ) {
					diff.Add( new DiffData( DiffData.DiffType.Addition, files[ 1 ][ yp ], xp, yp ) );
					yp--;
				} else if( xp > 0 && ( yp == 0 || lengths[ xp, yp - 1 ] < lengths[ xp - 1, yp ] ) ) {
					diff.Add( new DiffData( DiffData.DiffType.Removal, files[ 0 ][ xp ], xp, yp ) );
					xp--;
				} else {
					break;
				}
			}
			diff.Reverse();

			// -1 matches no DiffType, so the first entry always opens a new line with addresses.
			DiffData.DiffType lastType = (DiffData.DiffType)( -1 );
			int count = 0;
			foreach( var d in diff ) {
				if( lastType != d.Type ) {
					Console.WriteLine();
					// Subtracting 1 undoes the padding, so index 1 prints as offset 0000.
					Console.Write( "{0:X4}:{1:X4}", d.AddressA - 1, d.AddressB - 1 );
					lastType = d.Type;
					count = 0;
				} else if( count >= 16 ) {
					Console.WriteLine();
					Console.Write( "         " );
					count = 0;
				}
				ConsoleColor oldColor = Console.ForegroundColor;
				switch( d.Type ) {
					case DiffData.DiffType.NoChange:
						Console.ForegroundColor = ConsoleColor.White;
						break;
					case DiffData.DiffType.Addition:
						Console.ForegroundColor = ConsoleColor.Green;
						break;
					case DiffData.DiffType.Removal:
						Console.ForegroundColor = ConsoleColor.Red;
						break;
				}
				Console.Write( " " + d.Data.ToString( "X2" ) );
				count++;
				Console.ForegroundColor = oldColor;
			}
			Console.WriteLine();
		}

		struct DiffData {
			public DiffType Type;
			public byte Data;
			public int AddressA, AddressB;
			public DiffData( DiffType type, byte data, int addressA, int addressB ) {
				Type = type;
				Data = data;
				AddressA = addressA;
				AddressB = addressB;
			}
			public enum DiffType {
				NoChange,
				Addition,
				Removal
			}
		}
	}
}
